/*
 * Unpacks a reply's coil bytes into CoilState values, eight per byte, least significant bit first,
 * with set bits as CoilState.E and clear bits as CoilState.H.
 */
using System;
using System.Collections.Generic;

namespace A
{
    internal sealed class ReadCoilsResponse : ModbusResponse
    {
        private readonly CoilState[] coilStates;
        internal ReadCoilsResponse(ushort transactionIdentifier, byte unitIdentifier, byte[] data) : base(ModbusFunctionCode.E, transactionIdentifier, unitIdentifier, data)
        {
            // data[0] is the byte count, capped at the bytes actually present; for example, data
            // {1, 0x05} yields E, H, E and then five H.
            var byteCount = data.Length > 0 ? Math.Min(data[0], data.Length - 1) : 0;
            var states = new List<CoilState>();
            for (var byteIndex = 1; byteIndex <= byteCount; byteIndex++)
            {
                for (var bit = 0; bit < 8; bit++)
                {
                    var mask = (byte)(1 << bit);
                    states.Add((data[byteIndex] & mask) != 0 ? CoilState.E : CoilState.H);
                }
            }
            coilStates = states.ToArray();
        }
        public CoilState[] CoilStates => coilStates;
    }
}
