using System.Runtime.InteropServices;

namespace Torverex.Devices.Rdm.Structs
{
	/// <summary>
	/// Implements Figure A-29: LOCK_STATE_DESCRIPTION PDs
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal struct RdmLockStateDescription
	{
		public byte LockStateRequested;

		/// <summary>
		/// Marshals as exactly 32 bytes; with Pack = 1 the struct is 33 bytes.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
		public byte[] Description;
	}
}
