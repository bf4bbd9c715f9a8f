namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Sends raw DMX on an output channel of a controller.
	/// </summary>
	internal sealed class ENetMessageEcubeDmxProtocolSendRaw : ENet2Message
	{
		public MessageLayer1ENet MessageLayer1 = MessageLayer1ENet.Ecube;
		public MessageLayer2ECube MessageLayer2 = MessageLayer2ECube.Dmx;
		public MessageLayer3ECubeDmx MessageLayer3 = MessageLayer3ECubeDmx.SendRaw;
		public ushort DeviceOutputChannel;
		public ushort ReservedDestination;
	}
}
