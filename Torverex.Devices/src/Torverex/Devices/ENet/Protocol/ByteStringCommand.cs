namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Command ids of the command mode requests; the id is sent as the third message level.
	/// </summary>
	internal enum ByteStringCommand : ushort
	{
		None = 0
	}
}
