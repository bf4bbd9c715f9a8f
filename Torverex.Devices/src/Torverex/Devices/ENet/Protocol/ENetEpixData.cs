namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Carries one chunk of an ePix frame to a legacy ENet device: the chunk's offset and length
	/// within a frame of TotalLen bytes, with the frame number, flags, type, key, start byte and
	/// universes.
	/// </summary>
	internal sealed class ENetEpixData : ENet2Message
	{
		public MessageLayer1ENet MessageLayer1 = MessageLayer1ENet.Dmx;
		public MessageLayer2Dmx MessageLayer2 = MessageLayer2Dmx.Epix;
		public uint DmxFrameNo;
		public ENetDmxDataFlags EpixFlags;
		public ENetDmxFrametypes EpixFrametype;
		public uint FrameKey;
		public byte EpixStartByte;
		public ushort SourceUniverse;
		public byte DestinationUniverse;
		public ushort Offset;
		public ushort FrameLen;
		public ushort TotalLen;
		public byte[] EpixData;
	}
}
