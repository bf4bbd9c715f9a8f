using System.Runtime.InteropServices;

namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// One event in an <see cref="ENetMessageEventEvents"/> message. No field of an event is
	/// named in this code base; the list is passed through as given.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal struct ENetEvent
	{
	}
}
