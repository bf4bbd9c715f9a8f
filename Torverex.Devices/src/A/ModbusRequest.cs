using System;

namespace A
{
    /// <summary>
    /// Base of a Modbus TCP request: the MBAP header followed by the function's data, with a
    /// transaction identifier taken from a counter shared by all requests.
    /// </summary>
    internal abstract class ModbusRequest
    {
        private static ushort transactionId;
        private readonly byte[] frameBytes;
        private readonly bool isValidCommand;
        private readonly ushort transactionIdentifier;
        private readonly byte unitIdentifier;
        private readonly ModbusFunctionCode functionCode;
        /// <summary>
        /// Empty frame data leaves the request invalid: no identifier is taken and GetBytes returns null.
        /// </summary>
        protected ModbusRequest(ModbusFunctionCode functionCode, byte[] frameData)
        {
            isValidCommand = frameData.Length != 0;
            if (isValidCommand)
            {
                transactionIdentifier = NextTransactionIdentifier();
                this.functionCode = functionCode;
                var header = ModbusTcpHeader.Create(transactionIdentifier, functionCode, frameData);
                var headerBytes = header.GetBytes();
                frameBytes = new byte[headerBytes.Length + frameData.Length];
                Array.Copy(headerBytes, frameBytes, headerBytes.Length);
                Array.Copy(frameData, 0, frameBytes, headerBytes.Length, frameData.Length);
                unitIdentifier = header.UnitId;
            }
        }
        public bool IsValidCommand => isValidCommand;
        public ushort TransactionIdentifier => transactionIdentifier;
        public byte UnitIdentifier => unitIdentifier;
        public ModbusFunctionCode FunctionCode => functionCode;
        /// <summary>
        /// The whole frame as it is sent.
        /// </summary>
        public byte[] GetBytes()
        {
            return frameBytes;
        }
        private static ushort NextTransactionIdentifier()
        {
            var result = transactionId;
            // Wraps from 65535 back to 0 through the ushort cast.
            transactionId = (ushort)(result + 1);
            return result;
        }
    }
}
