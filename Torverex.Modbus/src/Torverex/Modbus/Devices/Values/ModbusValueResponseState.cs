namespace Torverex.Modbus.Devices.Values
{
    /// <summary>
    /// The outcome of the last read or write of a value.
    /// </summary>
    public enum ModbusValueResponseState
    {
        None,
        Ok,
        NoResponse,
        ErrorResponse,
        InvalidResponse
    }
}
