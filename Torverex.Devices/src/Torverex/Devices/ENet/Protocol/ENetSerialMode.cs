namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Mode of a serial port named in a serial transfer request. No mode value is named in this
	/// code base; callers pass the controller's value through.
	/// </summary>
	internal enum ENetSerialMode : ushort
	{
	}
}
