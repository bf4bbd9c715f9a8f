namespace A
{
    /// <summary>
    /// Builds the response objects: from a received header and its data, or, for a request that
    /// got no reply, from the request alone.
    /// </summary>
    internal static class ModbusFrameFactory
    {
        /// <summary>
        /// Returns null for a function code that no response class handles.
        /// </summary>
        internal static ModbusResponse CreateResponse(ModbusHeader header, byte[] payload)
        {
            var transactionIdentifier = header.TransactionIdentifier;
            var unitIdentifier = header.UnitIdentifier;
            // An exception reply carries the exception code as its first data byte.
            var exceptionCode = ((byte)header.FunctionCode > 0x80) && (payload.Length != 0) ? (ModbusExceptionCode)payload[0] : ModbusExceptionCode.None;
            switch (header.FunctionCode)
            {
                case ModbusFunctionCode.E:
                    return new ReadCoilsResponse(transactionIdentifier, unitIdentifier, payload);
                case ModbusFunctionCode.H:
                    return new ReadDiscreteInputsResponse(transactionIdentifier, unitIdentifier, payload);
                case ModbusFunctionCode.U:
                case ModbusFunctionCode.ReadInputRegisters:
                    return new ReadRegistersResponse(transactionIdentifier, unitIdentifier, payload);
                case ModbusFunctionCode.WriteSingleCoil:
                case ModbusFunctionCode.WriteSingleRegister:
                case ModbusFunctionCode.WriteMultipleCoils:
                case ModbusFunctionCode.WriteMultipleRegisters:
                    return new EmptyResponse(header.FunctionCode, transactionIdentifier, unitIdentifier);
                case ModbusFunctionCode.D:
                    return new FunctionDExceptionResponse(exceptionCode, transactionIdentifier, unitIdentifier);
                case ModbusFunctionCode.L:
                    return new FunctionLExceptionResponse(exceptionCode, transactionIdentifier, unitIdentifier);
                case ModbusFunctionCode.M:
                    return new FunctionMExceptionResponse(exceptionCode, transactionIdentifier, unitIdentifier);
                case ModbusFunctionCode.W:
                    return new FunctionWExceptionResponse(exceptionCode, transactionIdentifier, unitIdentifier);
                default:
                    return null;
            }
        }

        /// <summary>
        /// An echo of the request: its function code, transaction and unit identifiers, no data.
        /// </summary>
        internal static ModbusResponse CreateResponse(ModbusRequest command)
        {
            return command == null ? null : new EmptyResponse(command.FunctionCode, command.TransactionIdentifier, command.UnitIdentifier);
        }
    }
}
