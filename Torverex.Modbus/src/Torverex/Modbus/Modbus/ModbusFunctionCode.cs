namespace Torverex.Modbus.Modbus
{
    /// <summary>
    /// Function codes of the Modbus application protocol. An exception response carries the
    /// request's code with the top bit set (request code + 0x80).
    /// </summary>
    public enum ModbusFunctionCode : byte
    {
        None = 0x00,
        ReadCoils = 0x01,
        ReadDiscreteInputs = 0x02,
        ReadHoldingRegisters = 0x03,
        ReadInputRegister = 0x04,
        WriteSingleCoil = 0x05,
        WriteSingleRegister = 0x06,
        ReadExceptionStatus = 0x07,
        Diagnostic = 0x08,
        GetComEventCounter = 0x0B,
        GetComEventLog = 0x0C,
        WriteMultipleCoils = 0x0F,
        WriteMultipleRegisters = 0x10,
        ReportServerId = 0x11,
        ReadFileRecord = 0x14,
        WriterFileRecord = 0x15,
        MaskWriteRegister = 0x16,
        WriteReadMultipleRegisters = 0x17,
        ReadFifoQueue = 0x18,
        Error = 0x80,
        ReadCoilsError = 0x81,
        ReadDiscreteInputsError = 0x82,
        ReadHoldingRegistersError = 0x83,
        ReadInputRegisterError = 0x84,
        WriteSingleCoilError = 0x85,
        WriteSingleRegisterError = 0x86,
        WriteMultipleCoilsError = 0x8F,
        WriteMultipleRegistersError = 0x90,
        ErrorWriteReadMultipleRegisters = 0x97
    }
}
