using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;

namespace Torverex.Devices.Contracts.Internal.Enet.Management
{
    /// <summary>
    /// Represents a managed ENET interface.
    /// </summary>
    public interface ILiveENetInterface<TIdentifierType> : ILiveDevice<TIdentifierType>, IManagedENetInterface, ILiveInterface
    {
        /// <summary>
        /// Tells us, whether a certain ENET device is represented by the object we are currently holding.
        /// </summary>
        /// <param name="device">The device in question.</param>
        /// <returns>True if the device is handled by this object.</returns>
        bool RepresentsInternal(IRemoteENetDevice device);
    }
}
