using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using System;

namespace Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management
{
    /// <summary>
    /// ENetInterface with Physical Interface Type MAC-SYMPL-1
    /// </summary>
    public interface ILiveENet2InterfaceSympl : ILiveENetInterface<Guid>
    {
        /// <summary>
        /// Hardware type.
        /// </summary>
        SymplHardwareType HardwareType { get; }

        /// <summary>
        /// Incoming messages from the interface.
        /// </summary>
        event EventHandler<ENet2MessageReceivedEventArgs> MessageReceived;

        /// <summary>
        /// Set the device that represents the physical host device.
        /// </summary>
        /// <param name="device">device to set.</param> 
        void SetDevice(IRemoteENet2DeviceSympl device);
    }
}
