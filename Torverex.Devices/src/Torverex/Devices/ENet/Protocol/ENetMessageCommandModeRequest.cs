namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// A command mode request: the command id as third level and its data.
	/// </summary>
	internal sealed class ENetMessageCommandModeRequest : ENet2Message
	{
		public MessageLayer1ENet MessageLayer1 = MessageLayer1ENet.Command;
		public MessageLayer2Command MessageLayer2 = MessageLayer2Command.Request;
		public ByteStringCommand MessageLayer3 = ByteStringCommand.None;
		public byte[] CommandData;
	}
}
