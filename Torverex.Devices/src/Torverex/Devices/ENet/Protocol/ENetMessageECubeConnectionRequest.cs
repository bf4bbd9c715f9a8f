using Torverex.Devices.Contracts.Internal.Enet.Protocol;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// First step of an ECube connection, sent by the master: the request source, service id,
    /// capabilities, hardware id and device type, and for a session the local device's session
    /// values, the address of the addressed controller, the master's challenge and the session
    /// mode.
    /// </summary>
    public class ENetMessageECubeConnectionRequest : ENetECubeConnection
    {
        public ECubeConnectionSource Source;
        public uint DeviceServiceId;
        public ECubeCapabilities Capabilities;
        public uint HardwareUniqueId;
        public ENetDeviceType DeviceType;
        public AesKeyParameters KeyParameters;
        public IpAddress AddressIpReceiver;
        public uint Challenge;
        public ENetSessionMode SessionMode;

        public ENetMessageECubeConnectionRequest()
            : base(MessageLayer3ECubeConnect.Request)
        {
        }
    }
}
