using A;
using Torverex.Modbus.Devices;

namespace Torverex.Modbus
{
	using System;

	/// <summary>
	/// Two-byte signed attribute. Raw values are divided by ScaleFactor and truncated.
	/// </summary>
	internal sealed class Int16Attribute : ModbusValue<Int16>
	{
		public Int16Attribute(IModbusDevice parent, ModbusValueConfig registerConfig, Int16 defaultValue = 0) : base(parent, registerConfig, defaultValue, 2)
		{
		}

		/// <summary>
		/// Converts from raw.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>System.Int16.</returns>
		public override Int16 GetValueFromScaledValue(Double value)
		{
			// The cast truncates toward zero, so a raw 257 with ScaleFactor 10 gives 25. A
			// ScaleFactor of 0 yields 0.
			return (Int16)(ScaleFactor == 0 ? 0 : (value / ScaleFactor));
		}

		/// <summary>
		/// Converts to raw.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>System.Double.</returns>
		public override Double GetScaledValueFromValue(Int16 value)
		{
			// The value is scaled back up, so 25 with ScaleFactor 10 becomes a raw 250.
			return value * ScaleFactor;
		}

		/// <summary>
		/// Queries raw data
		/// </summary>
		public override void OnForceWriteValue()
		{
			CreateAndEnqueueWriteModbusValueCommand(BitConverter.GetBytes(Value));
		}

		/// <summary>
		/// Updates the value.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="refVal">The reference value.</param>
		/// <returns>true if the value has changed false otherwise</returns>
		public override Boolean OnSetValue(Int16 value, ref Int16 refVal)
		{
			if (value == refVal)
			{
				return false;
			}
			refVal = value;
			return true;
		}

		public override void OnValueChanged(ref Int16 value, Boolean isValid)
		{
			if (isValid)
			{
				CreateAndEnqueueWriteModbusValueCommand(BitConverter.GetBytes(value));
			}
		}

		public override String ConvertValueToHexString(Int16 value)
		{
			return value.ToString(XUD.K(262));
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

			Int16 value = BitConverter.ToInt16(bytes, 0);
			scaledValue = GetScaledValueFromValue(value);
			SetInternalTypedValue(value, write);
		}
	}
}
