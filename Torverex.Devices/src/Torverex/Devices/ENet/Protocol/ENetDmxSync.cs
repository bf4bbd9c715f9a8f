namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Frame sync of a legacy ENet device's DMX outputs: the device puts out the frame whose
	/// packets carried <see cref="FrameId"/>.
	/// </summary>
	internal sealed class ENetDmxSync : ENet2Message
	{
		public MessageLayer1ENet MessageLayer1 = MessageLayer1ENet.Dmx;
		public MessageLayer2Dmx MessageLayer2 = MessageLayer2Dmx.DmxSync;
		public uint FrameId;
	}
}
