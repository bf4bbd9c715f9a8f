namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// A list of events sent to or from a subscriber.
	/// </summary>
	internal sealed class ENetMessageEventEvents : ENet2Message
	{
		public MessageLayer1ENet MessageLayer1 = MessageLayer1ENet.Event;
		public MessageLayer2Event MessageLayer2 = MessageLayer2Event.Events;
		public ENetEvent[] Events;
	}
}
