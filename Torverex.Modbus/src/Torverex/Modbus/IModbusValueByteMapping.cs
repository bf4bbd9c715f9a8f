using Torverex.Modbus.Commands;

namespace Torverex.Modbus
{
    /// <summary>
    /// A value that learns which register byte each of its bytes maps to.
    /// </summary>
    internal interface IModbusValueByteMapping
    {
        bool AddByteToMemoryCellMapping(CellAddressByteMapping mapping);
    }
}
