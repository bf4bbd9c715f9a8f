namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Makes an ECube controller signal with its indicator: colour, duration, brightness and pulse.
    /// </summary>
    public class ENetConnectionSignalColorBrightness : ENetECubeConnection
    {
        public ushort Color;
        public uint Duration;
        public ushort Brightness;
        public ushort Pulse;

        public ENetConnectionSignalColorBrightness()
            : base(MessageLayer3ECubeConnect.Signal)
        {
        }
    }
}
