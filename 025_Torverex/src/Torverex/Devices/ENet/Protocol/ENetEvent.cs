using System.Runtime.InteropServices;

namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// One event in an <see cref="ENetMessageEventEvents"/> message: its id and value.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal struct ENetEvent
	{
		public ushort EventId;
		public uint Value;
	}
}
