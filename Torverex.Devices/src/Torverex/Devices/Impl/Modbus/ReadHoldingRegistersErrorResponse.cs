namespace Torverex.Devices.Impl.Modbus
{
    /// <summary>
    ///     Read holding registers error response for Modbus.
    /// </summary>
    internal sealed class ReadHoldingRegistersErrorResponse : ModbusErrorResponse
    {
        /// <summary>
        /// Sets the error function code for holding register reads, with the exception code from
        /// the reply.
        /// </summary>
        internal ReadHoldingRegistersErrorResponse(ModbusExceptionCode exceptionCode, ushort transactionIdentifier,
            byte unitIdentifier) : base(
            ModbusFunctionCode.ReadHoldingRegistersError, exceptionCode, transactionIdentifier, unitIdentifier)
        {
        }
    }
}
