namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Opens a file stream on a legacy ENet device: the command (read, write, …), the file size
	/// and the file name.
	/// </summary>
	internal sealed class ENetStreamOpen : ENetStream
	{
		public ENetStreamCommand Command;
		public uint FileSize;
		public string FileName;

		public ENetStreamOpen()
			: base(MessageLayer2Stream.Open)
		{
		}
	}
}
