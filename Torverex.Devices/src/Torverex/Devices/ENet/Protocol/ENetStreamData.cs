namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// One block of a file stream: the number of valid bytes and the block.
	/// </summary>
	internal sealed class ENetStreamData : ENetStream
	{
		public ushort Length;
		public byte[] Data;

		public ENetStreamData()
			: base(MessageLayer2Stream.Data)
		{
		}
	}
}
