using System.Collections.Generic;
using System.Collections;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine
{
    /// <summary>
    /// Represents the handler class to access to the memory banks of a DALI device.
    /// </summary>
    internal class DaliMemoryBank : IList<DaliMemoryCell>
    {
        #region private members

        /// <summary>
        /// Cells are kept in bank order, so a cell's list position is its address in the device
        /// bank.
        /// </summary>
        private readonly List<DaliMemoryCell> _cellList;

        private int _maxCellCount;

        #endregion

        #region public members

        
        /// <summary>
        /// Layout of the first three cells every bank shares. These are public and writable, so
        /// changing them moves the checksum and last-cell lookups for every bank.
        /// </summary>
        public static int LastCellIndex = 0;
        
        
        public static int CheckSumIndex = 1;
        
        
        public static int LastBankIndex = 2;
        
        
        /// <summary>
        /// Shares cell 2 with LastBankIndex: bank 0 stores the last bank index there, other banks
        /// use it as the lock byte.
        /// </summary>
        public static int LockByteIndex = 2;


        /// <summary>
        /// Initializes a new instance of the <see cref="DaliMemoryBank"/> class.
        /// </summary>
        /// <param name="relatedBanks">The related banks.</param>
        /// <param name="bankIndex">Index of the this bank instance.</param>
        /// <param name="cellList">The list containing the cells of this memory bank.</param>
        public DaliMemoryBank(DaliMemoryBanks relatedBanks, int bankIndex, List<DaliMemoryCell> cellList)
        {
            BankIndex = bankIndex;
            RelatedBanks = relatedBanks;
            // With no cell list given, only the header cells are created, all unread and marked
            // for reading. Further cells are added when the device reports its last cell index.
            if (cellList == null)
            {
                cellList = new List<DaliMemoryCell>();
                cellList.Add(new DaliMemoryCell(null, true) {DoRead = true}); // 0: last cell index
                cellList.Add(new DaliMemoryCell(null, true) {DoRead = true}); // 1: check sum
                // Cell 2 is read-only only in bank 0. In other banks the lock byte stays writable.
                cellList.Add(new DaliMemoryCell(null, bankIndex == 0) {DoRead = true}); // 2: last bank index (or lock byte)
                if (bankIndex == 0)
                {
                    // Standard input devices also pre-create the six GTIN cells so bank 0 reads
                    // them on the first pass.
                    if (RelatedBanks.RelatedDevice is DaliRealStdInput)
                    {
                        cellList.Add(new DaliMemoryCell(null, true) {DoRead = true}); // 3: GTIN0
                        cellList.Add(new DaliMemoryCell(null, true) {DoRead = true}); // 4: GTIN1
                        cellList.Add(new DaliMemoryCell(null, true) {DoRead = true}); // 5: GTIN2
                        cellList.Add(new DaliMemoryCell(null, true) {DoRead = true}); // 6: GTIN3
                        cellList.Add(new DaliMemoryCell(null, true) {DoRead = true}); // 7: GTIN4
                        cellList.Add(new DaliMemoryCell(null, true) {DoRead = true}); // 8: GTIN5
                    }
                }
            }
            // The list is copied, so later changes to the caller's list do not reach this bank,
            // though the cell objects are shared.
            _cellList = new List<DaliMemoryCell>(cellList);
            // The maximum is taken from the starting size and clamped to 0..254. A list of 300
            // cells still gives 254.
            MaxCellCount = cellList.Count;
        }

        /// <summary>
        /// Gets the index of this instance representing a certain bank in the DALI device memory.
        /// </summary>
        public int BankIndex { get; protected set; }

        /// <summary>
        /// Gets the banks representing the memory of the related DALI device.
        /// </summary>
        public DaliMemoryBanks RelatedBanks { get; protected set; }

        /// <summary>
        /// Gets the number of memory cells of this instance.
        /// </summary>
        public int Count
        {
            get { return _cellList.Count; }
        }

        /// <summary>
        /// Gets the <see cref="DaliMemoryCell"/> of this instance at a specified memory cell index.
        /// </summary>
        /// <param name="index">The index of wanted <see cref="DaliMemoryCell"/> instance within this <see cref="DaliMemoryBank"/> instance.</param>
        /// <returns>The <see cref="DaliMemoryCell"/> instance with the specified <paramref name="index"/>.</returns>
        public DaliMemoryCell GetMemoryCell(int index)
        {
            // Out-of-range indexes give null instead of throwing, unlike the indexer.
            if (index < 0 || index >= _cellList.Count)
                return null;
            return _cellList[index];
        }

        /// <summary>
        /// Gets or sets the maximum count of memory cells available within this bank.
        /// <remarks>Permitted range: 0..254</remarks>
        /// </summary>
        public int MaxCellCount
        {
            set
            {
                // Values are clamped, never rejected: -5 becomes 0 and 300 becomes 254.
                if (value < 0)
                    _maxCellCount = 0;
                else if (value > 254)
                    _maxCellCount = 254;
                else
                    _maxCellCount = value;
            }
            get { return _maxCellCount; }
        }


        /// <summary>
        /// Clears the read and pending values of every cell but keeps the cells, so the bank keeps
        /// its size.
        /// </summary>
        public void Reset()
        {
            foreach (DaliMemoryCell memCell in _cellList)
            {
                memCell.Reset();
            }
        }

        #endregion

        #region implementation of IList<DaliMemoryCell>

        public IEnumerator<DaliMemoryCell> GetEnumerator()
        {
            return _cellList.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Null cells are ignored here, but the indexer setter and Insert accept null. The read and
        /// write scans stop or skip on null entries.
        /// </summary>
        public void Add(DaliMemoryCell item)
        {
            if (item == null)
                return;
            _cellList.Add(item);
        }

        public void Clear()
        {
            _cellList.Clear();
        }


        public bool Contains(DaliMemoryCell item)
        {
            return _cellList.Contains(item);
        }

        public void CopyTo(DaliMemoryCell[] array, int arrayIndex)
        {
            _cellList.CopyTo(array, arrayIndex);
        }


        public bool Remove(DaliMemoryCell item)
        {
            return _cellList.Remove(item);
        }


        public int IndexOf(DaliMemoryCell item)
        {
            return _cellList.IndexOf(item);
        }

        public void Insert(int index, DaliMemoryCell item)
        {
            _cellList.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            _cellList.RemoveAt(index);
        }

        public DaliMemoryCell this[int index]
        {
            get { return _cellList[index]; }
            set { _cellList[index] = value; }
        }

        bool ICollection<DaliMemoryCell>.IsReadOnly
        {
            get { return false; }
        }

        #endregion

        #region implementation of helper function for memory banks read 


        /// <summary>
        /// Get the index of the next <see cref="DaliMemoryCell"/>, which should be read from device.
        /// A value of <paramref name="cellIndex"/> different from value 255 (0xFF) is an index of a running 
        /// index search process. In such a case the other output arguments are not set.
        /// </summary>
        /// <param name="cellIndex">Termination flags (as input/output flags) or next
        /// cell index, which should be read.</param>
        /// <param name="readOnlyDoReadCells">Set this argument true to skip cells with the <see cref="DaliMemoryCell.DoRead"/> property set to false.</param>
        /// <param name="readOnlyEmptyCells">Set this argument true to skip cells with the <see cref="DaliMemoryCell.Value"/> property other then null.</param>
        /// <returns>True in case of <paramref name="cellIndex"/> could be set to a valid cell index. In such a case tthe index of a further
        /// bank to read is output by <paramref name="cellIndex"/> parameter. On failure the function returns false and termination flags output
        /// by <paramref name="cellIndex"/>.</returns>
        /// <remarks><paramref name="cellIndex"/> must be set to 255 before calling this function for the first time.</remarks>
        public bool GetFirstReadIndex(out byte cellIndex, bool readOnlyDoReadCells, bool readOnlyEmptyCells)
        {
            // 255 is the "nothing found" marker, which is why no cell index above 254 is used.
            cellIndex = 255;
            for (int jk = 0; jk < Count; jk++)
            {
                DaliMemoryCell cell = _cellList[jk];
                // A null cell ends the first-index scan, while GetNextReadIndex skips past nulls.
                // The two can therefore disagree on banks with gaps.
                if (cell == null)
                    break;
                if (readOnlyDoReadCells && !cell.DoRead)
                    continue;
                if (readOnlyEmptyCells)
                {
                    // With readOnlyEmptyCells set, cells already holding a value are skipped, so a
                    // re-read fetches only missing cells.
                    if (cell.Value != null)
                        continue;
                }

                cellIndex = (byte) jk;
                return true;
            }

            return false;

        }

        /// <summary>
        /// Get the index of the next bank, which should be read from the device memory, starting behind and exclusive
        /// of the index given by the <paramref name="cellIndex"/> argument.
        /// </summary>
        /// <param name="cellIndex">On function call, this argument holds the last read termination flags or bank index. 
        /// On return this argument holds the termination flags on success or bank index of the next cell to read.</param>
        /// <param name="readOnlyDoReadCells">Set this argument true to skip cells with the <see cref="DaliMemoryCell.DoRead"/> property set to false.</param>
        /// <param name="readOnlyEmptyCells">Set this argument true to skip cells with the <see cref="DaliMemoryCell.Value"/> property other then null.</param>
        /// <returns>True in case of <paramref name="cellIndex"/> could set to the next cell index to read. In that case the 
        /// function result to <paramref name="cellIndex"/> could set to a valid termination flags otherwise.</returns>
        /// <remarks><paramref name="cellIndex"/> must be initialized by calling the function <see cref="GetFirstReadIndex"/> before
        /// calling this function for the first time.</remarks>
        public bool GetNextReadIndex(ref byte cellIndex, bool readOnlyDoReadCells, bool readOnlyEmptyCells)
        {
            // The byte wraps, so an input of 255 restarts the scan at 0.
            cellIndex = (byte) (cellIndex + 1);
            for (int jk = cellIndex; jk < Count; jk++)
            {
                DaliMemoryCell cell = _cellList[jk];
                if (cell == null)
                    continue;
                if (readOnlyDoReadCells && !cell.DoRead)
                    continue;
                if (readOnlyEmptyCells)
                {
                    if (cell.Value != null)
                        continue;
                }

                cellIndex = (byte) jk;
                return true;
            }
            // Both the end of the bank and an exhausted scan return 255, so callers must check the
            // result and not the index.
            cellIndex = 255;
            return false;
        }


        /// <summary>
        /// Get the index of the first <see cref="DaliMemoryBank"/> and related <see cref="DaliMemoryCell"/>, which should be written to from device.
        /// A value of <paramref name="cellIndex"/> different from value 255 (0xFF) is an index of a running 
        /// index search process. In such a case the other output arguments are not set.
        /// </summary>
        /// <param name="cellIndex">Termination flags (as input/output flags) or next
        /// cell index, which should be written to.</param>
        /// <returns>True in case of <paramref name="cellIndex"/> could be set to a valid cell index. In such a case tthe index of a further
        /// bank to write is output by <paramref name="cellIndex"/> parameter. On failure the function returns false and termination flags output
        /// by <paramref name="cellIndex"/>.</returns>
        /// <remarks><paramref name="cellIndex"/> must be set to 255 before calling this function for the first time.</remarks>
        public bool GetFirstWriteIndex(out byte cellIndex)
        {
            cellIndex = 255;
            // The scan starts at 3, so the header cells (last cell, checksum, lock or last bank)
            // are never chosen for writing.
            for (int jk = 3; jk < Count; jk++)
            {
                DaliMemoryCell cell = _cellList[jk];
                if (cell == null)
                    break;
                // Only cells whose ModifyValue differs from the known Value are written.
                if (!cell.IsModified)
                    continue;

                cellIndex = (byte) jk;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Get the index of the next <see cref="DaliMemoryBank"/> and related <see cref="DaliMemoryCell"/>, which should be written to in device memory, 
        /// starting behind and exclusive
        /// of the index given by the <paramref name="cellIndex"/> argument.
        /// </summary>
        /// <param name="cellIndex">On function call, this argument holds the last read termination flags or bank index. 
        /// On return this argument holds the termination flags on success or bank index of the next cell to write to.</param>
        /// <returns>True in case of <paramref name="cellIndex"/> could set to the next cell index to write to. In that case the 
        /// function result to <paramref name="cellIndex"/> could set to a valid termination flags otherwise.</returns>
        /// <remarks><paramref name="cellIndex"/> must be initialized by calling the function <see cref="GetFirstWriteIndex"/> before
        /// calling this function for the first time.</remarks>
        public bool GetNextWriteIndex(ref byte cellIndex)
        {
            // Raises the start to the first data cell. Inputs 0..2, as set by the banks collection
            // after a bank change, begin at cell 3 and not after it.
            if (cellIndex < 3)
                cellIndex = 3;
            else
                cellIndex = (byte) (cellIndex + 1);

            for (int jk = cellIndex; jk < Count; jk++)
            {
                DaliMemoryCell cell = _cellList[jk];
                if (cell == null)
                    break;
                if (!cell.IsModified)
                    continue;

                cellIndex = (byte) jk;
                return true;
            }

            cellIndex = 255;
            return false;
        }

        #endregion

        #region static member

        /// <summary>
        /// Calculates the check sum of a memory bank from its list of related memory cells.
        /// </summary>
        /// <param name="cellList">List containing memory cells</param>
        /// <param name="checkSum">The calculated result is output by this argument.</param>
        /// <returns>True on success otherwise false.</returns>
        public static bool CalcCheckSum(List<DaliMemoryCell> cellList, out byte checkSum)
        {
            // checkSum stays 0 on every failure path, so check the return value before using it.
            checkSum = 0;
            if (cellList == null)
                return false;
            if (cellList.Count < 2)
                return false;
            // Only the presence of the checksum cell is checked. Its value is not part of the sum.
            DaliMemoryCell cell = cellList[CheckSumIndex];
            if (cell == null)
                return false;
            cell = cellList[LastCellIndex];
            if (cell == null)
                return false;
            if (cell.Value == null)
                return false;

            // The sum runs up to the index stored in cell 0, clipped to the cells actually
            // present. A stored 26 with 15 cells sums cells 2..14.
            int lastIndex = cell.Value.Value;
            if (lastIndex >= cellList.Count)
                lastIndex = cellList.Count - 1; // Max available cells

            int Chek = 0;
            // The sum starts at cell 2, right after the checksum cell, so the last bank index or
            // lock byte is included.
            for (int index = CheckSumIndex + 1; index <= lastIndex; index++)
            {
                cell = cellList[index];
                if (cell == null)
                    return false;
                // Unread cells count as 0 and do not fail the calculation.
                if (cell.Value != null)
                    Chek = Chek - cell.Value.Value;
            }

            // Chek is never positive, so % gives a value in -255..0 and the byte cast wraps it. A
            // sum of 10 gives -10, and the cast yields 246. Adding the sum to the result is 0 mod
            // 256.
            checkSum = (byte) (Chek % 256);
            return true;
        }


        /// <summary>
        /// Create a list with content for bank 0 in device memory for devices conform to DALI-2 standard part 101.
        /// </summary>
        /// <param name="lastBankIndex">Last bank index.</param>
        /// <param name="gtin">Global trade item number of device.</param>
        /// <param name="firmware">The firmware revision number.</param>
        /// <param name="id">The unique device id number.</param>
        /// <returns>List with memory cells for bank 0.</returns>
        public static List<DaliMemoryCell> CreateDefaultStd1MemoryBank0(byte lastBankIndex, ulong gtin, ushort firmware, ulong id)
        {
            return CreateDefaultMemoryBank0(DaliProtocolType.DaliStandard, 0, lastBankIndex, gtin, firmware, id);
        }

        /// <summary>
        /// Create a list with content for bank 0 in device memory for devices conform to DALI-2 standard part 102.
        /// </summary>
        /// <param name="lastBankIndex">Last bank index.</param>
        /// <param name="gtin">Global trade item number of device.</param>
        /// <param name="firmware">The firmware revision number.</param>
        /// <param name="id">The unique device id number.</param>
        /// <param name="hardware">The hardware revision number.</param>
        /// <param name="systemVersionNoMajor">System version major number.</param>
        /// <param name="systemVersionNoMinor">System version minor number.</param>
        /// <param name="gearVersionNoMajor">Gear version major number.</param>
        /// <param name="gearVersionNoMinor">Gear version minor number.</param>
        /// <param name="devicesVersionNoMajor">Device versions number major.</param>
        /// <param name="devicesVersionNoMinor">Device versions number minor.</param>
        /// <param name="deviceUnits">The number of implemented device units.</param>
        /// <param name="gearUnits">Gear units number of this device..</param>
        /// <param name="indexOfThisLogicalUnit">Gear index number of this device.</param>
        /// <returns>List with memory cells for bank 0.</returns>
        public static List<DaliMemoryCell> CreateDefaultStd2MemoryBank0(byte lastBankIndex, ulong gtin, ushort firmware, ulong id, ushort hardware,
            byte systemVersionNoMajor, byte systemVersionNoMinor, byte gearVersionNoMajor, byte gearVersionNoMinor, byte devicesVersionNoMajor, 
            byte devicesVersionNoMinor, byte deviceUnits, byte gearUnits, byte indexOfThisLogicalUnit)
        {
            // Built from the Std1 layout of version 1, so cell 0 holds 26, the last cell filled
            // below.
            List<DaliMemoryCell> cells = CreateDefaultMemoryBank0(DaliProtocolType.DaliStandard, 1, lastBankIndex, gtin, firmware, id);
            // Adds twelve null slots (indices 15..26), which are then overwritten. The list then
            // holds 27 cells.
            cells.AddRange(new DaliMemoryCell[12]);
            // Cells 15..18 hold the upper four bytes of id, continuing the lower four in cells
            // 11..14, least significant byte first.
            cells[15] = new DaliMemoryCell((byte) (id>>32 & 0xFF), true);
            cells[16] = new DaliMemoryCell((byte) (id>>40 & 0xFF), true);
            cells[17] = new DaliMemoryCell((byte) (id>>48 & 0xFF), true);
            cells[18] = new DaliMemoryCell((byte) (id>>56 & 0xFF), true);
            cells[19] = new DaliMemoryCell((byte) (hardware & 0xFF), true);
            cells[20] = new DaliMemoryCell((byte) (hardware>>8 & 0xFF), true);
            // Major goes in bits 7..2 and minor in bits 1..0. Major 2 and minor 1 give 0x09.
            // Larger inputs are masked and not rejected.
            cells[21] = new DaliMemoryCell((byte) ((systemVersionNoMajor & 0x3F)<<2 | (systemVersionNoMinor & 0x03)), true);
            cells[22] = new DaliMemoryCell((byte) ((gearVersionNoMajor  & 0x3F) <<2 | (gearVersionNoMinor & 0x03)), true);
            cells[23] = new DaliMemoryCell((byte) ((devicesVersionNoMajor & 0x3F )<<2 | (devicesVersionNoMinor & 0x03)), true);
            cells[24] = new DaliMemoryCell(deviceUnits, true);
            cells[25] = new DaliMemoryCell(gearUnits, true);
            cells[26] = new DaliMemoryCell(indexOfThisLogicalUnit, true);
            return cells;
        }




        /// <summary>
        /// Create a list with memory cell contents for bank 0 in memory of SYROVIO devices.
        /// </summary>
        /// <param name="lastBankIndex">Last bank index.</param>
        /// <param name="gtin">Global trade item number of device.</param>
        /// <param name="firmware">The firmware revision number.</param>
        /// <param name="id">The unique device id number.</param>
        /// <param name="hardware">The hardware revision number.</param>
        /// <param name="maximumCurrentConsumption">The device maximum current consumption..</param>
        /// <param name="suppliedInterfaceCurrent">Supplied interface current.</param>
        /// <param name="numberOfModuleDevices">Number of module devices.</param>
        /// <param name="indexNumberOfThisInputDevice">The zero based index number of this input device.</param>
        /// <returns>The list containing the memory cell contents for syrovio devices.</returns>
        public static List<DaliMemoryCell> CreateDefaultSyrovioMemoryBank0(byte lastBankIndex, ulong gtin, ushort firmware, ulong id, 
            ushort hardware, byte maximumCurrentConsumption, byte suppliedInterfaceCurrent, byte numberOfModuleDevices, byte indexNumberOfThisInputDevice)
        {
            // The checksum cell stays 0x00 and cell 0 stays 14, so cells 15..18 lie beyond the
            // stated last cell.
            List<DaliMemoryCell> cells = CreateDefaultMemoryBank0(DaliProtocolType.DaliStandard, 0, lastBankIndex, gtin, firmware, id);
            cells.AddRange(new DaliMemoryCell[4]);
            cells[15] = new DaliMemoryCell(maximumCurrentConsumption, true);
            cells[16] = new DaliMemoryCell(suppliedInterfaceCurrent, true);
            cells[17] = new DaliMemoryCell(numberOfModuleDevices, true);
            cells[18] = new DaliMemoryCell(indexNumberOfThisInputDevice, true);
            return cells;
        }


        /// <summary>
        /// Create a list with memory cell contents for bank 0 in memory of DALI devices.
        /// </summary>
        /// <param name="protocolType">Type of DALI protocol the device with this memory bank content should support.</param>
        /// <param name="protocolVersion">The version of DALI protocol the device with this memory bank content should support.</param>
        /// <param name="lastBankIndex">The last bank index.</param>
        /// <param name="gtin">The Global Trade Item Number.</param>
        /// <param name="firmware">The firmware revision number.</param>
        /// <param name="id">The unique number of device.</param>
        /// <returns>The list containing the memory cell contents for memory bank 0 of a DALI device instance.</returns>
        public static List<DaliMemoryCell> CreateDefaultMemoryBank0(DaliProtocolType protocolType, byte protocolVersion, byte lastBankIndex, ulong gtin, ushort firmware, ulong id)
        {
            byte lastCell = 0;
            // An unlisted protocol type leaves the last cell at 0.
            switch (protocolType)
            {
                case DaliProtocolType.DaliStandard:
                    if (protocolVersion == 0)
                        lastCell = 14;
                    else
                        lastCell = 26;
                    break;

                case DaliProtocolType.Std2:
                    lastCell = 17;
                    break;
            }


            // The list is pre-sized to 15 null entries so the index initializers can assign cells
            // 0..14. The checksum is left at 0 and not calculated.
            List<DaliMemoryCell> cells = new List<DaliMemoryCell>(new DaliMemoryCell[15])
                                             {
                                                 [0] = new DaliMemoryCell(lastCell, true),
                                                 [1] = new DaliMemoryCell((byte) 0x00, true),
                                                 [2] = new DaliMemoryCell(lastBankIndex, true),
                                                 [3] = new DaliMemoryCell((byte) (gtin >> 0 & 0xFF), true),
                                                 [4] = new DaliMemoryCell((byte) (gtin >> 8 & 0xFF), true),
                                                 [5] = new DaliMemoryCell((byte) (gtin >> 16 & 0xFF), true),
                                                 [6] = new DaliMemoryCell((byte) (gtin >> 24 & 0xFF), true),
                                                 [7] = new DaliMemoryCell((byte) (gtin >> 32 & 0xFF), true),
                                                 [8] = new DaliMemoryCell((byte) (gtin >> 40 & 0xFF), true),
                                                 [9] = new DaliMemoryCell((byte) (firmware >> 0 & 0xFF), true),
                                                 [10] = new DaliMemoryCell((byte) (firmware >> 8 & 0xFF), true),
                                                 [11] = new DaliMemoryCell((byte) (id >> 0 & 0xFF), true),
                                                 [12] = new DaliMemoryCell((byte) (id >> 8 & 0xFF), true),
                                                 [13] = new DaliMemoryCell((byte) (id >> 16 & 0xFF), true),
                                                 [14] = new DaliMemoryCell((byte) (id >> 24 & 0xFF), true),
                                             };


            return cells;
        }

        #endregion
    }
}
