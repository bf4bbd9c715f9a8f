using System.Collections.Generic;
using Torverex.Modbus.Devices.Values;

namespace Torverex.Modbus
{
    /// <summary>
    /// Internal side of a device value, used by the device, its value collection and the commands.
    /// </summary>
    internal interface IInternalModbusValue : IModbusValue
    {
        new ModbusValueResponseState ReadResponse { get; set; }

        new ModbusValueResponseState WriteResponse { get; set; }

        /// <summary>
        /// Schedules the next read one refresh time from now (0 when not polled).
        /// </summary>
        void RefreshNextReadValueTimeTicks();

        /// <summary>
        /// Resolves the values to be read again when this value changes.
        /// </summary>
        void InitializeRefreshReadValuesOnValueChanged();

        /// <summary>
        /// Queues a write of the current value when the value is writable.
        /// </summary>
        void ForceWriteValue();

        /// <summary>
        /// Sets whether the current value counts as written.
        /// </summary>
        void SetWritten(bool written);

        /// <summary>
        /// Takes the value from the registers read from the device.
        /// </summary>
        void UpdateValue(SortedDictionary<ushort, ModbusRegisterValue> cells, bool write);
    }
}
