using System.Runtime.InteropServices;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// An event of a serial port of an ECube controller: the transmit buffer's state with its parameter (the free space).
    /// </summary>
    internal sealed class ENetECubeSerialEvent : ENetECube<MessageLayer3ECubeSerial>
    {
        public byte Port;
        public ECubeSerialBufferState Event;
        public uint Param;

        public ENetECubeSerialEvent()
            : base(MessageLayer2ECube.Serial, MessageLayer3ECubeSerial.Event)
        {
        }
    }
}
