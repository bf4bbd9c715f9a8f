namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Turns the DMX protocol of a controller off.
	/// </summary>
	internal sealed class ENetMessageEcubeDmxProtocolDisable : ENet2Message
	{
		public MessageLayer1ENet MessageLayer1 = MessageLayer1ENet.Ecube;
		public MessageLayer2ECube MessageLayer2 = MessageLayer2ECube.Dmx;
		public MessageLayer3ECubeDmx MessageLayer3 = MessageLayer3ECubeDmx.Disable;
		public uint Reserved1;
		public uint Reserved2;
	}
}
