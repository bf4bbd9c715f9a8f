using System.Collections.Generic;
using Torverex.Modbus.Configs;

#nullable enable
namespace Torverex.Modbus
{
	/// <summary>
	/// Response used for function codes without a dedicated response; it never holds valid data.
	/// </summary>
	internal sealed class UnknownModbusResponse : ModbusResponse
	{
		/// <summary>
		/// A one-byte buffer keeps the base constructor's read of the first byte from going out of
		/// range.
		/// </summary>
		public UnknownModbusResponse() : base(new byte[1])
		{
		}

		/// <summary>
		/// Both overrides return false, so IsValidResponse always reports this response as Invalid.
		/// </summary>
		protected override bool TryReadData(ModbusCommand modbusCommand, SortedDictionary<ushort, ModbusRegisterValue> addressUshortValueDictionary)
		{
			return false;
		}

		protected override bool TryReadErrorCode(ModbusCommand modbusCommand, SortedDictionary<ushort, ModbusRegisterValue> addressUshortValueDictionary)
		{
			return false;
		}
	}
}
#nullable disable
