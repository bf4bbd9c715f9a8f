using Torverex.Devices.Contracts.Internal.Configuration;

namespace Torverex.Devices.Contracts.Internal.DeviceManagement
{
    /// <summary>
    /// The observer that keeps the live devices in step with the system devices of the show model.
    /// </summary>
    public interface ILiveDevicesShowTopologyObserver : IShowTopologyObserver
    {
    }
}
