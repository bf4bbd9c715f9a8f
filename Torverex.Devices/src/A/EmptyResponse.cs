/*
 * Concrete response with no payload that keeps whatever function code it is given.
 */
namespace A
{
    internal sealed class EmptyResponse : NoDataResponse
    {
        public EmptyResponse(ModbusFunctionCode functionCode, ushort transactionIdentifier, byte unitIdentifier)
            : base(functionCode, transactionIdentifier, unitIdentifier)
        { }
    }
}
