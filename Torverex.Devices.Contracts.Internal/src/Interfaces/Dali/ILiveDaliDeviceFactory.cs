/*
 * Builds one live DALI device. Its inputs are the owning manager, the parent device, the line
 * address, the line engine, the type, the name property and the initial collision flag.
 */
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Devices.Contracts.Internal.Interfaces.Dali
{
    public interface ILiveDaliDeviceFactory
    {
        ILiveDaliDevice Create(IDevicesManager owner, ILiveDaliDevice parentLiveDevice, DaliDeviceAddress realDeviceAddress, IDaliLineEngine lineEngine, ISystemDeviceType deviceType, StringPropertyDescriptor nameProperty, bool isCollision);
    }
}
