/*
 * Describes a property's place in a memory bank: bank index, starting cell, number of cells and a
 * ByteOrder.
 */
namespace Torverex.Dali.Engine
{
    internal interface IDaliBankProperty
    {
        byte BankIndex { get; set; }
        byte CellIndex { get; set; }
        byte CellCount { get; set; }
        ByteOrder ByteOrder { get; set; }
    }
}
