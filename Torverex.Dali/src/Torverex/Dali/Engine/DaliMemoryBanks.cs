namespace Torverex.Dali.Engine
{
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Represents the collection of memory banks of a <see cref="DaliRealDevice"/>.
    /// </summary>
    internal class DaliMemoryBanks : IList<DaliMemoryBank>
    {
        #region private memebers

        private readonly List<DaliMemoryBank> _bankList;
        private bool _areThereMemoryBanksWriteTasks;
        /// <summary>
        /// These filters are public fields applied to every bank scan. Changing them mid-scan
        /// changes which cells the next call returns.
        /// </summary>
        public bool ReadOnlyDoReadCells;
        public bool ReadOnlyEmptyCells;

        #endregion


        #region internal members

        public DaliMemoryBanks(DaliRealDevice relatedDevice)
        {
            ReadOnlyDoReadCells = true;
            ReadOnlyEmptyCells = true;

            RelatedDevice = relatedDevice;
            _areThereMemoryBanksWriteTasks = false;
            State = MemoryBankOperateState.Uninitialized;

            // A new collection always starts with one default bank 0, so bank indexes match list
            // positions from the start.
            List<DaliMemoryBank> list = new List<DaliMemoryBank>() {new DaliMemoryBank(this, 0, null)};
            _bankList = new List<DaliMemoryBank>(list);
        }


        /// <summary>
        /// Gets the device related to this instance.
        /// </summary>
        public DaliRealDevice RelatedDevice { get; internal set; }

        /// <summary>
        /// Gets or sets the state of memory banks content.
        /// </summary>
        public MemoryBankOperateState State { get; internal set; }

        /// <summary>
        /// Gets or sets the flag indicating that one or more memory cells within this memory bank collection contain
        /// modify values, which should be written to the related DALI device.
        /// </summary>
        /// <remarks>The value of this property is true only if the <see cref="State"/> property of this instance holds
        /// the value <see cref="MemoryBankOperateState.Initialized"/>.</remarks>
        public bool AreThereMemoryBanksWriteTasks
        {
            // Pending writes are reported only in the Initialized state. The raw flag is kept and
            // shows again when the state returns.
            get { return _areThereMemoryBanksWriteTasks && (State == MemoryBankOperateState.Initialized); }
            set { _areThereMemoryBanksWriteTasks = value; }
        }

        #endregion

        #region implementation of IList<DaliMemoryBank>

        /// <summary>
        /// Gets the amount of memory banks held by this instance.
        /// </summary>
        public int Count
        {
            get { return _bankList.Count; }
        }


        /// <summary>
        /// Gets a value indicating whether this instance is read only.
        /// </summary>
        /// <value>
        /// true if this instance is read only; otherwise, false.
        /// </value>
        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Gets or sets the memory bank at a certain memory bank index.
        /// </summary>
        /// <param name="index">The 0 based memory bank index.</param>
        public DaliMemoryBank this[int index]
        {
            get { return _bankList[index]; }
            set { _bankList[index] = value; }
        }


        /// <summary>
        /// Gets the <see cref="DaliMemoryBank"/> instance at a certain memory bank index.
        /// </summary>
        /// <param name="index">The 0 based index of <see cref="DaliMemoryBank"/> instance to find within this <see cref="DaliMemoryBanks"/> instance.</param>
        /// <returns>The wanted <see cref="DaliMemoryBank"/> instance or null in case of failure.</returns>
        public DaliMemoryBank GetMemoryBank(int index)
        {
            if (index < 0 || index >= _bankList.Count)
                return null;
            return _bankList[index];
        }


        /// <summary>
        /// Gets the <see cref="DaliMemoryCell"/> instance indicated by the arguments.
        /// </summary>
        /// <param name="bankIndex">The index of the <see cref="DaliMemoryBank"/> instance in the memory banks of DALI devices.</param>
        /// <param name="cellIndex">The cell index within the specified bank instance to the wanted <see cref="DaliMemoryCell"/> instance.</param>
        /// <returns>The wanted <see cref="DaliMemoryCell"/> instance or null on failure.</returns>
        public DaliMemoryCell GetMemoryBankCell(int bankIndex, int cellIndex)
        {
            DaliMemoryBank bank = GetMemoryBank(bankIndex);
            if (bank == null)
                return null;
            return bank.GetMemoryCell(cellIndex);
        }

        /// <summary>
        /// Gets the value of <see cref="DaliMemoryCell"/> instance indicated by the arguments.
        /// </summary>
        /// <param name="bankIndex">The index of the <see cref="DaliMemoryBank"/> instance in the memory banks of DALI devices.</param>
        /// <param name="cellIndex">The cell index within the specified bank instance to the wanted <see cref="DaliMemoryCell"/> instance.</param>
        /// <returns>Nullable value of the memory cell or null on failure.</returns>
        public byte? GetMemoryBankCellValue(int bankIndex, int cellIndex)
        {
            DaliMemoryCell cell = GetMemoryBankCell(bankIndex, cellIndex);
            if (cell != null)
                return cell.Value;
            return null;
        }


        public IEnumerator<DaliMemoryBank> GetEnumerator()
        {
            return _bankList.GetEnumerator();
        }

        /// <summary>
        /// Adds the specified item.
        /// </summary>
        /// <param name="item">The item to add to this memory bank collection.</param>
        public void Add(DaliMemoryBank item)
        {
            // Check available banks
            if (_bankList.Count >= 254)
                return;
            _bankList.Add(item);
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear()
        {
            // Clearing also resets State, which hides pending writes until it is initialized
            // again.
            _bankList.Clear();
            _bankList.Add(new DaliMemoryBank(this, 0, null));
            State = MemoryBankOperateState.Uninitialized;
        }

        /// <summary>
        /// Determines whether this instance contains the specified item.
        /// </summary>
        /// <param name="item">The item to search.</param>
        /// <returns>
        ///     <c>true</c> if this instance contains the specified item; otherwise, <c>false</c>.
        /// </returns>
        public bool Contains(DaliMemoryBank item)
        {
            return _bankList.Contains(item);
        }

        /// <summary>
        /// Copies to.
        /// </summary>
        /// <param name="array">The array to output this memory bank collection.</param>
        /// <param name="arrayIndex">Index of the array.</param>
        public void CopyTo(DaliMemoryBank[] array, int arrayIndex)
        {
            _bankList.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Removes the specified item.
        /// </summary>
        /// <param name="item">The item to remove.</param>
        /// <returns>True on success otherwise false.</returns>
        public bool Remove(DaliMemoryBank item)
        {
            return _bankList.Remove(item);
        }

        /// <summary>
        /// Indexes the of.
        /// </summary>
        /// <param name="item">The memory bank to search.</param>
        /// <returns>The found index of memory bank or -1 on failure.</returns>
        public int IndexOf(DaliMemoryBank item)
        {
            return _bankList.IndexOf(item);
        }

        /// <summary>
        /// Inserts the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="item">The item.</param>
        public void Insert(int index, DaliMemoryBank item)
        {
            _bankList.Insert(index, item);
        }

        /// <summary>
        /// Removes at.
        /// </summary>
        /// <param name="index">Removes the at the specified index.</param>
        public void RemoveAt(int index)
        {
            _bankList.RemoveAt(index);
        }

        /// <summary>
        /// This function should be called if a memory bank cell value has been read or changed.
        /// </summary>
        /// <param name="bankIndex">Index of the bank having the changed cell.</param>
        /// <param name="cellIndex">Index of the cell within the bank, which has a changed value.</param>
        /// <param name="cellValue">The changed value of cell so far, it has changed (nullable value).</param>
        /// <returns>true on success otherwise false.</returns>
        public bool UpdateByInitializeCell(byte bankIndex, byte cellIndex, byte? cellValue)
        {
            // Updates from reading the device: the bank must already exist, but missing cells are
            // created as needed.
            if (bankIndex >= Count) return false;
            DaliMemoryBank bank = this[bankIndex];
            if (bank == null) return false;

            
            if (cellValue!=null)
            {
                if (cellIndex == 0)
                {
                    // Cell 0 holds the last cell index, so the bank holds value + 1 cells. 26
                    // gives 27, and 254 or more is clamped to 254.
                    bank.MaxCellCount = cellValue.Value + 1;
                    if (bank.Count < bank.MaxCellCount)
                    {
                        // make the additional cells available
                        MakeCellsAvailable(bank, (byte) (bank.MaxCellCount - 1));
                    }
                }

                if (bankIndex == 0)
                {
                    // Bank 0 cell 2 is the last bank index, so banks up to that index are created
                    // for later reading.
                    if (cellIndex == 2)
                    {
                        MakeBanksAvailable(cellValue.Value);
                    }
                }
            }

            // make sure the the cells are available
            MakeCellsAvailable(bank, cellIndex);
            
            
            // Update the cell value
            DaliMemoryCell cell = bank[cellIndex];
            if (cell == null)
                return false;
            // Only Value changes here. A pending ModifyValue is kept, and IsModified compares
            // against the new value.
            cell.Value = cellValue;
            return true;
        }

        /// <summary>
        /// Assigns the config <see cref="DaliMemoryCell"/> instance, which is indicated by a given memory bank and cell index, a value. 
        /// </summary>
        /// <param name="bankIndex">The index of the <see cref="DaliMemoryBank"/> instance in the memory banks of DALI devices, which holds the wanted <see cref="DaliMemoryCell"/> instance.</param>
        /// <param name="cellIndex">The cell index within the specified bank instance to the wanted <see cref="DaliMemoryCell"/> instance.</param>
        /// <param name="configCellValue">Value to assign to memory bank cell, which is indicated by <paramref name="bankIndex"/> and <paramref name="cellIndex"/>.</param>
        public bool AssignConfigCell(byte bankIndex, byte cellIndex, byte configCellValue)
        {
            // Banks 0 and 1 and header cells 0..2 are never written as configuration.
            if (bankIndex < 2)
                return false; // only config cells bank index must be > 1
            if (bankIndex >= Count)
                return false;
            
            DaliMemoryBank bank = this[bankIndex];
            if (bank == null)
                return false;

            if (cellIndex <= 2 || cellIndex >= bank.Count)
                return false;

            DaliMemoryCell cell = bank[cellIndex];
            if (cell == null)
                return false;
            // The cell becomes writable and gets its target value. The write flag is raised only
            // when it differs from the known value.
            cell.ModifyValue = configCellValue;
            cell.IsReadOnly = false;
            if (cell.IsModified)
                this.AreThereMemoryBanksWriteTasks = true;
            return true;
        }

        /// <summary>
        /// Gets the <see cref="DaliMemoryCell"/> instance at a certain memory bank and cell index.
        /// </summary>
        /// <param name="bankIndex">Memory bank index.</param>
        /// <param name="cellIndex">Cell index of a memory bank.</param>
        /// <returns>The <see cref="DaliMemoryCell"/> instance at given address <paramref name="bankIndex"/> and
        /// <paramref name="cellIndex"/> or null in case of failure.</returns>
        public DaliMemoryCell GetMemoryCell(byte bankIndex, byte cellIndex)
        {
            if (bankIndex >= _bankList.Count)
                return null;
            DaliMemoryBank bank = _bankList[bankIndex];
            if (bank == null)
                return null;
            if (cellIndex >= bank.Count)
                return null;
            return bank[cellIndex];
        }

        /// <summary>
        /// Makes the specified bank available (a bank has a minimum of three memory cells).
        /// </summary>
        /// <param name="bankIndex">Index of the bank to make available.</param>
        private void MakeBanksAvailable(byte bankIndex)
        {
            // Already-present banks and 255, the "none" marker, are ignored.
            if (bankIndex < Count || bankIndex >= 255)
                return;
            for (int jk = Count; jk <= bankIndex; jk++)
                Add(new DaliMemoryBank(this, jk, null));
        }

        /// <summary>
        /// Makes the specified cell available for usage.
        /// </summary>
        /// <param name="cellIndex">Index of the cell.</param>
        private void MakeCellsAvailable(DaliMemoryBank bank, byte cellIndex)
        {
            if (bank == null) return;
            if (cellIndex < bank.Count || cellIndex >= 255)
                return;
            for (int jk = bank.Count; jk <= cellIndex; jk++)
            {
                // With ReadOnlyDoReadCells set, only new header cells 0..2 are marked for reading.
                // Data cells are then skipped until DoRead is set elsewhere.
                bool doRead = !ReadOnlyDoReadCells || jk < 3;
                // Cells in banks 0 and 1 are read-only, and cells in later banks are writable.
                bool isReadOnly = (bank.BankIndex < 2);
                bank.Add(new DaliMemoryCell(null, isReadOnly) {DoRead = doRead});
            }
        }

        /// <summary>
        /// Gets the index of the first <see cref="DaliMemoryBank"/> and related <see cref="DaliMemoryCell"/>, which should be read from device
        /// A value of output value <paramref name="bankIndex"/> different from value 255 (0xFF) is an index of a running 
        /// index search process, so the other output arguments are not set.
        /// </summary>
        /// <param name="bankIndex">Termination flags (as input/output flags) or next
        /// bank index, which should be read or 255 (0xFF) if there is no bank to read (termination flags).</param>
        /// <param name="cellIndex">Termination flags (as input/output flags) or next
        /// cell index, which should be read or 255 (0xFF) if there is no cell to read (termination flags).</param>
        /// <returns>True in case of <paramref name="bankIndex"/> and <paramref name="cellIndex"/> could be set to valid bank and cell
        /// index. In such a case tthe index of a further memory bank is output by <paramref name="bankIndex"/> parameter and the index
        /// of a further memory cell is output by <paramref name="cellIndex"/> parameter. On failure the function returns false and termination
        /// flags output by <paramref name="bankIndex"/> and <paramref name="cellIndex"/>.</returns>
        /// <remarks><paramref name="bankIndex"/> and <paramref name="cellIndex"/> must be initialized as follows before
        /// calling this function for the first time: <paramref name="bankIndex"/> must be set to 0,
        /// and <paramref name="cellIndex"/> must be set to 255.</remarks>
        internal bool GetFirstReadIndex(out byte bankIndex, out byte cellIndex)
        {
            bankIndex = 255;
            cellIndex = 255;

            for (int jk = 0; jk < Count; jk++)
            {
                DaliMemoryBank bank = _bankList[jk];
                // A null bank ends the whole scan.
                if (bank == null)
                    break;
                if (bank.GetFirstReadIndex(out cellIndex, this.ReadOnlyDoReadCells, this.ReadOnlyEmptyCells))
                {
                    // return the index of the found bank/cell
                    bankIndex = (byte) jk;
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Gets the index of the next <see cref="DaliMemoryBank"/> and related <see cref="DaliMemoryCell"/>, which should be read from device memory, starting behind and exclusive
        /// of the indexes given by the arguments <paramref name="bankIndex"/> and <paramref name="cellIndex"/>.
        /// </summary>
        /// <param name="bankIndex">On function call, this argument holds the last read termination flags or bank index. 
        /// On return this argument holds the termination flags on success or bank index of the next bank to read.</param>
        /// <param name="cellIndex">Initialized by the last read termination flags or cell index within the bank indicated
        /// by <paramref name="bankIndex"/>. On return it has been initialized by the termination flags on success or 
        /// by cell index of the next memory cell to read.</param>
        /// <returns>True in case of <paramref name="bankIndex"/> and <paramref name="cellIndex"/> could set to the next
        /// bank to read. In that case the functions results also true and the termination flags output by the arguments
        /// <paramref name="bankIndex"/> and <paramref name="cellIndex"/> could set to a valid termination flags otherwise.</returns>
        /// <remarks><paramref name="bankIndex"/> and <paramref name="cellIndex"/> must be initialized by calling the function
        /// <see cref="GetFirstReadIndex"/> before calling this function for the first time.</remarks>
        internal bool GetNextReadIndex(ref byte bankIndex, ref byte cellIndex)
        {
            if (bankIndex == 255)
            {
                // All banks have been read
                cellIndex = 255;
                return false;
            }

            bool firstCell = false;
            // 255 in cellIndex means the previous bank is done, so the scan moves to the next
            // bank's first cell.
            if ((cellIndex == 255))
            {
                firstCell = true;
                cellIndex = 0;
                bankIndex++;
            }

            if (bankIndex < Count)
            {
                // Still read cell within the bank indicated by bankIndex
                DaliMemoryBank bank = _bankList[bankIndex];
                if (bank != null)
                {
                    if (firstCell)
                    {
                        if (bank.GetFirstReadIndex(out cellIndex, this.ReadOnlyDoReadCells, this.ReadOnlyEmptyCells))
                            return true; // cell index of next bank has been found
                    }
                    else if (bank.GetNextReadIndex(ref cellIndex, this.ReadOnlyDoReadCells, this.ReadOnlyEmptyCells))
                        return true; // cell index of next bank has been found
                }

                // If the current bank has nothing left, the call returns false without moving on.
                // bankIndex still points at that bank, so the next call (cell 255) goes on with
                // the following bank.
                cellIndex = 255;
                return false;
            }

            // All cells of this bank have been read 
            bankIndex = 255;
            cellIndex = 255;
            return false;
        }


        /// <summary>
        /// Gets the index of the first <see cref="DaliMemoryBank"/> and related <see cref="DaliMemoryCell"/>, which should be written to on device.
        /// A value of output value <paramref name="bankIndex"/> different from value 255 (0xFF) is an index of a running 
        /// index search process, so the other output arguments are not set.
        /// </summary>
        /// <param name="bankIndex">Termination flags (as input/output flags) or next
        /// bank index, which should be written to or 255 (0xFF) if there is no bank to write to (termination flags).</param>
        /// <param name="cellIndex">Termination flags (as input/output flags) or next
        /// cell index, which should be written to or 255 (0xFF) if there is no cell to write to (termination flags).</param>
        /// <returns>True in case of <paramref name="bankIndex"/> and <paramref name="cellIndex"/> could be set to valid bank and cell
        /// index. In such a case tthe index of a further memory bank is output by <paramref name="bankIndex"/> parameter and the index
        /// of a further memory cell is output by <paramref name="cellIndex"/> parameter. On failure the function returns false and termination
        /// flags output by <paramref name="bankIndex"/> and <paramref name="cellIndex"/>.</returns>
        /// <remarks><paramref name="bankIndex"/> and <paramref name="cellIndex"/> must be initialized as follows before
        /// calling this function for the first time: <paramref name="bankIndex"/> and <paramref name="cellIndex"/> must
        /// be set to 255.</remarks>
        internal bool GetFirstWriteIndex(out byte bankIndex, out byte cellIndex)
        {
            bankIndex = 255;
            cellIndex = 255;
            if (!AreThereMemoryBanksWriteTasks)
            {
                return false;
            }

            // Writing starts at bank 2, matching AssignConfigCell.
            for (int jk = 2; jk < Count; jk++)
            {
                DaliMemoryBank bank = _bankList[jk];

                if (bank == null)
                    break;
                if (bank.GetFirstWriteIndex(out cellIndex))
                {
                    // return the cell index of the found bank
                    bankIndex = (byte) jk;
                    return true; // cell index of next bank has been found
                }
            }

            return false;
        }


        /// <summary>
        /// Gets the index of the next <see cref="DaliMemoryBank"/> and related <see cref="DaliMemoryCell"/>, which should be written to in device memory, starting behind and exclusive
        /// of the indexes given by the arguments <paramref name="bankIndex"/> and <paramref name="cellIndex"/>.
        /// </summary>
        /// <param name="bankIndex">On function call, this argument holds the last read termination flags or bank index. 
        /// On return this argument holds the termination flags on success or bank index of the next bank to write to.</param>
        /// <param name="cellIndex">Initialized by the last written termination flags or cell index within the bank indicated
        /// by <paramref name="bankIndex"/>. On return it has been initialized by the termination flags on success or 
        /// by cell index of the next memory cell to write to.</param>
        /// <returns>True in case of <paramref name="bankIndex"/> and <paramref name="cellIndex"/> could set to the next
        /// bank to write to. In that case the functions results also true and the termination flags output by the arguments
        /// <paramref name="bankIndex"/> and <paramref name="cellIndex"/> could set to a valid termination flags otherwise.</returns>
        /// <remarks><paramref name="bankIndex"/> and <paramref name="cellIndex"/> must be initialized by calling the function
        /// <see cref="GetFirstWriteIndex"/> before calling this function for the first time.</remarks>
        internal bool GetNextWriteIndex(ref byte bankIndex, ref byte cellIndex)
        {
            if (!AreThereMemoryBanksWriteTasks)
            {
                bankIndex = 255;
                cellIndex = 255;
                return false;
            }

            if (bankIndex == 255)
            {
                // All banks have been read
                cellIndex = 255;
                return false;
            }

            // After cell 255 the next bank starts. Cell 0 makes the bank-level search begin at
            // cell 3.
            if (cellIndex == 255)
            {
                cellIndex = 0;
                bankIndex++;
            }

            // Raises the start to bank 2 so banks 0 and 1 are never written.
            if (bankIndex < 2)
                bankIndex = 2;
            
            if (bankIndex < Count)
            {
                // Still read cell within the bank indicated by bankIndex
                DaliMemoryBank bank = _bankList[bankIndex];
                if (bank != null)
                {
                    if (bank.GetNextWriteIndex(ref cellIndex))
                        return true; // cell index of next bank has been found

                    // As with reading, an exhausted bank returns false with bankIndex left as is,
                    // and the caller calls again to go on.
                    cellIndex = 255;
                    return false;
                }
            }

            // All cells of this bank have been read 
            bankIndex = 255;
            cellIndex = 255;
            return false;
        }

        #endregion

        #region IEnumerable implementation

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
