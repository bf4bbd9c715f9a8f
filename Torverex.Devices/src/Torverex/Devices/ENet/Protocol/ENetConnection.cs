namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Base of the connection message family (layer 1 <see cref="MessageLayer1ENet.Connection"/>):
    /// every connection message names its sender by IP and MAC address.
    /// </summary>
    public abstract class ENetConnection : ENet2Message
    {
        public MessageLayer1ENet MessageLayer1 = MessageLayer1ENet.Connection;
        public MessageLayer2Connection MessageLayer2;

        public IpAddress AddressIpSender;
        public MacAddress AddressMacSender;
    }
}
