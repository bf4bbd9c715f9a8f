namespace Torverex.Modbus.Configs
{
    /// <summary>
    /// The function used to write a value. The numbers are the Modbus function codes, and the
    /// names match <see cref="Torverex.Modbus.Modbus.ModbusFunctionCode"/>.
    /// </summary>
    public enum ModbusWriteFunction
    {
        None = 0,
        Disable = None,
        Unknown = None,
        WriteSingleCoil = 5,
        WriteSingleRegister = 6,
        WriteMultipleCoils = 15,
        WriteMultipleRegisters = 16,
        WriteReadMultipleRegisters = 23
    }
}
