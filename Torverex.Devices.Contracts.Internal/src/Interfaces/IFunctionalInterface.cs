using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;

namespace Torverex.Devices.Contracts.Internal.Interfaces
{
    /// <summary>
    /// Base interface for functional interfaces.
    /// </summary>
    public interface IFunctionalInterface
    {
        /// <summary>
        /// The system device this physical interface device.
        /// </summary>
        ISystemDevice Device { get; }

        /// <summary>
        /// The device interface of this device.
        /// </summary>
        ILiveDevice LiveInterface { get; }
    }
}
