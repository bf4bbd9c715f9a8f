namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Sender of a stream message; this side always sends Unknown.
	/// </summary>
	internal enum EStreamSource : ushort
	{
		Unknown = 0
	}
}
