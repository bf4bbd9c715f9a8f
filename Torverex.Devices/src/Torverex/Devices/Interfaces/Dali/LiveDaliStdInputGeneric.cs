/*
 * Represents a live generic DALI standard input; its only behaviour is creating a
 * DaliStdInputGenericConfiguration for itself.
 */
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Interfaces.Dali.Topology;

namespace Torverex.Devices.Interfaces.Dali
{
    internal sealed class LiveDaliStdInputGeneric : LiveDaliStdInputInstance, ILiveDaliInputGeneric
    {
        private const string Category = "DALI Generic Input";

        public LiveDaliStdInputGeneric( IDevicesManager owner, ILiveDaliDevice parentLiveDevice, DaliDeviceAddress realDeviceAddress, IDaliLineEngine lineEngine, ISystemDeviceType deviceType, StringPropertyDescriptor nameProperty, bool isCollision )
            : base( owner, parentLiveDevice, realDeviceAddress, lineEngine, deviceType, nameProperty, isCollision )
        {
            // The configuration is built with this input, an initial name from CreateInitialName
            // and the same name property descriptor that was also passed to the base constructor.
            DeviceConfiguration = new DaliStdInputGenericConfiguration( this, CreateInitialName(), nameProperty );
        }
    }
}
