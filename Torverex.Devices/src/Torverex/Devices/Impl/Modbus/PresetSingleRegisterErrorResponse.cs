namespace Torverex.Devices.Impl.Modbus
{
    /// <summary>
    ///     Preset single register error response for Modbus.
    /// </summary>
    internal sealed class PresetSingleRegisterErrorResponse : ModbusErrorResponse
    {
        /// <summary>
        /// Sets the error function code for single register presets and keeps the exception code
        /// taken from the reply.
        /// </summary>
        internal PresetSingleRegisterErrorResponse(ModbusExceptionCode exceptionCode, ushort transactionIdentifier,
            byte unitIdentifier) : base(
            ModbusFunctionCode.PresetSingleRegisterError, exceptionCode, transactionIdentifier, unitIdentifier)
        {
        }
    }
}
