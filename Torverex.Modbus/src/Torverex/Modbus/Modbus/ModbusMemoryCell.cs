/*
 * Represents one 16-bit Modbus register at a fixed address. It is tied to the value that owns it
 * and to the positions in that value's bytes that the register's high and low bytes map to. An
 * index of -1 means that half of the register is not mapped.
 */
using System;
using Torverex.Modbus.Commands;
using Torverex.Modbus.Devices.Values;

// ReSharper disable once CheckNamespace
namespace Torverex.Modbus.Modbus
{
    internal class ModbusMemoryCell : IDisposable
    {
        public readonly ushort Address;
        public ushort Value;
        public int MapLowByteToToValueByteIndex;
        public int MapHighByteToToValueByteIndex;
        public IModbusValue ModbusValue;

        public ModbusMemoryCell(ushort address, IModbusValue modbusValue)
        {
            Address = address;
            ModbusValue = modbusValue ?? throw new ArgumentNullException(nameof(modbusValue));
            MapLowByteToToValueByteIndex = -1;
            MapHighByteToToValueByteIndex = -1;
        }

        public void Dispose()
        {
            ModbusValue = null;
        }
    }
}
