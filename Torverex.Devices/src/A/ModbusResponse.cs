/*
 * Holds a reply's transaction identifier, unit identifier, function code and payload. Parse turns
 * a buffer that starts with a header into a typed response through
 * ModbusFrameFactory.CreateResponse.
 */
using System;
using System.Runtime.InteropServices;

namespace A
{
    internal abstract class ModbusResponse
    {
        private readonly UInt16 transactionIdentifier;
        protected readonly byte[] data;
        private readonly byte unitIdentifier;
        private readonly ModbusFunctionCode functionCode;
        protected ModbusResponse(ModbusFunctionCode functionCode, UInt16 transactionIdentifier, byte unitIdentifier, byte[] data)
        {
            this.data = data;
            this.transactionIdentifier = transactionIdentifier;
            this.functionCode = functionCode;
            this.unitIdentifier = unitIdentifier;
        }
        internal static ModbusResponse Parse(byte[] buffer)
        {
            var header = ModbusHeader.Parse(buffer);
            if (header == null)
                return null;
            var headerSize = Marshal.SizeOf(typeof(ModbusHeader));
            // Length counts the unit identifier and function code, which the header already holds.
            // Length 6 gives 4 payload bytes, copied from just after the header. Length 1 gives -1
            // and so null, as does a buffer too short for the payload.
            var dataLength = header.Length - 2;
            if ((dataLength < 0) || (dataLength > buffer.Length - headerSize))
                return null;
            var payload = new byte[dataLength];
            Array.Copy(buffer, headerSize, payload, 0, dataLength);
            return ModbusFrameFactory.CreateResponse(header, payload);
        }
        public UInt16 TransactionIdentifier => transactionIdentifier;
        public byte UnitIdentifier => unitIdentifier;
        public ModbusFunctionCode FunctionCode => functionCode;
    }
}
