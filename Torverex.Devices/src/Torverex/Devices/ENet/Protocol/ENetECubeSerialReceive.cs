using System.Runtime.InteropServices;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Sets up receiving on a serial port of an ECube controller: the data is sent on after <see cref="Watermark"/> bytes or <see cref="Timeout"/> ms.
    /// </summary>
    internal sealed class ENetECubeSerialReceive : ENetECube<MessageLayer3ECubeSerial>
    {
        public byte Port;
        public ECubeSerialRxFlags Flags;
        public uint Watermark;
        public uint Timeout;

        public ENetECubeSerialReceive()
            : base(MessageLayer2ECube.Serial, MessageLayer3ECubeSerial.Receive)
        {
        }
    }
}
