namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Base of the DALI messages sent to a controller (ECube <see cref="MessageLayer2ECube.Dali"/>).
	/// </summary>
	internal abstract class ENetMessageDALI : ENet2Message
	{
		/// <summary>
		/// The selector bit of a DALI forward frame: the second byte is a direct arc power level or
		/// a command.
		/// </summary>
		public enum Selector : byte
		{
			DirectArcPower = 0,
			Command = 1
		}

		public MessageLayer1ENet MessageLayer1 = MessageLayer1ENet.Ecube;
		public MessageLayer2ECube MessageLayer2 = MessageLayer2ECube.Dali;
		public MessageLayer3EDali MessageLayer3;
	}
}
