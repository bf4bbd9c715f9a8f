using System;
using System.Collections.Generic;
using Torverex.Modbus.Configs;

namespace Torverex.Modbus
{
    /// <summary>
    /// A queued write of one value: the register contents to send, by address, and the time the
    /// write was queued, so the oldest write goes first.
    /// </summary>
    internal sealed class WriteModbusValueCommand
    {
        /// <summary>
        /// The value to write.
        /// </summary>
        public readonly IInternalModbusValue ModbusValue;

        public readonly ModbusWriteFunction WriteFunction;

        /// <summary>
        /// The register contents to send, by address.
        /// </summary>
        public readonly SortedDictionary<ushort, ModbusRegisterValue> RegisterValues;

        /// <summary>
        /// When the write was queued (UTC ticks).
        /// </summary>
        public readonly long CreatedAtTimeTicks;

        public WriteModbusValueCommand(IInternalModbusValue modbusValue, ModbusWriteFunction writeFunction, SortedDictionary<ushort, ModbusRegisterValue> registerValues)
        {
            ModbusValue = modbusValue;
            WriteFunction = writeFunction;
            RegisterValues = registerValues;
            CreatedAtTimeTicks = DateTime.UtcNow.Ticks;
        }
    }
}
