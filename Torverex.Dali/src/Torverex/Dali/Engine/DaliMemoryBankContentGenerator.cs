/*
 * Builds the cell lists for DALI memory banks 0 and 1 and wraps them in a DaliMemoryBanks
 * collection for a device. CreateBanksForStd1 fills one list per bank, passes each to a
 * DaliMemoryBank and adds it to the collection. Each builder adds the three header cells (last
 * cell index, check sum, last bank index or lock byte) first. It sets cell 0 to the final last
 * index before computing the check sum, because CalcCheckSum only sums cells 2 up to the index
 * held in cell 0. The Std2 builder reuses the Std1 builder, then appends cells and recomputes.
 */
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine
{
    /// <summary>
    /// Provides methods to generate the content of DALI device memory banks according to the DALI symbolization.
    /// </summary>
    internal class DaliMemoryBankContentGenerator
    {
        public static DaliMemoryBanks CreateBanksForStd1(DaliRealDevice relatedDevice, ulong gtin, 
            byte majorFirmware, byte minorFirmware, ulong id)
        {
            DaliMemoryBanks banks = new DaliMemoryBanks(relatedDevice);
            banks.Clear();

            System.Collections.Generic.List<DaliMemoryCell> cellList = new System.Collections.Generic.List<DaliMemoryCell>();

            CreateCellContentForStd1Bank0(cellList, 1, gtin, majorFirmware, minorFirmware, id);
            // The bank copies the list and sets MaxCellCount to its count, so bank 0 gets 15 cells
            // and a maximum of 15.
            DaliMemoryBank bank0 = new DaliMemoryBank(banks, 0, cellList);
            banks.Add(bank0);

             // A new list is needed because bank0 holds its own copy, so this list can be refilled
             // without touching bank 0's cells.
             cellList = new System.Collections.Generic.List<DaliMemoryCell>();
             CreateCellContentForStd1Bank1(cellList);
            DaliMemoryBank bank1 = new DaliMemoryBank(banks, 1, cellList);
            banks.Add(bank1);

            return banks;
        }

        public static void CreateCellContentForStd1Bank0(System.Collections.Generic.List<DaliMemoryCell> cellList, byte lastBankIndex, 
            ulong gtin, byte majorFirmware, byte minorFirmware, ulong id)
        {
            // Clearing first keeps the header cells at indexes 0..2, which the static
            // LastCellIndex and CheckSumIndex fields point at.
            cellList.Clear();
            DaliMemoryCell lastCell = new DaliMemoryCell(0, true);
            DaliMemoryCell checkSum = new DaliMemoryCell(0, true);
            DaliMemoryCell lastBank = new DaliMemoryCell(lastBankIndex, true);
            cellList.Add(lastCell);
            cellList.Add(checkSum);
            cellList.Add(lastBank);
            cellList.Add(new DaliMemoryCell((byte) ((gtin >> 0) & 0xFF), true));
            cellList.Add(new DaliMemoryCell((byte) ((gtin >> 8) & 0xFF), true));
            cellList.Add(new DaliMemoryCell((byte) ((gtin >> 16) & 0xFF), true));
            cellList.Add(new DaliMemoryCell((byte) ((gtin >> 24) & 0xFF), true));
            cellList.Add(new DaliMemoryCell((byte) ((gtin >> 32) & 0xFF), true));
            cellList.Add(new DaliMemoryCell((byte) ((gtin >> 40) & 0xFF), true));
            // Major and minor firmware take one cell each, at cells 9 and 10.
            cellList.Add(new DaliMemoryCell(majorFirmware, true));
            cellList.Add(new DaliMemoryCell(minorFirmware, true));
            cellList.Add(new DaliMemoryCell((byte) ((id >> 0) & 0xFF), true));
            cellList.Add(new DaliMemoryCell((byte) ((id >> 8) & 0xFF), true));
            cellList.Add(new DaliMemoryCell((byte) ((id >> 16) & 0xFF), true));
            cellList.Add(new DaliMemoryCell((byte) ((id >> 24) & 0xFF), true));
            // Cell 0 is created with 0. If this line came after the check sum call, the sum would
            // cover no cells and stay 0.
            lastCell.Value = 14; // last cell has index 0x0E
            byte checkSumValue;
            // The check sum is the negated sum of cells 2..14, kept in the low byte. For example,
            // a sum of 300 gives -300 % 256 = -44, stored as 212, and 212 + 300 = 512, which is 0
            // modulo 256.
            if (DaliMemoryBank.CalcCheckSum(cellList, out checkSumValue))
            {
                checkSum.Value = checkSumValue;
            }
        }

        public static void CreateCellContentForStd2Bank0(System.Collections.Generic.List<DaliMemoryCell> cellList, byte lastBankIndex, 
            ulong gtin, byte majorFirmware, byte minorFirmware, ulong id, byte majorHardware, byte minorHardware, byte versionNo101, 
            byte versionNo102, byte versionNo103, byte numberOfDeviceUnits, byte numberOfGearUnits, byte indexOfGearUnit)
        {
            CreateCellContentForStd1Bank0(cellList, lastBankIndex, gtin, majorFirmware, minorFirmware, id);
            // The upper four id bytes continue the little-endian order of cells 11..14, at cells
            // 15..18.
            cellList.Add(new DaliMemoryCell((byte) ((id >> 32) & 0xFF), true));
            cellList.Add(new DaliMemoryCell((byte) ((id >> 40) & 0xFF), true));
            cellList.Add(new DaliMemoryCell((byte) ((id >> 48) & 0xFF), true));
            cellList.Add(new DaliMemoryCell((byte) ((id >> 56) & 0xFF), true));
            cellList.Add(new DaliMemoryCell(majorHardware, true));
            cellList.Add(new DaliMemoryCell(minorHardware, true));
            cellList.Add(new DaliMemoryCell(versionNo101, true));
            cellList.Add(new DaliMemoryCell(versionNo102, true));
            cellList.Add(new DaliMemoryCell(versionNo103, true));
            cellList.Add(new DaliMemoryCell(numberOfDeviceUnits, true));
            cellList.Add(new DaliMemoryCell(numberOfGearUnits, true));
            cellList.Add(new DaliMemoryCell(indexOfGearUnit, true));

            // The list now has 27 cells, so the last index is 26. The value must be set before
            // recomputing, or the new cells would be left out of the sum.
            cellList[DaliMemoryBank.LastCellIndex].Value = 26; // last cell index is 26 = 0x1A

            DaliMemoryCell checkSum = cellList[DaliMemoryBank.CheckSumIndex];
            byte checkSumValue;
            if (checkSum != null)
                if (DaliMemoryBank.CalcCheckSum(cellList, out checkSumValue))
                {
                    checkSum.Value = checkSumValue;
                }
        }

        public static void CreateCellContentForStd1Bank1(System.Collections.Generic.List<DaliMemoryCell> cellList)
        {
            // Bank 1 gets only its three header cells. Cell 0 holds 0, so the check sum loop from
            // cell 2 runs zero times and the sum stays 0.
            cellList.Clear();
            DaliMemoryCell lastCell = new DaliMemoryCell(0, true);
            DaliMemoryCell checkSum = new DaliMemoryCell(0, true);
            DaliMemoryCell lastCellIndex = new DaliMemoryCell(0, true); // lock byte index
            cellList.Add(lastCell);
            cellList.Add(checkSum);
            cellList.Add(lastCellIndex);
            byte checkSumValue;
            if (DaliMemoryBank.CalcCheckSum(cellList, out checkSumValue))
            {
                checkSum.Value = checkSumValue;
            }
        }
    }
}
