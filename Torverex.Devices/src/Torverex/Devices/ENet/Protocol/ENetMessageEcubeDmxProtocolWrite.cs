namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Sets the DMX levels of a controller from <see cref="StartChannel"/> on.
	/// </summary>
	internal sealed class ENetMessageEcubeDmxProtocolWrite : ENet2Message
	{
		public MessageLayer1ENet MessageLayer1 = MessageLayer1ENet.Ecube;
		public MessageLayer2ECube MessageLayer2 = MessageLayer2ECube.Dmx;
		public MessageLayer3ECubeDmx MessageLayer3 = MessageLayer3ECubeDmx.Write;
		public ushort StartChannel;
		public uint LevelCount;
		public uint Reserved;
	}
}
