namespace Torverex.Devices.Impl.Modbus
{
    /// <summary>
    ///     Preset multiple registers error response for Modbus.
    /// </summary>
    internal sealed class PresetMultipleRegistersErrorResponse : ModbusErrorResponse
    {
        /// <summary>
        /// Sets the error function code for multiple register presets, together with the exception
        /// code and identifiers from the reply.
        /// </summary>
        internal PresetMultipleRegistersErrorResponse(ModbusExceptionCode exceptionCode, ushort transactionIdentifier,
            byte unitIdentifier) : base(
            ModbusFunctionCode.PresetMultipleRegistersError, exceptionCode, transactionIdentifier, unitIdentifier)
        {
        }
    }
}
