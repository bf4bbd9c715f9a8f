/*
 * Live device for an input whose configuration is a DaliOsmInputConfiguration. The base
 * constructor runs first, so the address, type and line engine subscription already exist when the
 * configuration is built with the default name and the name descriptor.
 */
using Torverex.Contracts.Internal.Commands;
using Torverex.Contracts.Internal.CommandScheduling;
using Torverex.Contracts.Internal.Devices;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Contracts.Internal.LogAndError;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.EventArgs;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;

namespace Torverex.Devices.Interfaces.Dali.Topology.LiveDevices
{
    internal sealed class DaliOsmInputLiveDevice : DaliLiveDevice, ILiveDaliInput
    {

        #region Constructor
        internal DaliOsmInputLiveDevice(IDevicesManager deviceManager, ILiveDaliDevice parentLiveDevice, DaliDeviceAddress realDeviceAddress, IDaliLineEngine lineEngine, ISystemDeviceType deviceType,
                                  StringPropertyDescriptor nameProperty, bool isCollision)
            : base(deviceManager, parentLiveDevice, realDeviceAddress, lineEngine, deviceType, isCollision) {
                // CreateDefaultName picks its prefix from the protocol type; for example, a
                // SyrovioInput address 3 starts as "EHT Device 3 # ".
                DeviceConfiguration = new DaliOsmInputConfiguration(this, CreateDefaultName(), nameProperty);
            }
        #endregion
    }
}
