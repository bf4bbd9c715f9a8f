using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.ENet.Protocol;

namespace Torverex.Devices.ENet.Management
{
    /// <summary>
    /// The messages of the Sympl (ECube) connection handshake and session as
    /// <see cref="RemoteENet2DeviceSympl"/> sends them. The caller stamps the session header
    /// (sequence number, session key, sender id) of the secured ones.
    /// </summary>
    public static partial class ENet2MessageCreator
    {
        #region Sympl Connection

        /// <summary>
        /// First handshake step: the local device's session values, the controller's address,
        /// the master's challenge, the session mode and the local device type.
        /// </summary>
        internal static ENetMessageECubeConnectionRequest ConnectRequest(ILocalENet2Device device, AesKeyParameters keyParameters, uint ipAddress, uint challenge, ENetSessionMode sessionMode, ENetDeviceType deviceType)
        {
            return new ENetMessageECubeConnectionRequest
            {
                AddressIpSender = new IpAddress(device.Port.IpAddress),
                AddressMacSender = new MacAddress(device.Port.PhysicalAddress),
                KeyParameters = keyParameters,
                AddressIpReceiver = new IpAddress(ipAddress),
                Challenge = challenge,
                SessionMode = sessionMode,
                DeviceType = deviceType
            };
        }

        /// <summary>
        /// Second handshake step: the heartbeat period and the session mode.
        /// </summary>
        internal static ENetMessageECubeConnectionEstablish NewConnectionRequest(ILocalENet2Device device, IRemoteENet2DeviceSympl remoteDevice, uint heartbeatPeriod, ENetSessionMode sessionMode)
        {
            return new ENetMessageECubeConnectionEstablish
            {
                AddressIpSender = new IpAddress(device.Port.IpAddress),
                AddressMacSender = new MacAddress(device.Port.PhysicalAddress),
                DeviceIdSender = remoteDevice.RemoteDeviceId,
                HeartbeatPeriod = heartbeatPeriod,
                SessionMode = sessionMode
            };
        }

        internal static ENetMessageECubeConnectionDisconnect Disconnect(ILocalENet2Device device, IRemoteENet2DeviceSympl remoteDevice)
        {
            return new ENetMessageECubeConnectionDisconnect
            {
                AddressIpSender = new IpAddress(device.Port.IpAddress),
                AddressMacSender = new MacAddress(device.Port.PhysicalAddress),
                DeviceIdSender = remoteDevice.RemoteDeviceId
            };
        }

        /// <summary>
        /// Keep-alive of a connected session.
        /// </summary>
        internal static ENetConnectionRequestSubscribeRefresh SendAlive(ILocalENet2Device device, IRemoteENet2DeviceSympl remoteDevice)
        {
            return new ENetConnectionRequestSubscribeRefresh
            {
                AddressIpSender = new IpAddress(device.Port.IpAddress),
                AddressMacSender = new MacAddress(device.Port.PhysicalAddress),
                DeviceIdSender = remoteDevice.RemoteDeviceId
            };
        }

        /// <summary>
        /// Subscribes to the controller's notifications of the given mask; 0 ends them.
        /// </summary>
        internal static ENetConnectionRequestSubscribe SetNotification(ILocalENet2Device device, IRemoteENet2DeviceSympl remoteDevice, uint notifications)
        {
            return new ENetConnectionRequestSubscribe
            {
                AddressIpSender = new IpAddress(device.Port.IpAddress),
                AddressMacSender = new MacAddress(device.Port.PhysicalAddress),
                DeviceIdSender = remoteDevice.RemoteDeviceId,
                Notifications = notifications
            };
        }

        #endregion
    }
}
