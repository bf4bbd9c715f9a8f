namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Turns the DMX protocol of a controller on.
	/// </summary>
	internal sealed class ENetMessageEcubeDmxProtocolEnable : ENet2Message
	{
		public MessageLayer1ENet MessageLayer1 = MessageLayer1ENet.Ecube;
		public MessageLayer2ECube MessageLayer2 = MessageLayer2ECube.Dmx;
		public MessageLayer3ECubeDmx MessageLayer3 = MessageLayer3ECubeDmx.Enable;
	}
}
