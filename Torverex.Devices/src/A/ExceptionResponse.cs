/*
 * Base for payload-free responses that also carry a ModbusExceptionCode, fixed at construction and
 * read back through ExceptionsCode; each subclass fixes the function code.
 */
namespace A
{
    internal abstract class ExceptionResponse : NoDataResponse
    {
        private readonly ModbusExceptionCode exceptionCode;
        protected ExceptionResponse(ModbusFunctionCode functionCode, ModbusExceptionCode exceptionCode, ushort transactionIdentifier, byte unitIdentifier)
            : base(functionCode, transactionIdentifier, unitIdentifier)
        {
            this.exceptionCode = exceptionCode;
        }
        public ModbusExceptionCode ExceptionsCode => exceptionCode;
    }
}
