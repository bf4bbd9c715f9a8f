using Torverex.Devices.Interfaces.Serial.Topology;

namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Configures serial port <see cref="SerialNo"/> of a controller.
	/// </summary>
	internal sealed class ENetMessageSerialTransferConfigure : ENet2Message
	{
		public MessageLayer1ENet MessageLayer1 = MessageLayer1ENet.Ecube;
		public MessageLayer2ECube MessageLayer2 = MessageLayer2ECube.Serial;
		public MessageLayer3ESerial MessageLayer3 = MessageLayer3ESerial.Configure;
		public byte SerialNo;
		public uint Baudrate;
		public byte DataBits;
		public byte StopBits;
		public SerialParity Parity;
	}
}
