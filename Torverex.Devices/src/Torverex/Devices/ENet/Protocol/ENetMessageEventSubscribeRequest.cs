namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Subscribes a connection to an event group, with the least delay between two events.
	/// </summary>
	internal sealed class ENetMessageEventSubscribeRequest : ENet2Message
	{
		public MessageLayer1ENet MessageLayer1 = MessageLayer1ENet.Event;
		public MessageLayer2Event MessageLayer2 = MessageLayer2Event.SubscribeRequest;
		public ENetSubscriptionId SubscriptionID;
		public uint ConnectionID;
		public ushort MinEventDelay;
	}
}
