/*
 * Unpacks a reply's input bytes into booleans, eight per byte, least significant bit first, so the
 * array length is always a multiple of eight.
 */
using System;
using System.Collections.Generic;

namespace A
{
    internal sealed class ReadDiscreteInputsResponse : ModbusResponse
    {
        private readonly bool[] inputStates;
        internal ReadDiscreteInputsResponse(ushort transactionIdentifier, byte unitIdentifier, byte[] data)
            : base(ModbusFunctionCode.H, transactionIdentifier, unitIdentifier, data)
        {
            // The count in data[0] is capped at the bytes present; with data {3, 0x01}, only one
            // byte is read, giving true followed by seven false.
            var byteCount = data.Length > 0 ? Math.Min(data[0], data.Length - 1) : 0;
            var states = new List<bool>();
            for (var byteIndex = 1; byteIndex <= byteCount; byteIndex++)
            {
                for (var bit = 0; bit < 8; bit++)
                {
                    var mask = (byte)(1 << bit);
                    states.Add((data[byteIndex] & mask) != 0);
                }
            }
            inputStates = states.ToArray();
        }
        public bool[] InputStates => inputStates;
    }
}
