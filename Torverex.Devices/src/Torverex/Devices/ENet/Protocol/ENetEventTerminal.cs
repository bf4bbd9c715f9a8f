using System.Runtime.InteropServices;

namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// LED states and functions for the eight timeslots of the EBus terminals of a legacy ENet
	/// controller; unused entries are not valid.
	/// </summary>
	internal sealed class ENetEventTerminal : ENet2Message
	{
		public MessageLayer1ENet MessageLayer1 = MessageLayer1ENet.Event;
		public MessageLayer2Event MessageLayer2 = MessageLayer2Event.Terminal;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
		public ENetEventTerminalEntry[] Entries;
	}
}
