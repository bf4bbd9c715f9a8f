namespace Torverex.Devices.Impl.Modbus
{
    /// <summary>
    ///     Modbus factory that handles formatting requests/responses into Modbus compliant frames.
    /// </summary>
    internal sealed class ModbusFrameFactory
    {
        #region Methods

        /// <summary>
        ///     Creates a Modbus response from a received header and the frame data that follows it.
        /// </summary>
        /// <param name="header">The header of the received frame.</param>
        /// <param name="frameData">The frame data that follows the header.</param>
        /// <returns>The response, or null for an unsupported function code.</returns>
        public static ModbusResponse CreateResponse(ModbusResponseHeader header, byte[] frameData)
        {
            // Stays null when the function code matches no case below, and callers get that null
            // back.
            ModbusResponse response = null;
            var transactionIdentifier = header.TransactionIdentifier;
            var unitIdentifier = header.UnitIdentifier;
            var exceptionCode = ModbusExceptionCode.None;
            // Error replies carry a function code above 128, and their first data byte is the
            // exception code. For normal replies the code stays None.
            if ((byte) header.FunctionCode > 128 && frameData.Length != 0)
            {
                // This reads only one byte, so an error reply with no data keeps None.
                exceptionCode = (ModbusExceptionCode) frameData[0];
            }

            // Normal and error codes map one-to-one onto response types. A new function code needs
            // a case here, or it silently produces null.
            switch (header.FunctionCode)
            {
                case ModbusFunctionCode.ReadCoilStatus:
                    response = new ReadCoilStatusResponse(transactionIdentifier, unitIdentifier, frameData);
                    break;
                case ModbusFunctionCode.ReadInputStatus:
                    response = new ReadInputStatusResponse(transactionIdentifier, unitIdentifier, frameData);
                    break;
                case ModbusFunctionCode.ForceSingleCoil:
                    response = new ForceSingleCoilResponse(transactionIdentifier, unitIdentifier, frameData);
                    break;
                case ModbusFunctionCode.ForceMultipleCoils:
                    response = new ForceMultipleCoilsResponse(transactionIdentifier, unitIdentifier, frameData);
                    break;
                case ModbusFunctionCode.ReadHoldingRegisters:
                    response = new ReadHoldingRegistersResponse(transactionIdentifier, unitIdentifier, frameData);
                    break;
                case ModbusFunctionCode.ReadInputRegisters:
                    response = new ReadInputRegistersResponse(transactionIdentifier, unitIdentifier, frameData);
                    break;
                case ModbusFunctionCode.PresetSingleRegister:
                    response = new PresetSingleRegisterResponse(transactionIdentifier, unitIdentifier, frameData);
                    break;
                case ModbusFunctionCode.PresetMultipleRegisters:
                    // The PresetMultipleRegisters code maps to WriteMultipleRegistersResponse,
                    // which is the same function under another name.
                    response = new WriteMultipleRegistersResponse(transactionIdentifier, unitIdentifier, frameData);
                    break;
                // Error cases ignore frameData beyond the exception code taken above.
                case ModbusFunctionCode.ReadCoilStatusError:
                    response = new ReadCoilStatusErrorResponse(exceptionCode, transactionIdentifier, unitIdentifier);
                    break;
                case ModbusFunctionCode.ReadInputStatusError:
                    response = new ReadInputStatusErrorResponse(exceptionCode, transactionIdentifier, unitIdentifier);
                    break;
                case ModbusFunctionCode.ForceSingleCoilError:
                    response = new ForceSingleCoilErrorResponse(exceptionCode, transactionIdentifier, unitIdentifier);
                    break;
                case ModbusFunctionCode.ForceMultipleCoilsError:
                    response = new ForceMultipleCoilsErrorResponse(exceptionCode, transactionIdentifier,
                        unitIdentifier);
                    break;
                case ModbusFunctionCode.ReadHoldingRegistersError:
                    response = new ReadHoldingRegistersErrorResponse(exceptionCode, transactionIdentifier,
                        unitIdentifier);
                    break;
                case ModbusFunctionCode.ReadInputRegistersError:
                    response = new ReadInputRegistersErrorResponse(exceptionCode, transactionIdentifier,
                        unitIdentifier);
                    break;
                case ModbusFunctionCode.PresetSingleRegisterError:
                    response = new PresetSingleRegisterErrorResponse(exceptionCode, transactionIdentifier,
                        unitIdentifier);
                    break;
                case ModbusFunctionCode.PresetMultipleRegistersError:
                    response = new PresetMultipleRegistersErrorResponse(exceptionCode, transactionIdentifier,
                        unitIdentifier);
                    break;
            }

            return response;
        }

        /// <summary>
        ///     Creates a Modbus echo response for the specified request <see cref="ModbusFrame" />.
        /// </summary>
        /// <param name="frame">The request frame to answer.</param>
        /// <returns>The echo response, or null if no frame was given.</returns>
        public static ModbusEchoResponse CreateWriteResponse(ModbusFrame frame)
        {
            // A null frame gives a null response rather than an exception.
            ModbusEchoResponse response = null;
            if (frame != null)
            {
                // An echo keeps only the function code, transaction and unit identifiers from the
                // request.
                response = new ModbusEchoResponse(frame.FunctionCode, frame.TransactionIdentifier,
                    frame.UnitIdentifier);
            }

            return response;
        }

        #endregion
    }
}
