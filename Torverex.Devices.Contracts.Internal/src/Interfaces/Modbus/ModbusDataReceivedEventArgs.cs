/*
 * Event payload type for received Modbus data that carries no fields at all.
 */
namespace Torverex.Devices.Contracts.Internal.Interfaces.Modbus
{
    using System;

    public sealed class ModbusDataReceivedEventArgs : EventArgs
    {
        public ModbusDataReceivedEventArgs()
        {
        }
    }
}
