using Torverex.Modbus.Modbus;

namespace Torverex.Modbus
{
	internal sealed class ModbusResponseFactory
	{
		public ModbusResponseFactory()
		{
		}

		public static ModbusResponse CreateResponse(ModbusFunctionCode functionCode, byte[] responseData)
		{
			// Arrays of one byte or less, null arrays and codes without a response class all yield
			// an UnknownModbusResponse.
			if (responseData is not null && responseData.Length > 1)
			{
				// The code passed in chooses the class; the first byte of the data is checked
				// later, in IsValidResponse.
				switch (functionCode)
				{
					case ModbusFunctionCode.None:
					{
						break;
					}
					case ModbusFunctionCode.ReadCoils:
					{
						return new ReadCoilsResponse(responseData);
					}
					case ModbusFunctionCode.ReadDiscreteInputs:
					{
						return new ReadDiscreteInputsResponse(responseData);
					}
					case ModbusFunctionCode.ReadHoldingRegisters:
					{
						return new ReadHoldingRegistersResponse(responseData);
					}
					case ModbusFunctionCode.ReadInputRegister:
					{
						return new ReadInputRegisterResponse(responseData);
					}
					case ModbusFunctionCode.WriteSingleCoil:
					{
						return new WriteSingleCoilResponse(responseData);
					}
					case ModbusFunctionCode.WriteSingleRegister:
					{
						return new WriteSingleRegisterResponse(responseData);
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
						return new WriteMultipleCoilsResponse(responseData);
					}
					case ModbusFunctionCode.WriteMultipleRegisters:
					{
						return new WriteMultipleRegistersResponse(responseData);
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
						return new WriteReadMultipleRegistersResponse(responseData);
					}
					case ModbusFunctionCode.ReadFifoQueue:
					case ModbusFunctionCode.Error:
					case ModbusFunctionCode.ErrorWriteReadMultipleRegisters:
					{
						break;
					}
				}
			}

			return new UnknownModbusResponse();
		}
	}
}
