namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Data to be sent out on serial port <see cref="SerialNo"/> of a controller.
	/// </summary>
	internal sealed class ENetMessageSerialTransferSend : ENet2Message
	{
		public MessageLayer1ENet MessageLayer1 = MessageLayer1ENet.Ecube;
		public MessageLayer2ECube MessageLayer2 = MessageLayer2ECube.Serial;
		public MessageLayer3ESerial MessageLayer3 = MessageLayer3ESerial.Send;
		public byte SerialNo;
		public ushort Length;
		public byte[] Data;
	}
}
