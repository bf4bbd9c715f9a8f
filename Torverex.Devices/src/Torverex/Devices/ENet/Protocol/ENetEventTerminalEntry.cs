using System.Runtime.InteropServices;

namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// LED state and function of one EBus terminal timeslot; Valid is 1 for an entry in use.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal struct ENetEventTerminalEntry
	{
		public byte Valid;
		public byte Timeslot;
		public uint LedState;
		public uint LedFunction;
	}
}
