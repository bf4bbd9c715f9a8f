namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Makes the addressed device blink: the target's IP and MAC address, the duration and the
    /// high and low times of the pulse.
    /// </summary>
    public class ENetConnectionBlink : ENetConnection
    {
        public IpAddress IpAddress;
        public MacAddress Mac;
        public ushort Duration;
        public ushort PulseHigh;
        public ushort PulseLow;

        public ENetConnectionBlink()
        {
            MessageLayer2 = MessageLayer2Connection.Blink;
        }
    }
}
