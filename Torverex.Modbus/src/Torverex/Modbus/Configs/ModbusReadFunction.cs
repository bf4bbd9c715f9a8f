namespace Torverex.Modbus.Configs
{
    /// <summary>
    /// The function used to read a value. The numbers are the Modbus function codes, and the
    /// names match <see cref="Torverex.Modbus.Modbus.ModbusFunctionCode"/>.
    /// </summary>
    public enum ModbusReadFunction
    {
        None = 0,
        Unknown = None,
        ReadCoils = 1,
        ReadDiscreteInputs = 2,
        ReadInputStatus = ReadDiscreteInputs,
        ReadHoldingRegisters = 3,
        ReadInputRegister = 4
    }
}
