namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// An event of a device on a legacy ENet controller (key pressed or released, jog state, IR,
	/// command or response on an EBus timeslot, digital input): its class, channel and value.
	/// Sent the other way it carries a command to the channel.
	/// </summary>
	internal sealed class ENetEventDevice : ENet2Message
	{
		public MessageLayer1ENet MessageLayer1 = MessageLayer1ENet.Event;
		public MessageLayer2Event MessageLayer2 = MessageLayer2Event.Device;
		public ENetEventDeviceClass Class;
		public ushort Channel;
		public uint Value;
	}
}
