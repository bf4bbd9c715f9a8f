/*
 * Represents a live OSM input device on a DALI line; beyond its base class it only sets up its own
 * configuration.
 */
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Interfaces.Dali.Topology;

namespace Torverex.Devices.Interfaces.Dali
{
    internal sealed class LiveDaliOsmInput : LiveDaliDevice, ILiveDaliInput
    {
        internal LiveDaliOsmInput( IDevicesManager owner, ILiveDaliDevice parentLiveDevice, DaliDeviceAddress realDeviceAddress, IDaliLineEngine lineEngine, ISystemDeviceType deviceType, StringPropertyDescriptor nameProperty, bool isCollision )
            : base( owner, parentLiveDevice, realDeviceAddress, lineEngine, deviceType, isCollision )
        {
            // The configuration gets this device, an initial name from CreateInitialName and the
            // name property descriptor, which the base constructor does not receive.
            DeviceConfiguration = new DaliOsmInputConfiguration( this, CreateInitialName(), nameProperty );
        }
    }
}
