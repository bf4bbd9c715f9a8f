using System.Runtime.InteropServices;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// State of the transmit buffer of a serial port of an ECube controller after a send.
    /// </summary>
    internal sealed class ENetECubeSerialSendResponse : ENetECube<MessageLayer3ECubeSerial>
    {
        public byte Port;
        public ECubeSerialBufferState BufferState;
        public uint TxBufferSpaceRemining;

        public ENetECubeSerialSendResponse()
            : base(MessageLayer2ECube.Serial, MessageLayer3ECubeSerial.SendResponse)
        {
        }
    }
}
