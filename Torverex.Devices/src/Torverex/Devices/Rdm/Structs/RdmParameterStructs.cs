using System.Runtime.InteropServices;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Logic;

namespace Torverex.Devices.Rdm.Structs
{
	/// <summary>
	/// DMX_PERSONALITY_DESCRIPTION response data (ANSI E1.20 10.6.3): personality, slots required
	/// and up to 32 characters of text.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal struct RdmRawPersonalityDescription
	{
		public byte PersonalityIndex;
		public ushort DmxSlotCount;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
		public byte[] PersonalityDescription;
	}

	/// <summary>
	/// One 5-byte record of a SLOT_INFO response (ANSI E1.20 10.6.4).
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal struct RdmRawSlotInfo
	{
		public ushort slotOffset;
		public RdmSlotType slotType;
		public RdmSlotLabelId slotLabelID;
	}

	/// <summary>
	/// One 3-byte record of a DEFAULT_SLOT_VALUE response (ANSI E1.20 10.6.5).
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal struct RdmRawDmxSlotValue
	{
		public ushort slotOffset;
		public byte defaultSlotValue;
	}

	/// <summary>
	/// SENSOR_DEFINITION response data (ANSI E1.20 10.7.1): 13 fixed bytes and up to 32
	/// characters of text. The 16-bit values are kept in wire order and read through the
	/// properties.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal struct RdmRawSensorDefinition
	{
		public byte SensorNumber;
		public RdmSensorType SensorType;
		public RdmSensorUnit SensorUnit;
		public RdmSensorPrefix SensorPrefix;
		private short _rangeMin;
		private short _rangeMax;
		private short _normalMin;
		private short _normalMax;
		public byte SensorSupported;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
		public byte[] Description;

		public short SensorRangeMin => Swap(_rangeMin);
		public short SensorRangeMax => Swap(_rangeMax);
		public short SensorNormalMin => Swap(_normalMin);
		public short SensorNormalMax => Swap(_normalMax);

		private static short Swap(short value) => RdmEndian.IsLittleEndian ? RdmEndian.SwapInt16(value) : value;
	}

	/// <summary>
	/// SENSOR_VALUE response data (ANSI E1.20 10.7.2, 9 bytes). The values are kept in wire
	/// order and read through the properties.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal struct RdmRawSensorValue
	{
		public byte SensorNumber;
		private short _present;
		private short _lowest;
		private short _highest;
		private short _recorded;

		public short SensorValuePresent => Swap(_present);
		public short SensorValueLowest => Swap(_lowest);
		public short SensorValueHighest => Swap(_highest);
		public short SensorValueRecorded => Swap(_recorded);

		private static short Swap(short value) => RdmEndian.IsLittleEndian ? RdmEndian.SwapInt16(value) : value;
	}

	/// <summary>
	/// PROXIED_DEVICE_COUNT response data (ANSI E1.20 10.3.1, 3 bytes).
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal struct RdmRawProxiedDevices
	{
		public ushort DeviceCount;

		[MarshalAs(UnmanagedType.U1)]
		public bool ListChanged;
	}

	/// <summary>
	/// COMMS_STATUS parameter data (ANSI E1.20 10.3.2, 6 bytes).
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct RdmCommsStatus
	{
		public ushort ShortMessage;
		public ushort LengthMismatch;
		public ushort ChecksumFail;

		/// <summary>
		/// The three counters in the order they come on the wire.
		/// </summary>
		public override string ToString()
		{
			return string.Format("{0};{1};{2}", ShortMessage, LengthMismatch, ChecksumFail);
		}
	}

	/// <summary>
	/// PRESET_PLAYBACK parameter data (ANSI E1.20 10.11.2, 3 bytes).
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct RdmPresetPlayback
	{
		public RdmPresetPlayback(ushort sceneNumber, byte sceneLevel)
		{
			SceneNumber = sceneNumber;
			SceneLevel = sceneLevel;
		}

		public ushort SceneNumber;
		public byte SceneLevel;

		public override string ToString()
		{
			return string.Format("{0};{1}", SceneNumber, SceneLevel);
		}
	}

	/// <summary>
	/// LOCK_STATE data as sent with a SET (ANSI E1.37-1: PIN code, then lock state).
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct RdmLockState
	{
		public RdmLockState(byte lockState, ushort pinCode)
		{
			PinCode = pinCode;
			LockState = lockState;
		}

		public ushort PinCode;
		public byte LockState;

		public override string ToString()
		{
			return LockState.ToString();
		}
	}

	/// <summary>
	/// RDM protocol version (DEVICE_INFO bytes 0-1): major and minor version.
	/// </summary>
	public struct RdmVersion
	{
		public RdmVersion(byte major, byte minor)
		{
			Major = major;
			Minor = minor;
		}

		public byte Major;
		public byte Minor;

		/// <summary>
		/// The high byte is the major version, the low byte the minor version.
		/// </summary>
		public static implicit operator RdmVersion(ushort version)
		{
			return new RdmVersion((byte)(version >> 8), (byte)version);
		}

		public override string ToString()
		{
			return string.Format("{0}.{1}", Major, Minor);
		}
	}
}
