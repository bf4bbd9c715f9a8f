using A;
using Torverex.Modbus.Devices;

namespace Torverex.Modbus
{
	using System;

	/// <summary>
	/// Four-byte unsigned attribute. Raw values are divided by ScaleFactor and truncated.
	/// </summary>
	internal sealed class UInt32Attribute : ModbusValue<UInt32>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="UInt32Attribute" /> class.
		/// </summary>
		/// <param name="parent">The parent.</param>
		/// <param name="registerConfig">The register configuration.</param>
		/// <param name="defaultValue">The default value.</param>
		public UInt32Attribute(IModbusDevice parent, ModbusValueConfig registerConfig, UInt32 defaultValue = 0) : base(parent, registerConfig, defaultValue, 4)
		{
		}

		/// <summary>
		/// Converts from raw.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>System.UInt32.</returns>
		public override UInt32 GetValueFromScaledValue(Double value)
		{
			// The cast truncates, so a raw 100001 with ScaleFactor 1000 gives 100. A ScaleFactor
			// of 0 yields 0.
			return (UInt32)(ScaleFactor == 0 ? 0 : (value / ScaleFactor));
		}

		/// <summary>
		/// Converts to raw.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>System.Double.</returns>
		public override Double GetScaledValueFromValue(UInt32 value)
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
		/// <param name="refVal">The reference Value.</param>
		/// <returns>true if the value has changed false otherwise</returns>
		public override Boolean OnSetValue(UInt32 value, ref UInt32 refVal)
		{
			if (value == refVal)
			{
				return false;
			}
			refVal = value;
			return true;
		}

		public override void OnValueChanged(ref UInt32 value, Boolean isValid)
		{
			if (isValid)
			{
				CreateAndEnqueueWriteModbusValueCommand(BitConverter.GetBytes(value));
			}
		}

		public override String ConvertValueToHexString(UInt32 value)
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

			UInt32 value = BitConverter.ToUInt32(bytes, 0);
			scaledValue = GetScaledValueFromValue(value);
			SetInternalTypedValue(value, write);
		}
	}
}
