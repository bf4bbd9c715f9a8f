using Torverex.Modbus.Devices.Values;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Torverex.Modbus
{
    /// <summary>
    /// One 16-bit register at Address. LowValues and HighValues stay -1 until MapAddress assigns an
    /// index to that byte.
    /// </summary>
    internal sealed class MemoryCell : IDisposable
    {
        #region Public Fields

        public readonly ushort Address;
        public ushort Value;
        /// <summary>
        /// The index of the low modbus values.
        /// </summary>
        public int LowValues;
        /// <summary>
        /// The index of the high modbus values.
        /// </summary>
        public int HighValues;
        public IModbusValue Values;

        #endregion Public Fields

        #region Public Constructors

        public MemoryCell(ushort address, IModbusValue value)
        {
            this.Address = address;
            this.Values = value ?? throw new ArgumentNullException("value");
            LowValues = -1;
            HighValues = -1;
        }

        #endregion Public Constructors

        #region IDisposable Members

        /// <summary>
        /// Disposal only drops the value reference, and Values is null afterwards.
        /// </summary>
        public void Dispose()
        {
            this.Values = null;
        }

        #endregion IDisposable Members
    }



    /// <summary>
    /// Register cells keyed and ordered by address. Adding and lookup take the lock, but cell
    /// fields are written outside it.
    /// </summary>
    internal sealed class MemoryCellMap : IDisposable
    {
        #region Private Fields

        private readonly SortedDictionary<ushort, MemoryCell> memoryCells;
        private readonly object @lock = new object();

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly IReadOnlyDictionary<ushort, MemoryCell> readOnlyMemoryCells;

        #endregion Private Fields

        #region Public Constructors

        public MemoryCellMap()
        {
            memoryCells = new SortedDictionary<ushort, MemoryCell>();
            readOnlyMemoryCells = new ReadOnlyDictionary<ushort, MemoryCell>(memoryCells);
        }

        #endregion Public Constructors

        #region IDisposable Members

        /// <summary>
        /// Disposes every cell and then empties the map, so MemoryCells also reads empty afterwards
        /// because it wraps the same dictionary.
        /// </summary>
        public void Dispose()
        {
            lock (@lock)
            {
                foreach (var item in memoryCells)
                {
                    item.Value.Dispose();
                }
                memoryCells.Clear();
            }
        }

        #endregion IDisposable Members

        #region Public Properties

        public IReadOnlyDictionary<ushort, MemoryCell> MemoryCells => readOnlyMemoryCells;

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Returns false for null or for an address already present, so an existing cell is never
        /// replaced.
        /// </summary>
        public bool AddCell(MemoryCell a)
        {
            if (a == null) return false;
            lock (@lock)
            {
                if (memoryCells.ContainsKey(a.Address)) return false;
                memoryCells.Add(a.Address, a);
            }            
            return true;
        }

        /// <summary>
        /// Reuses an existing cell for the address, so a later value mapped to the same register
        /// keeps the first value in Values and only overwrites the byte index.
        /// </summary>
        public bool MapAddress(ushort address, Torverex.Modbus.HighLow mapToValueByte, int index, IModbusValue value)
        {
            if (value == null) return false;

            MemoryCell cell = null;
            lock (@lock)
            {
                if (!memoryCells.TryGetValue(address, out cell))
                {
                    cell = new MemoryCell(address, value);
                    memoryCells.Add(address, cell);
                }
            }

            switch (mapToValueByte)
            {
                case Torverex.Modbus.HighLow.Low:
                    cell.LowValues = index;
                    break;
                case Torverex.Modbus.HighLow.High:
                    cell.HighValues = index;
                    break;
                default:
                    // A HighLow value other than Low or High throws, but a cell created above
                    // stays in the map.
                    throw new ArgumentOutOfRangeException("mapToValueByte", mapToValueByte, null);
            }

            // Only IModbusValueByteMapping values receive the mapping record, and other values are recorded in the
            // cell alone.
            if (value is IModbusValueByteMapping byteMappingValue)
            {
                byteMappingValue.AddByteToMemoryCellMapping(new Torverex.Modbus.Commands.CellAddressByteMapping(index, address, mapToValueByte));
            }

            return true;
        }

        #endregion Public Methods
    }
}
