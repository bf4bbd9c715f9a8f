namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// What a device path request opens the stream for.
	/// </summary>
	internal enum EStreamIntent : ushort
	{
		Unknown = 0,
		Read = 1,
		Write = 2
	}
}
