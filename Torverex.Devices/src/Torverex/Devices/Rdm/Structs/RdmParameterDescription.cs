/*
 * Lays out an RDM parameter description for marshalling with no padding. A ushort pid comes first,
 * then six single bytes, three 4-byte limits and a 32-byte description, for 52 bytes in all.
 */
using System.Runtime.InteropServices;

namespace Torverex.Devices.Rdm.Structs
{
	/// <summary>
	/// Implements Figure A-14: Parameter Description PDs
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal struct RdmParameterDescription
	{
		/// <summary>
		/// Like any ushort field, it is marshalled in the machine's byte order.
		/// </summary>
		public ushort pid;
		public byte pdlSize;
		public byte dataType;
		public byte commandClass;
		public byte type;
		public byte unit;
		public byte prefix;

		/// <summary>
		/// Each of the three limit arrays takes exactly 4 bytes in the marshalled layout.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
		public byte[] minValue;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
		public byte[] maxValue;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
		public byte[] defaultValue;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
		public byte[] description;
	}
}
