using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using System;

namespace Torverex.Devices.Contracts.Internal.Enet.Management
{
    /// <summary>
    /// Server side representation of remote ENet v2 device.
    /// Implements async communications and ENet management functions.
    /// </summary>
    public interface IRemoteENet2DeviceSympl : IRemoteENet2Device
    {
        /// <summary>
        /// Decoded from the device's ENet messages; None means the hardware type could not be
        /// mapped.
        /// </summary>
        SymplHardwareType SymplHardwareType { get; }

        /// <summary>
        /// Stable hardware identity; RemoteDeviceId and SequenceNumber are separate uint fields
        /// beside it.
        /// </summary>
        Guid HardwareUniqueId { get; }

        uint RemoteDeviceId { get; }

        uint SequenceNumber { get; }
    }
}
