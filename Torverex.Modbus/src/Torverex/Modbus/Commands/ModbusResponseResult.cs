namespace Torverex.Modbus.Commands
{
    /// <summary>
    /// Outcome of checking a response against its request.
    /// </summary>
    public enum ModbusResponseResult
    {
        Invalid,
        ValidData,
        ValidErrorCode
    }
}
