using System;
using System.Collections.Generic;
using Torverex.Modbus.Commands;
using Torverex.Modbus.Modbus;

namespace Torverex.Modbus
{
	/// <summary>
	/// This class stores a byte array containing the response of Modbus Client Service.
	/// </summary>
	internal abstract class ModbusResponse
	{
		protected ModbusResponse(byte[] responseData)
		{
			try
			{
				// An empty array makes the index throw, so the function code falls back to None.
				this.functionCode = (ModbusFunctionCode)responseData[0];
			}
			catch (Exception)
			{
				this.functionCode = ModbusFunctionCode.None;
			}

			this.responseData = responseData;
		}

		public ModbusResponseResult IsValidResponse(ModbusCommand command, SortedDictionary<ushort, ModbusRegisterValue> addressValueDictionary)
		{
			// if the function code of the response doesn't match the request, the response is invalid
			if (this.IsMatchingFunctionCode(this.responseData, command.FunctionCode))
			{
				// if the response is valid, save the response data into the value dictionary
				if (this.TryReadData(command, addressValueDictionary))
				{
					return ModbusResponseResult.ValidData;
				}

				if (this.TryReadErrorCode(command, addressValueDictionary))
				{
					return ModbusResponseResult.ValidErrorCode;
				}
			}

			return ModbusResponseResult.Invalid;
		}

		protected abstract bool TryReadData(ModbusCommand command, SortedDictionary<ushort, ModbusRegisterValue> addressValueDictionary);

		protected abstract bool TryReadErrorCode(ModbusCommand command, SortedDictionary<ushort, ModbusRegisterValue> addressValueDictionary);

		protected bool IsMatchingFunctionCode(byte[] responseData, ModbusFunctionCode requestedFunctionCode)
		{
			if (responseData.Length < 1)
				return false;
			// Only defined function codes pass; the byte is boxed, so its type must match the
			// enum's underlying type.
			if (!Enum.IsDefined(typeof(ModbusFunctionCode), responseData[0]))
				return false;
			if (!Enum.IsDefined(typeof(ModbusFunctionCode), responseData[0]))
			{
				return false;
			}

			ModbusFunctionCode functionCode = (ModbusFunctionCode)responseData[0];
			// An Error function code, or the requested one with the exception bit set, is accepted,
			// so exception replies still reach TryReadErrorCode.
			return (requestedFunctionCode == functionCode || functionCode == ModbusFunctionCode.Error) ||
			       (byte)functionCode == ((byte)requestedFunctionCode | 0x80);
		}

		public ModbusFunctionCode functionCode;

		public byte[] responseData;
	}
}
