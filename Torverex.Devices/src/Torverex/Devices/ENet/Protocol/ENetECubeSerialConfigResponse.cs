using System.Runtime.InteropServices;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Answer of an ECube controller to a serial port configuration, with the size of the port's transmit buffer.
    /// </summary>
    internal sealed class ENetECubeSerialConfigResponse : ENetECube<MessageLayer3ECubeSerial>
    {
        public byte Port;
        public ECubeSerialCfgResponse Response;
        public uint BufferSizeTx;

        public ENetECubeSerialConfigResponse()
            : base(MessageLayer2ECube.Serial, MessageLayer3ECubeSerial.ConfigResponse)
        {
        }
    }
}
