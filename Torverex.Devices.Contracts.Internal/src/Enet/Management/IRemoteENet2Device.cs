/*
 * Remote ENET2 device that raises events for received messages and for changes of its connection
 * target. It sends messages, optionally to an alternative endpoint, handles incoming messages and
 * encrypts frame data.
 */
using System;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;

namespace Torverex.Devices.Contracts.Internal.Enet.Management
{
    /// <summary>
    /// Represents a freshly seen ENET2 (not yet identified) or a confirmed remote device.
    /// </summary>
    public interface IRemoteENet2Device : IRemoteENetDevice
    {
        event EventHandler<ENet2MessageReceivedEventArgs> ENet2MessageReceived;

        event EventHandler<ENetDeviceConnectedToChangedEventArgs> ConnectedToChanged;

        bool SendMessage(IENet2Message msg, System.Net.IPEndPoint alternativeTarget = null);

        /// <summary>
        /// The two encryption methods share one shape: source and destination buffers go in, and a
        /// uint comes back.
        /// </summary>
        uint EncryptFrameData(byte[] src, byte[] dst);

        uint EncryptFrameDataNew(byte[] src, byte[] dst);

        void HandleENet2Message(IENet2Message message);
    }
}
