/*
 * Turns a reply's byte-counted data into 16-bit register values, two bytes each, passing each
 * value read by BitConverter through ByteOrderExtension.ReverseBytes.
 */
using Torverex.Base.Utils;
using System;
using System.Collections.Generic;

namespace A
{
    internal sealed class ReadRegistersResponse : ModbusResponse
    {
        private readonly ushort[] registerValues;
        internal ReadRegistersResponse(ushort transactionIdentifier, byte unitIdentifier, byte[] data)
            : base(ModbusFunctionCode.U, transactionIdentifier, unitIdentifier, data)
        {
            // Capping at data.Length - 2 keeps index + 1 inside the array; with data {4, a, b, c,
            // d}, the count becomes 3 and indexes 1 and 3 are read.
            var byteCount = data.Length > 0 ? Math.Min(data[0], data.Length - 2) : 0;
            var values = new List<ushort>();
            for (var index = 1; index <= byteCount; index += 2)
            {
                var value = ByteOrderExtension.ReverseBytes(BitConverter.ToUInt16(data, index));
                values.Add(value);
            }
            registerValues = values.ToArray();
        }
        public ushort[] RegisterValues => registerValues;
    }
}
