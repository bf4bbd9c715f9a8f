using System.Runtime.InteropServices;
using Torverex.Devices.Rdm.Logic;

namespace Torverex.Devices.Rdm.Structs
{
	/// <summary>
	/// DEVICE_INFO parameter data (19 bytes, ANSI E1.20 table 10-2); multi byte fields hold the
	/// wire bytes and are read in host order through the properties.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal struct RdmRawDeviceInfo
	{
		private ushort _protocolVersion;
		private ushort _deviceModelId;
		private ushort _productCategory;
		private uint _softwareVersionId;
		private ushort _dmxFootprint;
		public byte CurrentPersonality;
		public byte PersonalityCount;
		private ushort _dmxStartAddress;
		private ushort _subDeviceCount;
		public byte SensorCount;

		public ushort ProtocolVersion => Swap(_protocolVersion);
		public ushort DeviceModelId => Swap(_deviceModelId);
		public ushort ProductCategory => Swap(_productCategory);
		public uint SoftwareVersionId => RdmEndian.IsLittleEndian ? System.Buffers.Binary.BinaryPrimitives.ReverseEndianness(_softwareVersionId) : _softwareVersionId;
		public ushort DmxFootprint => Swap(_dmxFootprint);
		public ushort DmxStartAddress => Swap(_dmxStartAddress);
		public ushort SubDeviceCount => Swap(_subDeviceCount);

		private static ushort Swap(ushort value) => RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(value) : value;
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

	/// <summary>
	/// REAL_TIME_CLOCK parameter data as sent with a SET (7 bytes, fields in wire order).
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal struct RdmRealTimeClock
	{
		public ushort Year;
		public byte Month;
		public byte Day;
		public byte Hour;
		public byte Minute;
		public byte Second;
	}
}
