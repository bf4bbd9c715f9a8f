/*
 * A placeholder reply. Both of its evaluators return false, so EvaluateResponse on it always
 * yields Invalid, whatever request it is checked against.
 */
using System.Collections.Generic;

namespace Torverex.Modbus.Commands
{
    class InvalidResponse : ModbusResponse
    {
        /// <summary>
        /// A one-byte zero PDU gives the base constructor a first byte to read.
        /// </summary>
        public InvalidResponse() : base(new byte[1])
        {
        }

        protected override bool EvaluateDataResponse(ModbusRequest modbusRequest, SortedDictionary<ushort, ModbusWordValue> wordValues)
        {
            return false;
        }

        protected override bool EvaluateErrorResponse(ModbusRequest modbusRequest, SortedDictionary<ushort, ModbusWordValue> wordValues)
        {
            return false;
        }
    }
}
