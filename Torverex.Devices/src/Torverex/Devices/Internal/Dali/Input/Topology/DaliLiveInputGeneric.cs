/*
 * Represents a generic live DALI input instance. It passes every constructor argument unchanged to
 * DaliLiveInputInstance, then installs a generic input configuration built from itself, a default
 * name and the node data.
 */
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Contracts.Internal.Environment.IO;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Interfaces.Dali.Topology;

namespace Torverex.Devices.Internal.Dali.Input.Topology
{
    internal sealed class DaliLiveInputGeneric : DaliLiveInputInstance, ILiveDaliInputGeneric
    {
        public DaliLiveInputGeneric(
            IDevicesManager devicesManager,
            ILiveDaliDevice parentDevice,
            DaliDeviceAddress deviceAddress,
            IDaliLineEngine daliLineEngine,
            ISystemDeviceType systemDeviceType,
            StringPropertyDescriptor nodeData,
            bool isSupervisedDevice) : base(
                devicesManager,
                parentDevice,
                deviceAddress,
                daliLineEngine,
                systemDeviceType,
                nodeData,
                isSupervisedDevice)
        {
            // The configuration is created after the base constructor has run, so it replaces
            // whatever DeviceConfiguration the base chain set up. The inherited Set* methods cast
            // this object to DaliStdInputInstanceConfiguration, so those calls work only if the
            // type assigned here can be cast to it.
            this.DeviceConfiguration = new DaliStdInputGenericConfiguration(
                this,
                this.CreateDefaultName(),
                nodeData);
        }
    }
}
