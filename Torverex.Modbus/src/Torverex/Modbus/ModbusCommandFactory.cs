using System.Collections.Generic;
using Torverex.Modbus;
using Torverex.Modbus.Configs;
using Torverex.Modbus.Modbus;

namespace Torverex.Modbus
{
	internal sealed class ModbusCommandFactory
	{
		public ModbusCommandFactory()
		{
		}

		/// <summary>
		/// Returns null for empty address lists and for function codes that have no command class
		/// here.
		/// </summary>
		public static ModbusCommand CreateCommand(ModbusValueCommands modbusCommands, ushort startAdress, List<ushort> addressValues, int responseTimeout)
		{
			if (addressValues is null || addressValues.Count == 0)
				return null;

			switch (modbusCommands.functionCode)
			{
				case ModbusFunctionCode.None:
				{
					break;
				}
				case ModbusFunctionCode.ReadCoils:
				{
					return new ReadCoilsRequest(modbusCommands, startAdress, addressValues, responseTimeout);
				}
				case ModbusFunctionCode.ReadDiscreteInputs:
				{
					return new ReadDiscreteInputsRequest(modbusCommands, startAdress, addressValues, responseTimeout);
				}
				case ModbusFunctionCode.ReadHoldingRegisters:
				{
					return new ReadHoldingRegistersRequest(modbusCommands, startAdress, addressValues, responseTimeout);
				}
				case ModbusFunctionCode.ReadInputRegister:
				{
					return new ReadInputRegisterRequest(modbusCommands, startAdress, addressValues, responseTimeout);
				}
				case ModbusFunctionCode.WriteSingleCoil:
				{
					return new WriteSingleCoilRequest(modbusCommands, startAdress, addressValues, responseTimeout);
				}
				case ModbusFunctionCode.WriteSingleRegister:
				{
					return new WriteSingleRegisterRequest(modbusCommands, startAdress, addressValues, responseTimeout);
				}
				case ModbusFunctionCode.ReadExceptionStatus:
				case ModbusFunctionCode.Diagnostic:
				case ModbusFunctionCode.GetComEventCounter:
				case ModbusFunctionCode.GetComEventLog:
				{
					break;
				}
				case ModbusFunctionCode.WriteMultipleCoils:
				{
					return new WriteMultipleCoilsRequest(modbusCommands, startAdress, addressValues, responseTimeout);
				}
				case ModbusFunctionCode.WriteMultipleRegisters:
				{
					return new WriteMultipleRegistersRequest(modbusCommands, startAdress, addressValues, responseTimeout);
				}
				case ModbusFunctionCode.ReportServerId:
				case ModbusFunctionCode.ReadFileRecord:
				case ModbusFunctionCode.WriterFileRecord:
				case ModbusFunctionCode.MaskWriteRegister:
				{
					break;
				}
				case ModbusFunctionCode.WriteReadMultipleRegisters:
				{
					return new WriteReadMultipleRegistersRequest(modbusCommands, startAdress, addressValues, responseTimeout);
				}
				case ModbusFunctionCode.ReadFifoQueue:
				case ModbusFunctionCode.Error:
				case ModbusFunctionCode.ErrorWriteReadMultipleRegisters:
				{
					break;
				}
			}
			return null;
		}
	}
}
