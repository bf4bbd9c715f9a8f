namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Network variables to be written on the EBus of a controller.
	/// </summary>
	internal sealed class ENetMessageEbusControl : ENet2Message
	{
		public MessageLayer1ENet MessageLayer1 = MessageLayer1ENet.Ecube;
		public MessageLayer2ECube MessageLayer2 = MessageLayer2ECube.Ebus;
		public MessageLayer3EEbus MessageLayer3 = MessageLayer3EEbus.Control;
		public byte Count;
		public EbusValue[] Values;
	}
}
