/*
 * Settable bank index, cell index and cell count, each a byte, plus a ByteOrder.
 */
using Torverex.Dali;

namespace A
{
    internal interface IMemoryCellRange
    {
        byte BankIndex { get; set; }

        byte CellIndex { get; set; }

        byte CellCount { get; set; }

        ByteOrder ByteOrder { get; set; }
    }
}
