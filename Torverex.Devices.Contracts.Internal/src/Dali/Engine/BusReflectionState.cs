/*
 * State recorded on a DALI command frame. The enum is byte-backed, with explicit values from 0 to
 * 7.
 */
namespace Torverex.Devices.Contracts.Internal.Dali.Engine
{
    public enum BusReflectionState : byte
    {
        None = 0,
        Echo = 0x01, 
        Bus = 0x02, 
        Collision = 0x03, 
        Busy = 0x04, 
        Timeout = 0x05,
        ErrorShort = 0x06, 
        ErrorBusVoltage = 0x07
    }
}
