namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// One block of a file: its length and bytes.
	/// </summary>
	internal sealed class ENetMessageFileTransferData : ENetMessageFileTransfer
	{
		public ushort Length;
		public byte[] Data;

		public ENetMessageFileTransferData()
			: base(MessageLayer3EFileTransfer.Data)
		{
		}
	}
}
