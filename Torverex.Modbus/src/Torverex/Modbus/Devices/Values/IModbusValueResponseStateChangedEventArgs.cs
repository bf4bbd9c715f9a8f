namespace Torverex.Modbus.Devices.Values
{
    public interface IModbusValueResponseStateChangedEventArgs
    {
        IModbusValue ModbusValueObject { get; }

        ReadWriteType ReadWriteType { get; }

        ModbusValueResponseState ResponseState { get; }
    }
}
