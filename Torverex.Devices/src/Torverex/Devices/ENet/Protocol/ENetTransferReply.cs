namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Reply code of an ECube file transfer answer. No reply value is named in this code base;
	/// callers pass the code through.
	/// </summary>
	internal enum ENetTransferReply : uint
	{
	}
}
