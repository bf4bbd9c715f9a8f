namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Format of the content a stream carries.
	/// </summary>
	internal enum EStreamFormat : ushort
	{
		NonPersistentShowFormat = 1
	}
}
