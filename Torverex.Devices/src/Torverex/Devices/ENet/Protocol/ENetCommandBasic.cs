namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// A basic command to or answer from a legacy ENet controller: the command class and its
	/// data (e.g. the Pyxos bus status or client setup).
	/// </summary>
	internal sealed class ENetCommandBasic : ENet2Message
	{
		public MessageLayer1ENet MessageLayer1 = MessageLayer1ENet.Command;
		public MessageLayer2Command MessageLayer2 = MessageLayer2Command.Basic;
		public ENetCommandBasicClass CommandClass;
		public byte[] Data;
	}
}
