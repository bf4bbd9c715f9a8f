namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Ends a file stream with the number of bytes sent and their checksum.
	/// </summary>
	internal sealed class ENetStreamEndOfData : ENetStream
	{
		public uint FileSize;
		public uint Checksum;

		public ENetStreamEndOfData()
			: base(MessageLayer2Stream.Eod)
		{
		}
	}
}
