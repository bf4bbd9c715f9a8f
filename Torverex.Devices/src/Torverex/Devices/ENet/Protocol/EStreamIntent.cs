namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// What a device path request opens the stream for. No intent is named in this code base;
	/// callers pass the value through.
	/// </summary>
	internal enum EStreamIntent : ushort
	{
	}
}
