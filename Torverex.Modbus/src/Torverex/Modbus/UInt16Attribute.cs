using A;
using Torverex.Modbus.Devices;

namespace Torverex.Modbus
{
	using System;

	/// <summary>
	/// Two-byte unsigned attribute. Raw values are divided by ScaleFactor and truncated.
	/// </summary>
	internal sealed class UInt16Attribute : ModbusValue<UInt16>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="UInt16Attribute" /> class.
		/// </summary>
		/// <param name="parent">The parent.</param>
		/// <param name="registerConfig">The register configuration.</param>
		/// <param name="defaultValue">The default value.</param>
		public UInt16Attribute(IModbusDevice parent, ModbusValueConfig registerConfig, UInt16 defaultValue = 0) : base(parent, registerConfig, defaultValue, 2)
		{
		}

		/// <summary>
		/// Converts from raw.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>System.UInt16.</returns>
		public override UInt16 GetValueFromScaledValue(Double value)
		{
			// The cast truncates, so a raw 999 with ScaleFactor 10 gives 99. A ScaleFactor of 0
			// yields 0.
			return (UInt16)(ScaleFactor == 0 ? 0 : (value / ScaleFactor));
		}

		/// <summary>
		/// Converts to raw.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>System.Double.</returns>
		public override Double GetScaledValueFromValue(UInt16 value)
		{
			return value * ScaleFactor;
		}

		/// <summary>
		/// Queries raw data
		/// </summary>
		public override void OnForceWriteValue()
		{
			// The two bytes come from BitConverter, so their order follows the machine's
			// endianness.
			CreateAndEnqueueWriteModbusValueCommand(BitConverter.GetBytes(Value));
		}

		/// <summary>
		/// Updates the value.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="refVal">The reference Value.</param>
		/// <returns>true if the value has changed false otherwise</returns>
		public override Boolean OnSetValue(UInt16 value, ref UInt16 refVal)
		{
			if (value == refVal)
			{
				return false;
			}
			refVal = value;
			return true;
		}

		public override void OnValueChanged(ref UInt16 value, Boolean isValid)
		{
			if (isValid)
			{
				CreateAndEnqueueWriteModbusValueCommand(BitConverter.GetBytes(value));
			}
		}

		public override String ConvertValueToHexString(UInt16 value)
		{
			return value.ToString(XUD.K(267));
		}

		/// <summary>
		/// Takes the value from the registers read; nothing changes when a mapped register is
		/// missing.
		/// </summary>
		public override void UpdateValue(System.Collections.Generic.SortedDictionary<UInt16, ModbusRegisterValue> cells, Boolean write)
		{
			if (!TryGetValueBytes(cells, out Byte[] bytes))
			{
				return;
			}

			UInt16 value = BitConverter.ToUInt16(bytes, 0);
			scaledValue = GetScaledValueFromValue(value);
			SetInternalTypedValue(value, write);
		}
	}
}
