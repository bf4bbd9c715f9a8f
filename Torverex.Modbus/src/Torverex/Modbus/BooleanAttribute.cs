using A;
using Torverex.Modbus.Devices;

namespace Torverex.Modbus
{
	using System;
	
	/// <summary>
	/// Two-byte Boolean attribute. Any nonzero raw value reads as true.
	/// </summary>
	internal sealed class BooleanAttribute : ModbusValue<Boolean>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="BooleanAttribute" /> class.
		/// </summary>
		/// <param name="parent">The parent.</param>
		/// <param name="registerConfig">The register configuration.</param>
		/// <param name="defaultValue">if set to <c>true</c> [default value].</param>
		public BooleanAttribute(IModbusDevice parent, ModbusValueConfig registerConfig, Boolean defaultValue = false) : base(parent, registerConfig, defaultValue, 2)
		{
		}
		
		/// <summary>
		/// Converts from raw.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>System.Boolean.</returns>
		public override Boolean GetValueFromScaledValue(Double value)
		{
			return value != 0;
		}

		/// <summary>
		/// Converts to raw.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>System.Double.</returns>
		public override Double GetScaledValueFromValue(Boolean value)
		{
			// True becomes ScaleFactor in raw form. With a ScaleFactor of 1 the raw value is 1,
			// and reading it back gives true.
			return value ? ScaleFactor : 0;
		}

		/// <summary>
		/// Queries raw data
		/// </summary>
		public override void OnForceWriteValue()
		{
		    // True is written as 0xFF00 and false as 0.
		    CreateAndEnqueueWriteModbusValueCommand(BitConverter.GetBytes(Value ? (UInt16)0xFF00 : UInt16.MinValue));
		}
		
		/// <summary>
		/// Updates the value.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="refVal">The reference Value.</param>
		/// <returns>true if the value has changed false otherwise</returns>
		public override Boolean OnSetValue(Boolean value, ref Boolean refVal)
		{
			if (value == refVal)
			{
				return false;
			}

			refVal = value;
			return true;

		}

		/// <summary>
		/// Set values from raw
		/// </summary>
		public override void OnValueChanged(ref Boolean value, Boolean isValid)
		{
			if (isValid)
			{
				CreateAndEnqueueWriteModbusValueCommand(BitConverter.GetBytes(value ? (UInt16)0xFF00 : UInt16.MinValue));
			}
		}

		public override String ConvertValueToHexString(Boolean value)
		{
			return value ? XUD.K(248) : XUD.K(239);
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

			Boolean value = BitConverter.ToUInt16(bytes, 0) != 0;
			scaledValue = GetScaledValueFromValue(value);
			SetInternalTypedValue(value, write);
		}
	}
}
