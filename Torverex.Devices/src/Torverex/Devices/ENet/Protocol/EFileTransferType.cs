namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Kind of a requested file transfer. No kind is named in this code base; callers pass the
	/// value through.
	/// </summary>
	internal enum EFileTransferType : ushort
	{
	}
}
