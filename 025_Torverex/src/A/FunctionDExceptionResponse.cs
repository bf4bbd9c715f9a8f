namespace A
{
    /// <summary>
    /// Error reply bound to function code D.
    /// </summary>
    internal sealed class FunctionDExceptionResponse : ExceptionResponse
    {
        internal FunctionDExceptionResponse(CTA exceptionCode, ushort transactionIdentifier, byte unitIdentifier)
            : base(ModbusFunctionCode.D, exceptionCode, transactionIdentifier, unitIdentifier)
        { }
    }
}
