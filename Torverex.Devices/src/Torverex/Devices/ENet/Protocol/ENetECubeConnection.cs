namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Base of the ECube connection messages (layer 2 <see cref="MessageLayer2ECube.Connection"/>):
    /// behind the session header every message names its sender by IP and MAC address.
    /// </summary>
    public abstract class ENetECubeConnection : ENetECube<MessageLayer3ECubeConnect>
    {
        public IpAddress AddressIpSender;
        public MacAddress AddressMacSender;

        protected ENetECubeConnection(MessageLayer3ECubeConnect messageLayer3)
            : base(MessageLayer2ECube.Connection, messageLayer3)
        {
        }
    }
}
