using System.Runtime.InteropServices;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;

namespace Torverex.Devices.Rdm.Structs
{
	/// <summary>
	/// The RDM message header as it follows the start code on the wire (23 bytes). Multi byte
	/// fields hold the wire bytes as read on this host, as RdmParameterId does.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal struct RdmMessage : IRdmMessage
	{
		public const byte StartCode = 0xCC;

		public byte SubStartCode;
		/// <summary>
		/// Length of the message from the start code up to the checksum (24 + PDL).
		/// </summary>
		public byte Length;
		public RdmRawUniqueId Destination;
		public RdmRawUniqueId Source;
		public byte TransactionNumber;
		/// <summary>
		/// Port id in requests, response type in responses.
		/// </summary>
		public byte PortId;
		public byte MessageCount;
		public ushort SubDeviceIndex;
		public RdmCommandClass CommandClass;
		public RdmParameterId ParameterId;
		/// <summary>
		/// Parameter data length.
		/// </summary>
		public byte PDL;

		public int PayloadLength => PDL;

		public int PdlSize => PDL;
	}
}
