/*
 * Holds the type name string for serial Modbus devices used by the observer's translation table.
 */
namespace Torverex.Sympholight.Devices
{
    public static  class SerialDeviceTypeNames
    {
        public const string SerialModbusDevice = "Serial Modbus Device";
    }
}
