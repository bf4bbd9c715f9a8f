namespace Torverex.Devices.Impl.Modbus
{
    /// <summary>
    ///     Read input registers error response for Modbus.
    /// </summary>
    internal sealed class ReadInputRegistersErrorResponse : ModbusErrorResponse
    {
        /// <summary>
        /// Sets the error function code for input register reads, with the exception code from the
        /// reply.
        /// </summary>
        internal ReadInputRegistersErrorResponse(ModbusExceptionCode exceptionCode, ushort transactionIdentifier,
            byte unitIdentifier) : base(
            ModbusFunctionCode.ReadInputRegistersError, exceptionCode, transactionIdentifier, unitIdentifier)
        {
        }
    }
}
