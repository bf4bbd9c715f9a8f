namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// The device's answer to an open, data or end-of-data message of the same sequence number,
	/// with its status.
	/// </summary>
	internal sealed class ENetStreamAck : ENetStream
	{
		public ENetFileMessage StatusMessage;

		public ENetStreamAck()
			: base(MessageLayer2Stream.Ack)
		{
		}
	}
}
