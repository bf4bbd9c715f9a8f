namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Format of the content a stream carries.
	/// </summary>
	internal enum EStreamFormat : ushort
	{
		Unknown = 0,
		NonPersistentShowFormat = 1
	}
}
