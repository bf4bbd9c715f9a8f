namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Direction of a requested file transfer.
	/// </summary>
	internal enum EFileTransferType : ushort
	{
		Unknown = 0,
		Upload = 1,
		Download = 2
	}
}
