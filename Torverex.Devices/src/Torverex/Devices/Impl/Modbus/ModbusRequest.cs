using System;

namespace Torverex.Devices.Impl.Modbus
{
    /// <summary>
    ///     Base request for Modbus.
    /// </summary>
    internal abstract class ModbusRequest : ModbusFrame
    {
        /// <summary>
        /// This counter is shared by all requests and unsynchronized, so concurrent construction
        /// can hand out duplicate identifiers.
        /// </summary>
        private static ushort transactionId;

        private readonly byte[] frameBytes;

        private readonly bool isValidCommand;

        private readonly ushort transactionIdentifier;

        private readonly byte unitIdentifier;

        private readonly ModbusFunctionCode functionCode;

        /// <summary>
        /// An empty frameData leaves the request invalid, with no header, no bytes and zero
        /// identifiers. GetBytes then returns null.
        /// </summary>
        protected ModbusRequest(ModbusFunctionCode functionCode, byte[] frameData)
        {
            this.isValidCommand = (frameData.Length != 0);
            if (this.IsValidCommand)
            {
                // An identifier is consumed only for valid commands, so invalid ones leave no gap
                // in the sequence.
                this.transactionIdentifier = NextTransactionIdentifier();
                this.functionCode = functionCode;
                ModbusMessageHeader modbusMessageHeader =
                    ModbusMessageHeader.Create(this.TransactionIdentifier, functionCode, frameData);
                byte[] headerBytes = modbusMessageHeader.GetBytes();
                // The frame is the header bytes followed directly by frameData.
                this.frameBytes = new byte[headerBytes.Length + frameData.Length];
                Array.Copy(headerBytes, this.frameBytes, headerBytes.Length);
                Array.Copy(frameData, 0, this.frameBytes, headerBytes.Length, frameData.Length);
                this.unitIdentifier = modbusMessageHeader.UnitIdentifier;
            }
        }

        public bool IsValidCommand
        {
            get { return this.isValidCommand; }
        }

        public ushort TransactionIdentifier
        {
            get { return this.transactionIdentifier; }
        }

        public byte UnitIdentifier
        {
            get { return this.unitIdentifier; }
        }

        public ModbusFunctionCode FunctionCode
        {
            get { return this.functionCode; }
        }

        public byte[] GetBytes()
        {
            return this.frameBytes;
        }

        private static ushort NextTransactionIdentifier()
        {
            var result = transactionId;
            // This wraps from 65535 back to 0 through the ushort cast.
            transactionId = (ushort) (result + 1);
            return result;
        }
    }
}
