/*
 * Holds the memory banks of one QI device and keeps them in step with data read from or written to
 * it. TrySetMemory stores read bytes and grows the structure on demand: a last address written to
 * cell 0 adds cells, and cell 2 of bank 0 adds banks. TrySetConfigMemory records pending writes in
 * banks 2 and up and raises ModifyFlag. The read and modify searches act as cursors over (bank,
 * index) pairs: call the plain TryGetNext method first, then keep passing the pair to the
 * FromIndex variant. A false result with only index 0xFF means call again to move to the next
 * bank, and bank 0xFF means the walk is over.
 */
using Torverex.Devices.Contracts.Internal.Dali;
using System;
using System.Collections;
using System.Collections.Generic;

namespace EvbeBex.Dali
{
    internal sealed class ZI : IList<SI>, IEnumerable
    {
        private readonly List<SI> _banks;
        private bool _modifyFlag;
        /// <summary>
        /// Both flags go to every SI read search; checkAndApplyDoRead also decides whether cells
        /// that ExtendBankMemory adds past the header are flagged DoRead.
        /// </summary>
        public bool checkAndApplyDoRead;
        public bool checkAndSkipKnownValues;
        private QI _relatedDevice;
        private UW _state;

        public ZI(QI relatedDevice)
        {
            checkAndApplyDoRead = true;
            checkAndSkipKnownValues = true;
            // Must be set before bank 0 is created, since the SI constructor checks
            // RelatedBanks.RelatedDevice for a WI to decide its cell count.
            RelatedDevice = relatedDevice;
            _modifyFlag = false;
            State = UW.UnInitialized;
            var initialBanks = new List<SI>()
            {
                new SI(this,0, null),
            };
            _banks = new List<SI>(initialBanks);
        }
        public QI RelatedDevice
        {
            get => _relatedDevice;
            internal set => _relatedDevice = value;
        }

        public UW State
        {
            get => _state;
            internal set => _state = value;
        }

        public bool ModifyFlag
        {
            // Reads true only while State is Initialized; a flag set earlier is kept and shows
            // once that state is reached.
            get => _modifyFlag && State == UW.Initialized;
            set => _modifyFlag = value;
        }

        public int Count => _banks.Count;

        public bool IsReadOnly => false;

        public SI this[int index]
        {
            get => _banks[index];
            set => _banks[index] = value;
        }

        public IEnumerator<SI> GetEnumerator()
        {
            return _banks.GetEnumerator();
        }

        public void Add(SI item)
        {
            // Silently ignores any bank beyond 254 (0xFE).
            if (_banks.Count >= 0xFE) return;
            _banks.Add(item);
        }

        public void Clear()
        {
            _banks.Clear();
            State = UW.UnInitialized;
        }

        public bool Contains(SI item)
        {
            return _banks.Contains(item);
        }

        public void CopyTo(SI[] array, int arrayIndex)
        {
            _banks.CopyTo(array, arrayIndex);
        }

        public bool Remove(SI item)
        {
            return _banks.Remove(item);
        }

        public int IndexOf(SI item)
        {
            return _banks.IndexOf(item);
        }

        public void Insert(int index, SI item)
        {
            _banks.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            _banks.RemoveAt(index);
        }

        public bool TrySetMemory(byte bank, byte address, byte? value)
        {
            if (bank >= Count) return false;
            var srcBank = this[bank];
            if (srcBank == null) return false;

            if (value.HasValue)
            {
                if (address == 0x00) // updating last address value
                {
                    // MemoryBankSize clamps this to at most 254, so the extension below stops at
                    // cell 254.
                    srcBank.MemoryBankSize = value.Value; // last address is the memory bank size; set the internal costant as well

                    // For example, a last address of 20 with 3 cells grows the bank to cells
                    // 0..20.
                    if (srcBank.Count <= srcBank.MemoryBankSize) ExtendBankMemory(srcBank, (byte)srcBank.MemoryBankSize);
                }
                if (bank == 0 && address == 0x02) // updating memory bank 0, index 2; last accessible memory bank
                {
                    // Adds placeholder banks so that indices up to this value exist; for example,
                    // 3 on a one-bank ZI adds banks 1, 2 and 3. A value of 0xFF is ignored.
                    ExtendMemoryBanks(value.Value); // ensure enough memory banks are available for the device
                }
            }
            // Runs even for a null value, so clearing a cell beyond the bank's end first creates
            // it.
            ExtendBankMemory(srcBank, address);
            var memoryJI = srcBank[address];
            if (memoryJI == null) return false;
            memoryJI.Value = value;
            return true;
        }

        public bool TrySetConfigMemory(byte bank, byte address, byte configData)
        {
            if (bank < 2 || bank >= Count) return false; // bank 0 and 1 are protocol and product info banks; do not touch them.
            var srcBank = this[bank];
            if (srcBank == null) return false;
            if (address <= 2 || address >= srcBank.Count) return false; // addresses 0 to 2 are not configuration data
            var memoryJI = srcBank[address];
            if (memoryJI == null) return false;
            // Does not grow the bank, so the cell must already exist. The value goes to
            // ModifyValue and leaves the read Value in place for comparison.
            memoryJI.ModifyValue = configData;
            memoryJI.IsReadOnly = false; // this call should be made by the user; make user supplied data viewable.
            // Raised only when the new value differs from the known one: Value 7 with configData 7
            // leaves the flag as it is. It is never cleared here.
            if (memoryJI.CheckModify) ModifyFlag = true;
            return true;
        }

        public MemoryCell GetMemoryData(byte bank, byte address)
        {
            // Returns null rather than throwing for an out-of-range bank or address, and never
            // grows the structure.
            if (bank >= _banks.Count) return null;
            var srcBank = _banks[bank];
            if (srcBank == null) return null;
            if (address >= srcBank.Count) return null;
            return srcBank[address];
        }

        /// <summary>
        /// Finds the first "DoRead" memory bank and memory index
        /// </summary>
        /// <param name="bank">Out: The first requested bank index</param>
        /// <param name="index">Out: The first requested memory index</param>
        /// <returns>True if a bank and memory index was found</returns>
        internal bool TryGetNextMemoryIndex(out byte bank, out byte index)
        {
            bank = 0xFF;
            index = 0xFF;
            // Checks banks in order with the two filter flags and stops at a null bank; when
            // nothing is found, both outputs stay 0xFF.
            for (int i = 0; i < Count; i++)
            {
                var srcBank = _banks[i];
                if (srcBank == null) break;
                if (srcBank.TryGetNextMemoryIndex(out index, checkAndApplyDoRead, checkAndSkipKnownValues))
                {
                    bank = (byte)i;
                    return true;
                }
            }
            return false;
        }

        internal bool TryGetNextMemoryIndexFromIndex(ref byte bank, ref byte index)
        {
            // Bank 0xFF marks a finished walk.
            if (bank == 0xFF)
            {
                index = 0xFF;
                return false;
            }
            var foundNextBankHigherThanZero = false;
            // Index 0xFF means the previous bank is exhausted: move to the next bank and search it
            // from cell 0.
            if (index == 0xFF)
            {
                foundNextBankHigherThanZero = true;
                index = 0;
                bank = (byte)(bank + 1);
            }
            if (bank < Count)
            {
                var srcBank = _banks[bank];
                if (srcBank != null)
                {
                    if (foundNextBankHigherThanZero)
                    {
                        if (srcBank.TryGetNextMemoryIndex(out index, checkAndApplyDoRead, checkAndSkipKnownValues))
                            return true;
                    }
                    else if (srcBank.TryGetNextMemoryIndexFromIndex(ref index, checkAndApplyDoRead, checkAndSkipKnownValues))
                        return true;
                }
                // The bank has nothing left after index, or is null. Bank is kept, so the next
                // call sees index 0xFF and advances to bank + 1. For example, (0, 5) with nothing
                // after cell 5 returns (0, 0xFF), and the following call searches bank 1.
                index = 0xFF;
                return false;
            }
            // Past the last bank the walk ends with both values 0xFF.
            bank = 0xFF;
            index = 0xFF;
            return false;
        }

        internal bool TryGetNextModifyMemoryIndex(out byte bank, out byte index)
        {
            bank = 0xFF;
            index = 0xFF;
            // Pending writes are looked for only while ModifyFlag reads true, which needs State
            // Initialized.
            if (!ModifyFlag) return false;
            for (int i = 2; i < Count; i++) // ignore 0 and 1..
            {
                var srcBank = _banks[i];
                if (srcBank == null) break;
                if (srcBank.TryGetNextModifyMemoryIndex(out index))
                {
                    bank = (byte)i;
                    return true;
                }
            }
            return false;
        }

        internal bool TryGetNextModifyMemoryIndexFromIndex(ref byte bank, ref byte index)
        {
            if (!ModifyFlag)
            {
                bank = 0xFF;
                index = 0xFF;
                return false;
            }
            if (bank == 0xFF)
            {
                index = 0xFF;
                return false;
            }
            if (index == 0xFF)
            {
                index = 0;
                bank = (byte)(bank + 1);
            }
            // Clamps to bank 2; an index of 0 then makes the SI search start at cell 3.
            if (bank < 2) bank = 2; // banks 0 and 1 are not to be modified
            if (bank < Count)
            {
                var srcBank = _banks[bank];
                if (srcBank != null)
                {
                    if (srcBank.TryGetNextModifyMemoryIndexFromIndex(ref index))
                        return true;

                    index = 0xFF;
                    return false;
                }
            }
            // A bank index past the end, or a null bank, ends the walk with both values 0xFF; the
            // read cursor instead steps over a null bank.
            bank = 0xFF;
            index = 0xFF;
            return false;
        }




        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void ExtendMemoryBanks(byte maxIndex)
        {
            // Nothing to do when the bank already exists or the value is 0xFF.
            if ((maxIndex < _banks.Count) || (maxIndex == 0xFF)) return; // already have enough banks
            for (int i = _banks.Count; i <= maxIndex; i++)
            {
                // Each new bank starts with the SI placeholder header cells flagged DoRead, and
                // Add stops accepting banks at 254.
                Add(new SI(this, i, null)); // add an initial set of banks
            }
        }

        private void ExtendBankMemory(SI bank, byte maxIndex)
        {
            if (bank == null) return;
            // Grows the bank so that cell maxIndex exists; a value of 0xFF is ignored.
            if (maxIndex < bank.Count || maxIndex == 0xFF) return; // already have enough memory cells
            for (int i = bank.Count; i <= maxIndex; i++)
            {
                // With DoRead checking on, only new header cells 0..2 are flagged for reading. For
                // example, extending a 3-cell bank 2 to index 5 adds cells 3..5, writable and not
                // flagged; cells added in banks 0 and 1 are read-only.
                var canRead = (checkAndApplyDoRead == false) || (i < 3);
                var isReadOnly = bank.BankIndex < 2;
                bank.Add(new MemoryCell(default(byte?), isReadOnly) { DoRead = canRead, });
            }
        }
    }
}
