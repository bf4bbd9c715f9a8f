using System;
using System.Collections.Generic;
using System.Diagnostics;
using Torverex.Modbus.Configs;
using Torverex.Modbus.Devices.Values;

#nullable enable
namespace Torverex.Modbus
{
	/// <summary>
	/// Holds the settings of one device value; instances are created only through
	/// DataTypeToValueConfig, which checks the byte mapping count.
	/// </summary>
	internal sealed class ModbusValueConfig : IValueConfig
	{
		private ModbusValueConfig(
			string identifier,
			ModbusValueType valueType,
			ModbusReadFunction modbusReadFunction,
			ModbusWriteFunction modbusWriteFunction,
			int refreshTimeInSeconds,
			ByteAddressMapping[] byteMappings,
			IValueRefreshTime[] refreshReadValuesOnValueChanged,
			int responseTimeout,
			double scaleFactor
		)
		{
			this.ReadFunction = modbusReadFunction;
			this.WriteFunction = modbusWriteFunction;
			// A negative timeout falls back to 150 ms and anything above 60000 ms is capped at
			// 60000, so the value always lies between 0 and 60000.
			this.ResponseTimeoutInMilliseconds = ((responseTimeout < 0) ? 150 : ((responseTimeout > 60000) ? 60000 : responseTimeout));
			// The arrays are copied into lists, so later changes to the caller's arrays do not
			// reach this config.
			this.ByteMappingList = new(byteMappings);
			this.RefreshReadValuesOnValueChangedList = new(refreshReadValuesOnValueChanged);
			// The read-only views wrap the lists built just above, so these assignments must come
			// after them.
			this.ByteMappingsReadOnly = ByteMappingList.AsReadOnly();
			this.RefreshReadValuesOnValueChangedReadOnly = RefreshReadValuesOnValueChangedList.AsReadOnly();
			this.Identifier = identifier;
			this.ValueType = valueType;
			this.RefreshTimeInSeconds = refreshTimeInSeconds;
			this.ScaleFactor = scaleFactor;
		}

		/// <summary>
		/// Returns null instead of throwing when the byte mappings are null, their count does not
		/// match the value type, or the type is not listed.
		/// </summary>
		public static ModbusValueConfig? DataTypeToValueConfig(
			string identifier,
			ModbusValueType valueType,
			ModbusReadFunction modbusReadFunction,
			ModbusWriteFunction modbusWriteFunction,
			int refreshTimeInSeconds,
			ByteAddressMapping[] byteMappings,
			IValueRefreshTime[] refreshReadValuesOnValueChanged,
			int responseTimeout,
			double scaleFactor
		)
		{
			if (byteMappings is null)
				return null;

			switch (valueType)
			{
				// Bit and the 16-bit types occupy one register, which is two bytes, so exactly two
				// mappings are required.
				case ModbusValueType.Bit:
				case ModbusValueType.SInt16:
				case ModbusValueType.UInt16:
				{
					if (byteMappings.Length != 2)
						return null;
					break;
				}
				// The 32-bit types span two registers, so exactly four byte mappings are required.
				case ModbusValueType.SInt32:
				case ModbusValueType.UInt32:
				case ModbusValueType.Float:
				{
					if (byteMappings.Length != 4)
						return null;
					break;
				}
				default:
					return null;
			}
			return new(
				identifier: identifier,
				valueType: valueType, 
				modbusReadFunction: modbusReadFunction,
				modbusWriteFunction: modbusWriteFunction,
				refreshTimeInSeconds: refreshTimeInSeconds,
				byteMappings: byteMappings,
				refreshReadValuesOnValueChanged: refreshReadValuesOnValueChanged,
				responseTimeout: responseTimeout,
				scaleFactor: scaleFactor
			);
		}

		public bool IsWritable => WriteFunction != ModbusWriteFunction.Unknown;

		public double ScaleFactor { get; }

		public string? ScaledUnit
		{
			get => ScaledUnitInternal;
			set => ScaledUnitInternal = value;
		}

		public IReadOnlyList<IByteAddressMapping> ByteAddressMappings => ByteMappingsReadOnly;

		/// <summary>
		/// Any factor other than exactly 1 counts as scaled, including 0.
		/// </summary>
		public bool HasScaledValue => ScaleFactor != 1;

		public double GetNotScaledFactor()
		{
			return 1;
		}

		public IReadOnlyList<IValueRefreshTime> RefreshReadValuesOnValueChanged => RefreshReadValuesOnValueChangedReadOnly;

		public ModbusReadFunction ReadFunction { get; }

		public ModbusWriteFunction WriteFunction { get; }

		public string Identifier { get; }

		public ModbusValueType ValueType { get; }

		public string? Description
		{
			get => DescriptionInternal;
			set => DescriptionInternal = value;
		}

		public string? Unit
		{
			get => UnitInternal;
			set => UnitInternal = value;
		}

		/// <summary>
		/// Unlike the other settings, this one can be changed after construction.
		/// </summary>
		public int RefreshTimeInSeconds
		{
			get;
			set;
		} = 0;

		public int ResponseTimeoutInMilliseconds { get; }

		public bool IsReadable => ReadFunction != ModbusReadFunction.Unknown;

		private readonly List<ByteAddressMapping> ByteMappingList;

		private readonly List<IValueRefreshTime> RefreshReadValuesOnValueChangedList;
		
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string? ScaledUnitInternal;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly IReadOnlyList<IByteAddressMapping> ByteMappingsReadOnly;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly IReadOnlyList<IValueRefreshTime> RefreshReadValuesOnValueChangedReadOnly;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string? DescriptionInternal;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string? UnitInternal;
	}
}
#nullable disable
