/*
 * Exception response with its function code fixed to ModbusFunctionCode.M; only the exception code
 * and identifiers vary.
 */
namespace A
{
    internal sealed class FunctionMExceptionResponse : ExceptionResponse
    {
        internal FunctionMExceptionResponse(ModbusExceptionCode exceptionCode, ushort transactionIdentifier, byte unitIdentifier)
            : base(ModbusFunctionCode.M, exceptionCode, transactionIdentifier, unitIdentifier)
        { }
    }
}
