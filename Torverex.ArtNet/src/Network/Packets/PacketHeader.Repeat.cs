/*
 * Lays out a header record byte-packed in declaration order, ending in a seven-byte inline
 * payload.
 */
using System.Runtime.CompilerServices;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Torverex.Devices.Net;
using Microsoft.Extensions.Logging;


namespace Network.Packets
{
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal struct PacketHeader
	{
		public long Timestamp;
		public RecordKind Options;
		public byte Reserved1;
		public byte Reserved2;
		public byte Reserved3;
		public byte Reserved4;
		public byte Reserved5;
		public byte Reserved6;
		public InAddr SourceAddress;
		public InAddr DestinationAddress;
		public ushort Port;
		public byte Protocol;

		/// <summary>
		/// Size = 7 pads this one-byte struct to seven bytes, so Payload reserves seven bytes
		/// inline.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Size = 7)]
		public struct FixedBytes
		{
			public byte FixedElementField;
		}

		/// <summary>
		/// Runs once before first use, so StructSize reflects Pack = 1 and includes Payload.
		/// </summary>
		static unsafe PacketHeader()
		{
			StructSize = sizeof(PacketHeader);
		}

		public static readonly int StructSize;

		public FixedBytes Payload;
	}
}
