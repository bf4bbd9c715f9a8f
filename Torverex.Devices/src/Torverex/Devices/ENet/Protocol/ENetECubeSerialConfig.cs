using System.Runtime.InteropServices;
using Torverex.Devices.Interfaces.Serial.Topology;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Configures a serial port (0: RS-485, 1: RS-232) of an ECube controller.
    /// </summary>
    internal sealed class ENetECubeSerialConfig : ENetECube<MessageLayer3ECubeSerial>
    {
        public byte Port;
        public uint Baudrate;
        public byte DataBits;
        public SerialParity Parity;
        public byte StopBits;

        public ENetECubeSerialConfig()
            : base(MessageLayer2ECube.Serial, MessageLayer3ECubeSerial.Config)
        {
        }
    }
}
