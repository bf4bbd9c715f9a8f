/*
 * Base class for a parsed reply PDU. The constructor takes the function code from the first byte.
 * EvaluateResponse first checks that byte against the request's code, then lets the subclass try
 * to read the PDU as data and, if that fails, as an error reply. Parsed words are written into the
 * dictionary the caller passes in.
 */
using System;
using System.Collections.Generic;
using Torverex.Modbus.Modbus;

namespace Torverex.Modbus.Commands
{
    abstract class ModbusResponse
    {
        public ModbusFunctionCode FunctionCode;
        public byte[] PduData;

        protected ModbusResponse(byte[] pduData)
        {
            // Reading the first byte of an empty or null array throws; the catch turns that into
            // ModbusFunctionCode.None instead of failing construction.
            try
            {
                FunctionCode = (ModbusFunctionCode)pduData[0];
            }
            catch (Exception)
            {
                FunctionCode = ModbusFunctionCode.None;
            }

            PduData = pduData;
        }

        /// <summary>
        /// Data is tried before error, so a PDU accepted as data is never checked as an error
        /// reply. If the code check fails, neither evaluator is called.
        /// </summary>
        public ModbusResponseResult EvaluateResponse(ModbusRequest modbusRequest, SortedDictionary<ushort, ModbusWordValue> wordValues)
        {
            if (IsPduFunctionCodeValid(PduData, modbusRequest.FunctionCode))
            {
                if (EvaluateDataResponse(modbusRequest, wordValues))
                {
                    return ModbusResponseResult.ValidData;
                }

                if (EvaluateErrorResponse(modbusRequest, wordValues))
                {
                    return ModbusResponseResult.ValidErrorCode;
                }
            }

            return ModbusResponseResult.Invalid;
        }

        protected abstract bool EvaluateDataResponse(ModbusRequest modbusRequest, SortedDictionary<ushort, ModbusWordValue> wordValues);
        protected abstract bool EvaluateErrorResponse(ModbusRequest modbusRequest, SortedDictionary<ushort, ModbusWordValue> wordValues);

        /// <summary>
        /// Rejects an empty PDU and a first byte that is not a defined ModbusFunctionCode value.
        /// For a request code 0x03, for example, a reply byte of 0x03 passes, and so does 0x83
        /// (0x03 | 0x80).
        /// </summary>
        protected bool IsPduFunctionCodeValid(byte[] pduData, ModbusFunctionCode requestFunctionCode)
        {
            if (pduData.Length < 1)
            {
                return false;
            }

            if (!Enum.IsDefined(typeof(ModbusFunctionCode), pduData[0]))
            {
                return false;
            }

            if (!Enum.IsDefined(typeof(ModbusFunctionCode), pduData[0]))
            {
                return false;
            }

            ModbusFunctionCode responseFunctionCode = (ModbusFunctionCode)pduData[0];

            // The reply is accepted when it echoes the request's code, carries the Error code or
            // carries the request's code with the exception bit set.
            return (requestFunctionCode == responseFunctionCode || responseFunctionCode == ModbusFunctionCode.Error) 
                   || (byte)responseFunctionCode == ((byte)requestFunctionCode | 0x80);
        }
    }
}
