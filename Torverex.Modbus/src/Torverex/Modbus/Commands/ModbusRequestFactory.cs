/*
 * Maps a sequence's function code to the matching concrete request class, passing the start
 * address, the values and the device timeout through unchanged.
 */
using System.Collections.Generic;
using Torverex.Modbus.Modbus;

namespace Torverex.Modbus.Commands
{
    class ModbusRequestFactory
    {
        /// <summary>
        /// Returns null in two cases: there are no values, or the function code has no request
        /// class here. Callers must check for null before adding the result to a sequence.
        /// </summary>
        public static ModbusRequest CreateModbusRequestCommand(ModbusRequestCommandSequence commandSequence, ushort modbusStartAddress, 
            List<ushort> modbusValues, int deviceResponseTimeoutInMilliseconds)
        {
            // An empty or null list is rejected before the code is looked at, so even a supported
            // code yields null when there are no values.
            if (modbusValues == null || modbusValues.Count == 0)
            {
                return null;
            }

            // The code is taken from the sequence, not from a parameter, so every request built
            // for a sequence shares its function code.
            switch (commandSequence.FunctionCode)
            {
                // Each case that only breaks falls through to the null return below. These include
                // None, the exception-status, diagnostic, event, server-id, file-record,
                // mask-write and FIFO functions, Error and ErrorWriteReadMultipleRegisters.
                case ModbusFunctionCode.None:
                    break;
                case ModbusFunctionCode.ReadCoils:
                    return new ReadCoilsRequest(commandSequence, modbusStartAddress, modbusValues, deviceResponseTimeoutInMilliseconds);
                case ModbusFunctionCode.ReadDiscreteInputs:
                    return new ReadDiscreteInputsRequest(commandSequence, modbusStartAddress, modbusValues, deviceResponseTimeoutInMilliseconds);
                case ModbusFunctionCode.ReadHoldingRegisters:
                    return new ReadHoldingRegistersRequest(commandSequence, modbusStartAddress, modbusValues, deviceResponseTimeoutInMilliseconds);
                case ModbusFunctionCode.ReadInputRegister:
                    return new ReadInputRegisterRequest(commandSequence, modbusStartAddress, modbusValues, deviceResponseTimeoutInMilliseconds);
                case ModbusFunctionCode.WriteSingleCoil:
                    return new WriteSingleCoilRequest(commandSequence, modbusStartAddress, modbusValues, deviceResponseTimeoutInMilliseconds);
                case ModbusFunctionCode.WriteSingleRegister:
                    return new WriteSingleRegisterRequest(commandSequence, modbusStartAddress, modbusValues, deviceResponseTimeoutInMilliseconds);
                case ModbusFunctionCode.ReadExceptionStatus:
                    break;
                case ModbusFunctionCode.Diagnostic:
                    break;
                case ModbusFunctionCode.GetComEventCounter:
                    break;
                case ModbusFunctionCode.GetComEventLog:
                    break;
                case ModbusFunctionCode.WriteMultipleCoils:
                    return new WriteMultipleCoilsRequest(commandSequence, modbusStartAddress, modbusValues, deviceResponseTimeoutInMilliseconds);
                case ModbusFunctionCode.WriteMultipleRegisters:
                    return new WriteMultipleRegistersRequest(commandSequence, modbusStartAddress, modbusValues, deviceResponseTimeoutInMilliseconds);
                case ModbusFunctionCode.ReportServerId:
                    break;
                case ModbusFunctionCode.ReadFileRecord:
                    break;
                case ModbusFunctionCode.WriterFileRecord:
                    break;
                case ModbusFunctionCode.MaskWriteRegister:
                    break;
                case ModbusFunctionCode.WriteReadMultipleRegisters:
                    // The combined write-read request receives the same single value list as the
                    // write requests.
                    return new WriteReadMultipleRegistersRequest(commandSequence, modbusStartAddress, modbusValues, deviceResponseTimeoutInMilliseconds);
                case ModbusFunctionCode.ReadFifoQueue:
                    break;
                case ModbusFunctionCode.Error:
                    break;
                case ModbusFunctionCode.ErrorWriteReadMultipleRegisters:
                    break;
            }

            return null;
        }
    }
}
