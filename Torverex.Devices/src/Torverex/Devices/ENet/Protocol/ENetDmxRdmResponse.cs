namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// An RDM response received by a legacy ENet device on one of its DMX ports: the port, the
	/// key of the request it answers, the frame length and the frame.
	/// </summary>
	internal sealed class ENetDmxRdmResponse : ENet2Message
	{
		public MessageLayer1ENet MessageLayer1 = MessageLayer1ENet.Dmx;
		public MessageLayer2Dmx MessageLayer2 = MessageLayer2Dmx.RdmResponse;
		public byte SourcePort;
		public uint FrameKey;
		public ushort FrameLen;
		public byte[] RdmData;
	}
}
