/*
 * Exception response with its function code fixed to ModbusFunctionCode.L; only the exception code
 * and identifiers vary.
 */
namespace A
{
    internal sealed class FunctionLExceptionResponse : ExceptionResponse
    {
        internal FunctionLExceptionResponse(ModbusExceptionCode exceptionCode, ushort transactionIdentifier, byte unitIdentifier)
            : base(ModbusFunctionCode.L, exceptionCode, transactionIdentifier, unitIdentifier)
        { }
    }
}
