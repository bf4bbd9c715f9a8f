using System;
using Torverex.Modbus.Configs;

namespace Torverex.Modbus.Devices.Values
{
    /// <summary>
    /// One typed value of a device. Value is the register content; ScaledValue is Value times
    /// ScaleFactor. Setting either on a writable value queues a write to the device.
    /// </summary>
    public interface IModbusValue : IDisposable
    {
        string Identifier { get; }

        IValueConfig ValueConfig { get; }

        object Value { get; set; }

        double ScaledValue { get; set; }

        double ScaleFactor { get; }

        bool IsReadable { get; }

        bool IsWritable { get; }

        int RefreshTimeInSeconds { get; set; }

        /// <summary>
        /// When the next read is due (UTC ticks); 0 means not scheduled.
        /// </summary>
        long NextReadValueTimeTicks { get; set; }

        ModbusValueResponseState ReadResponse { get; }

        ModbusValueResponseState WriteResponse { get; }
    }
}
