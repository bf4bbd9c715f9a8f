namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Kind of sender of a stream message; this side always sends Unknown.
	/// </summary>
	internal enum EStreamSourceType : ushort
	{
		Unknown = 0
	}
}
