/*
 * Exception response with its function code fixed to ModbusFunctionCode.W; only the exception code
 * and identifiers vary.
 */
namespace A
{
    internal sealed class FunctionWExceptionResponse : ExceptionResponse
    {
        internal FunctionWExceptionResponse(ModbusExceptionCode exceptionCode, ushort transactionIdentifier, byte unitIdentifier)
            : base(ModbusFunctionCode.W, exceptionCode, transactionIdentifier, unitIdentifier)
        { }
    }
}
