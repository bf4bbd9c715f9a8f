namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Sender of a file transfer message; this side always sends Unknown.
	/// </summary>
	internal enum EFileTransferSource : ushort
	{
		Unknown = 0
	}
}
