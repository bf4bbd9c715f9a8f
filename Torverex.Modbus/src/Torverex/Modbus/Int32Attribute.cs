using A;
using Torverex.Modbus.Devices;

namespace Torverex.Modbus
{
	using System;

	/// <summary>
	/// Four-byte signed attribute. Raw values are divided by ScaleFactor and truncated.
	/// </summary>
	internal sealed class Int32Attribute : ModbusValue<Int32>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Int32Attribute" /> class.
		/// </summary>
		/// <param name="parent">The parent.</param>
		/// <param name="registerConfig">The register configuration.</param>
		/// <param name="defaultValue">The default value.</param>
		public Int32Attribute(IModbusDevice parent, ModbusValueConfig registerConfig, Int32 defaultValue = 0) : base(parent, registerConfig, defaultValue, 4)
		{
		}

		/// <summary>
		/// Converts from raw.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>System.Int32.</returns>
		public override Int32 GetValueFromScaledValue(Double value)
		{
			// The cast truncates, so a raw 1234 with ScaleFactor 100 gives 12. A ScaleFactor of 0
			// yields 0.
			return (Int32)(ScaleFactor == 0 ? 0 : (value / ScaleFactor));
		}

		/// <summary>
		/// Converts to raw.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>System.Double.</returns>
		public override Double GetScaledValueFromValue(Int32 value)
		{
			return value * ScaleFactor;
		}

		/// <summary>
		/// Queries raw data
		/// </summary>
		public override void OnForceWriteValue()
		{
			// The four bytes come from BitConverter, so their order follows the machine's
			// endianness.
			CreateAndEnqueueWriteModbusValueCommand(BitConverter.GetBytes(Value));
		}

		/// <summary>
		/// Updates the value.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="refVal">The reference Value.</param>
		/// <returns>true if the value has changed false otherwise</returns>
		public override Boolean OnSetValue(Int32 value, ref Int32 refVal)
		{
			if (value == refVal)
			{
				return false;
			}
			refVal = value;
			return true;
		}

		public override void OnValueChanged(ref Int32 value, Boolean isValid)
		{
			if (isValid)
			{
				CreateAndEnqueueWriteModbusValueCommand(BitConverter.GetBytes(value));
			}
		}

		public override String ConvertValueToHexString(Int32 value)
		{
			return value.ToString(XUD.K(257));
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

			Int32 value = BitConverter.ToInt32(bytes, 0);
			scaledValue = GetScaledValueFromValue(value);
			SetInternalTypedValue(value, write);
		}
	}
}
