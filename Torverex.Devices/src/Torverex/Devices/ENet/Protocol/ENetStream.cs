namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Base of the legacy file stream messages (<see cref="MessageLayer1ENet.Stream"/>): the
	/// stream class and the sequence number that pairs a request with its answer.
	/// </summary>
	internal abstract class ENetStream : ENet2Message
	{
		public MessageLayer1ENet MessageLayer1 = MessageLayer1ENet.Stream;
		public MessageLayer2Stream MessageLayer2;
		public ENetStreamClass StreamClass = ENetStreamClass.File;
		public uint SequenceNumber;

		protected ENetStream(MessageLayer2Stream messageLayer2)
		{
			MessageLayer2 = messageLayer2;
		}
	}
}
