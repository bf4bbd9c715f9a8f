namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Asks a controller for the data received on serial port <see cref="SerialNo"/>, sent on after <see cref="SendLengthTrigger"/> bytes.
	/// </summary>
	internal sealed class ENetMessageSerialTransferRequest : ENet2Message
	{
		public MessageLayer1ENet MessageLayer1 = MessageLayer1ENet.Ecube;
		public MessageLayer2ECube MessageLayer2 = MessageLayer2ECube.Serial;
		public MessageLayer3ESerial MessageLayer3 = MessageLayer3ESerial.Request;
		public byte SerialNo;
		public ENetSerialMode Mode;
		public uint DebugInfoMaximumRefreshInterval;
		public uint SendLengthTrigger;
	}
}
