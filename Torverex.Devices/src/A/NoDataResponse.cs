/*
 * Base for responses without a payload; it passes null as the data to ModbusResponse.
 */
namespace A
{
    internal abstract class NoDataResponse : ModbusResponse
    {
        protected NoDataResponse(ModbusFunctionCode functionCode, ushort transactionIdentifier, byte unitIdentifier) : base(functionCode, transactionIdentifier, unitIdentifier, null)
        { }
    }
}
