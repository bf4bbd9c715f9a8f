namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Carries up to two DMX (or RDM) frames to a legacy ENet device: the frame number and flags
	/// common to both, then per frame its type, key, start byte, source and destination universe,
	/// length and data. A second frame of type None is empty.
	/// </summary>
	internal sealed class ENetDmxData : ENet2Message
	{
		public MessageLayer1ENet MessageLayer1 = MessageLayer1ENet.Dmx;
		public MessageLayer2Dmx MessageLayer2 = MessageLayer2Dmx.Dmx;
		public uint DmxFrameNo;
		public ENetDmxDataFlags DmxFlags;
		public ENetDmxFrametypes DmxFrametype1;
		public ENetDmxFrametypes DmxFrametype2;
		public uint FrameKey1;
		public uint FrameKey2;
		public byte DmxStartByte1;
		public byte DmxStartByte2;
		public ushort SourceUniverse1;
		public ushort SourceUniverse2;
		public ushort DestinationUniverse1;
		public ushort DestinationUniverse2;
		public ushort FrameLen1;
		public ushort FrameLen2;
		public byte NumPackets;
		public byte PacketNumber;
		public byte[] DmxData1;
		public byte[] DmxData2;
	}
}
