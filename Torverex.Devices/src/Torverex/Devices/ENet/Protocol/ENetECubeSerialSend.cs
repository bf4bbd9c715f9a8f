using System.Runtime.InteropServices;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Data to be sent out on a serial port of an ECube controller.
    /// </summary>
    internal sealed class ENetECubeSerialSend : ENetECube<MessageLayer3ECubeSerial>
    {
        public byte Port;
        public byte[] Data;

        public ENetECubeSerialSend()
            : base(MessageLayer2ECube.Serial, MessageLayer3ECubeSerial.Send)
        {
        }
    }
}
