using A;
using Torverex.Modbus.Devices;

namespace Torverex.Modbus
{
	using System;

	/// <summary>
	/// Four-byte float attribute. The raw value is divided by ScaleFactor when read.
	/// </summary>
	internal sealed class FloatAttribute : ModbusValue<Single>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="FloatAttribute" /> class.
		/// </summary>
		/// <param name="parent">The parent.</param>
		/// <param name="registerConfig">The register configuration.</param>
		/// <param name="defaultValue">The default value.</param>
		public FloatAttribute(IModbusDevice parent, ModbusValueConfig registerConfig, Single defaultValue = 0f) : base(parent, registerConfig, defaultValue, 4)
		{
		}

		/// <summary>
		/// Converts from raw.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>System.Single.</returns>
		public override Single GetValueFromScaledValue(Double value)
		{
			// A ScaleFactor of 0 yields 0 rather than infinity or NaN. For example, a raw 2500
			// with ScaleFactor 100 gives 25.0.
			return (Single)(ScaleFactor == 0 ? 0 : value / ScaleFactor);
		}

		/// <summary>
		/// Converts to raw.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>System.Double.</returns>
		public override Double GetScaledValueFromValue(Single value)
		{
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
		public override Boolean OnSetValue(Single value, ref Single refVal)
		{
			// Exact float comparison, so any difference at all counts as a change.
			if (value == refVal)
			{
				return false;
			}
			refVal = value;
			return true;
		}

		public override void OnValueChanged(ref Single value, Boolean isValid)
		{
			if (isValid)
			{
				CreateAndEnqueueWriteModbusValueCommand(BitConverter.GetBytes(value));
			}
		}

		public override String ConvertValueToHexString(Single value)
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

			Single value = BitConverter.ToSingle(bytes, 0);
			scaledValue = GetScaledValueFromValue(value);
			SetInternalTypedValue(value, write);
		}
	}
}
