using System.Runtime.InteropServices;

namespace Torverex.Devices.Rdm.Structs
{
	/// <summary>
	/// DEVICE_INFO parameter data (19 bytes, ANSI E1.20 table 10-2); multi byte fields hold the
	/// wire bytes as read on this host.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal struct RdmRawDeviceInfo
	{
		public ushort ProtocolVersion;
		public ushort DeviceModelId;
		public ushort ProductCategory;
		public uint SoftwareVersionId;
		public ushort DmxFootprint;
		public byte CurrentPersonality;
		public byte PersonalityCount;
		public ushort DmxStartAddress;
		public ushort SubDeviceCount;
		public byte SensorCount;
	}

	/// <summary>
	/// REAL_TIME_CLOCK parameter data (7 bytes); the year holds the wire bytes as read on this
	/// host.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal struct RdmRawRdmRealTimeClock
	{
		public ushort Year;
		public byte Month;
		public byte Day;
		public byte Hour;
		public byte Minute;
		public byte Second;
	}

	/// <summary>
	/// LOCK_STATE_DESCRIPTION response data: the lock state id and up to 32 characters of text.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal struct RdmRawLockStateDescription
	{
		public byte LockStateId;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
		public byte[] Description;
	}
}
