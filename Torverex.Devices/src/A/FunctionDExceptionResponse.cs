/*
 * Exception response with its function code fixed to ModbusFunctionCode.D; only the exception code
 * and identifiers vary.
 */
namespace A
{
    internal sealed class FunctionDExceptionResponse : ExceptionResponse
    {
        internal FunctionDExceptionResponse(ModbusExceptionCode exceptionCode, ushort transactionIdentifier, byte unitIdentifier)
            : base(ModbusFunctionCode.D, exceptionCode, transactionIdentifier, unitIdentifier)
        { }
    }
}
