/*
 * Turns a received PDU into the response class for a given function code. It falls back to
 * InvalidResponse when the data is too short or the code has no parser here.
 */
using Torverex.Modbus.Modbus;

namespace Torverex.Modbus.Commands
{
    class ModbusResponseFactory
    {
        /// <summary>
        /// The class is chosen by the functionCode argument, not by the PDU's first byte; the base
        /// class later compares that byte with the request's code.
        /// </summary>
        public static ModbusResponse CreateModbusResponseCommand(ModbusFunctionCode functionCode, byte[] pduData)
        {

            // At least two bytes are needed, the function code plus one more, so null, empty and
            // one-byte PDUs go straight to InvalidResponse.
            if (pduData != null && pduData.Length > 1)
            {
                switch (functionCode)
                {
                    // Each case that only breaks ends at the InvalidResponse return below.
                    case ModbusFunctionCode.None:
                        break;
                    case ModbusFunctionCode.ReadCoils:
                        return new ReadCoilsResponse(pduData);
                    case ModbusFunctionCode.ReadDiscreteInputs:
                        return new ReadDiscreteInputsResponse(pduData);
                    case ModbusFunctionCode.ReadHoldingRegisters:
                        return new ReadHoldingRegistersResponse(pduData);
                    case ModbusFunctionCode.ReadInputRegister:
                        return new ReadInputRegisterResponse(pduData);
                    case ModbusFunctionCode.WriteSingleCoil:
                        return new WriteSingleCoilResponse(pduData);
                    case ModbusFunctionCode.WriteSingleRegister:
                        return new WriteSingleRegisterResponse(pduData);
                    case ModbusFunctionCode.ReadExceptionStatus:
                        break;
                    case ModbusFunctionCode.Diagnostic:
                        break;
                    case ModbusFunctionCode.GetComEventCounter:
                        break;
                    case ModbusFunctionCode.GetComEventLog:
                        break;
                    case ModbusFunctionCode.WriteMultipleCoils:
                        return new WriteMultipleCoilsResponse(pduData);
                    case ModbusFunctionCode.WriteMultipleRegisters:
                        return new WriteMultipleRegistersResponse(pduData);
                    case ModbusFunctionCode.ReportServerId:
                        break;
                    case ModbusFunctionCode.ReadFileRecord:
                        break;
                    case ModbusFunctionCode.WriterFileRecord:
                        break;
                    case ModbusFunctionCode.MaskWriteRegister:
                        break;
                    case ModbusFunctionCode.WriteReadMultipleRegisters:
                        return new WriteReadMultipleRegistersResponse(pduData);
                    case ModbusFunctionCode.ReadFifoQueue:
                        break;
                    case ModbusFunctionCode.Error:
                        break;
                    case ModbusFunctionCode.ErrorWriteReadMultipleRegisters:
                        break;
                }
            }

            // Returning an object rather than null lets callers evaluate every reply the same way,
            // and an InvalidResponse always evaluates as Invalid.
            return new InvalidResponse();
        }
    }
}
