/*
 * Holds memory cells keyed and ordered by register address under one lock, with a read-only view
 * for readers. SetMemoryCellMapping creates a cell on first use and records, in both directions,
 * which register byte feeds which value byte. The mapping is stored in the cell, and also in the
 * value when it implements IModbusValueByteMapping.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torverex.Modbus.Commands;
using Torverex.Modbus.Devices.Values;

// ReSharper disable once CheckNamespace
namespace Torverex.Modbus.Modbus
{
    internal class ModbusMemoryCells : IDisposable
    {
        private readonly SortedDictionary<ushort, ModbusMemoryCell> _memoryCells;
        private readonly object _accessLock = new object();

        public ModbusMemoryCells()
        {
            _memoryCells = new SortedDictionary<ushort, ModbusMemoryCell>();
            // The view wraps _memoryCells itself, so it reflects later changes and enumerates in
            // ascending address order.
            MemoryCells = new ReadOnlyDictionary<ushort, ModbusMemoryCell>(_memoryCells);
        }

        #region IDisposable Members

        public void Dispose()
        {
            lock (_accessLock)
            {
                foreach (var pair in _memoryCells)
                {
                    pair.Value.Dispose();
                }
                _memoryCells.Clear();
            }
        }

        #endregion

        public IReadOnlyDictionary<ushort, ModbusMemoryCell> MemoryCells { get; }

        public bool Add(ModbusMemoryCell memoryCell)
        {
            if (memoryCell == null)
            {
                return false;
            }

            lock (_accessLock)
            {
                // An address already present is refused, and the existing cell is kept.
                if (_memoryCells.ContainsKey(memoryCell.Address))
                {
                    return false;
                }

                _memoryCells.Add(memoryCell.Address, memoryCell);
            }

            return true;
        }

        public bool SetMemoryCellMapping(ushort modbusAddress, HighLow mapMbValue, int valueByteIndex, IModbusValue modbusValue)
        {
            if (modbusValue == null)
            {
                return false;
            }

            ModbusMemoryCell memoryCell = null;
            lock (_accessLock)
            {
                // When a cell already exists at the address it is reused as is, so its ModbusValue
                // stays the one it was created with, even if another value is passed now.
                if (!_memoryCells.TryGetValue(modbusAddress, out memoryCell))
                {
                    memoryCell = new ModbusMemoryCell(modbusAddress, modbusValue);
                    _memoryCells.Add(modbusAddress, memoryCell);
                }
            }

            // This assignment runs outside the lock. For example, address 0x0010 with High and
            // index 0 sets MapHighByteToToValueByteIndex to 0 and leaves the low index unchanged.
            switch (mapMbValue)
            {
                case HighLow.Low:
                    memoryCell.MapLowByteToToValueByteIndex = valueByteIndex;
                    break;
                case HighLow.High:
                    memoryCell.MapHighByteToToValueByteIndex = valueByteIndex;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(mapMbValue), mapMbValue, null);
            }

            if (modbusValue is IModbusValueByteMapping byteMappingValue)
            {
                byteMappingValue.AddByteToMemoryCellMapping(new CellAddressByteMapping(valueByteIndex, modbusAddress, mapMbValue));
            }

            return true;
        }
    }
}
