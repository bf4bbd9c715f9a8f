namespace Torverex.Modbus.Devices.Values
{
    public interface IModbusValueChangedEventArgs
    {
        IModbusValue ModbusValueObject { get; }
    }
}
