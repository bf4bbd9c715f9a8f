namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Asks a controller for the state of its EBus.
	/// </summary>
	internal sealed class ENetMessageEbusRequest : ENet2Message
	{
		public MessageLayer1ENet MessageLayer1 = MessageLayer1ENet.Ecube;
		public MessageLayer2ECube MessageLayer2 = MessageLayer2ECube.Ebus;
		public MessageLayer3EEbus MessageLayer3 = MessageLayer3EEbus.Request;
	}
}
