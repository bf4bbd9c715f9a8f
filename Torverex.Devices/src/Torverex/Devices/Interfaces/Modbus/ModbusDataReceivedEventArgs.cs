using Torverex.Devices.Contracts.Internal.Interfaces.Modbus;
namespace Torverex.Devices.Interfaces.Modbus
{
    using System;

    /// <summary>
    /// Represents the arguments of a modbus data received event.
    /// </summary>
    public sealed class ModbusDataReceivedEventArgs : EventArgs
    {
    }
}
