namespace Torverex.Modbus.Devices.Values
{
    public enum ReadWriteType
    {
        Read,
        Write
    }
}
