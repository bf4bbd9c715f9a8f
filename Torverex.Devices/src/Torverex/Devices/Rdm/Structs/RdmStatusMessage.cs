using System.Runtime.InteropServices;
using Torverex.Devices.Rdm.Enum;

namespace Torverex.Devices.Rdm.Structs
{
	/// <summary>
	/// One 9 byte entry of a STATUS_MESSAGES response; multi byte fields hold the wire bytes as
	/// read on this host.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct RdmStatusMessage
	{
		public ushort SubDeviceId;
		public RdmStatusMessageType StatusType;
		public RdmStatusMessageId StatusMessageId;
		public short Value1;
		public short Value2;
	}
}
