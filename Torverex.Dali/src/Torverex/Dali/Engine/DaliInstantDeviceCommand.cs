/*
 * Describes one DALI device command: protocol, address type, address, command kind, a 32-bit value
 * and an extra int, all fixed in the constructor and read-only afterwards. The ValueAs accessors
 * slice the packed value into single bytes or a short.
 */
using log4net;

namespace Torverex.Dali.Engine
{
	public class DaliInstantDeviceCommand
	{
		public enum InstantCommandType
		{
			None,
			BaseIdentify,
			BaseToggleOnOff,
			BaseSetAllDevicesStateOffline,
			BaseMarkAllDeviceForRefreshState,
			// Commands
			StdSetArcValue,
			StdSetFadeTime, 
			StdSetFadeRate,
			StdSetMinLevel,
			StdSetMaxLevel,
			StdSetPowerOnLevel,
			StdSetSystemFailureLevel,
			StdSetDimmingCurve,
			StdOn,
			StdOff,
			StdUp,
			StdDown,
			StdStepUp,
			StdStepDown,
			StdStepDownAndOff,
			StdOnAndStepUp,
			StdRecallMaxLevel,
			StdRecallMinLevel,
			StdGoToLastActiveLevel,
			StdGoToScene,
			StdSetMemberOfGroups,
			StdDt8SetColorTemperature,
			StdDt8SetMinColorTemperature,
			StdDt8SetMaxColorTemperature,
			StdDt8SetColorHsl,
		}

		public readonly DaliProtocolType ProtocolType;
		public readonly DaliAddressType AddressType;
		public readonly byte Address;
		public readonly InstantCommandType CommandType;
		public readonly int ExtraData;

		readonly uint value;

		public DaliInstantDeviceCommand(DaliProtocolType protocolType, DaliAddressType addressType, byte address, InstantCommandType commandType, uint value, int extraData = 0)
		{
			ProtocolType = protocolType;
			AddressType = addressType;
			Address = address;
			CommandType = commandType;
			this.value = value;
			ExtraData = extraData;
		}

		/// <summary>
		/// Bytes count from the least significant, so for a value of 0x12345678 ValueAsByte0 is
		/// 0x78, ValueAsByte1 0x56, ValueAsByte2 0x34 and ValueAsByte3 0x12.
		/// </summary>
		public byte ValueAsByte0 => (byte)(ValueAsUint & 0xFF);

		public byte ValueAsByte1 => (byte)((ValueAsUint >> 8) & 0xFF);

		public byte ValueAsByte2 => (byte)((ValueAsUint >> 16) & 0xFF);

		public byte ValueAsByte3 => (byte)((ValueAsUint >> 24) & 0xFF);

		/// <summary>
		/// Takes the low 16 bits as signed, so 0x0000FFFF reads as -1 and 0x12345678 as 0x5678.
		/// </summary>
		public short ValueAsShort => (short)(ValueAsUint & 0xFFFF);

		public uint ValueAsUint => value;
	}
}
