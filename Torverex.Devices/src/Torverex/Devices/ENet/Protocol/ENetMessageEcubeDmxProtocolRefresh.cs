namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Refreshes the DMX output of a controller, keeping the levels present or not.
	/// </summary>
	internal sealed class ENetMessageEcubeDmxProtocolRefresh : ENet2Message
	{
		public MessageLayer1ENet MessageLayer1 = MessageLayer1ENet.Ecube;
		public MessageLayer2ECube MessageLayer2 = MessageLayer2ECube.Dmx;
		public MessageLayer3ECubeDmx MessageLayer3 = MessageLayer3ECubeDmx.Refresh;
		public ushort Reserved;
		public byte RemainLevelsPresent;
	}
}
