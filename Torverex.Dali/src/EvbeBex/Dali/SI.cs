/*
 * Models one memory bank as an indexable list of MemoryCell objects. Cell 0 holds the last
 * address, cell 1 is the slot that TryCalculateBankChecksum leaves out and OI fills with the
 * checksum, cell 2 is a header byte, and data starts at index 3. ZI creates these banks and drives
 * cursor-style searches over them: TryGetNextMemoryIndex finds a first cell to read and the
 * FromIndex variant continues after a given index, while the Modify pair finds cells with a
 * pending write past the header. Indices are bytes, with 0xFF meaning none found. The static
 * builders produce OpenField cell lists.
 */
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace EvbeBex.Dali
{
    internal sealed class SI : IList<MemoryCell>
    {
        private readonly List<MemoryCell> _memory;
        /// <summary>
        /// Kept apart from Count; it is set from the initial cell count and later from a written
        /// last address, and is clamped to 0..254.
        /// </summary>
        private int _memoryBankSize;
        private int _bankIndex;
        private ZI _relatedBanks;
        public SI(ZI relatedBanks, int bankIndex, List<MemoryCell> memory)
        {
            BankIndex = bankIndex;
            RelatedBanks = relatedBanks;
            // Without given cells, the bank starts with three unknown header cells flagged DoRead
            // so they are read first. The third is read-only only in bank 0, and bank 0 of a WI
            // device gets six more, nine in all.
            if (memory == null)
            {
                memory = new List<MemoryCell>();
                memory.Add(new MemoryCell(default(byte?), true) { DoRead = true });
                memory.Add(new MemoryCell(default(byte?), true) { DoRead = true });
                memory.Add(new MemoryCell(default(byte?), bankIndex == 0) { DoRead = true });
                if (bankIndex == 0 && RelatedBanks.RelatedDevice is WI)
                {
                    memory.Add(new MemoryCell(default(byte?), true) { DoRead = true });
                    memory.Add(new MemoryCell(default(byte?), true) { DoRead = true });
                    memory.Add(new MemoryCell(default(byte?), true) { DoRead = true });
                    memory.Add(new MemoryCell(default(byte?), true) { DoRead = true });
                    memory.Add(new MemoryCell(default(byte?), true) { DoRead = true });
                    memory.Add(new MemoryCell(default(byte?), true) { DoRead = true });
                }
            }
            // Copies the list, not the cells: later changes to the caller's list don't reach this
            // bank, but the MemoryCell objects are shared.
            _memory = new List<MemoryCell>(memory);
            // Uses the cell count here, whereas TrySetMemory later stores the last-address byte in
            // this property.
            MemoryBankSize = memory.Count;
        }

        public static int IndexLastAddress = 0;
        public static int IndexProtocolVersion = 1;
        /// <summary>
        /// IndexMemoryBankSize and IndexBankChecksum both name cell 2; the modify searches start
        /// just after IndexBankChecksum, at 3.
        /// </summary>
        public static int IndexMemoryBankSize = 2;
        public static int IndexBankChecksum = 2;
        public int BankIndex
        {
            get => _bankIndex;
            protected set => _bankIndex = value;
        }

        public ZI RelatedBanks
        {
            get => _relatedBanks;
            protected set => _relatedBanks = value;
        }

        public int Count => _memory.Count;

        public int MemoryBankSize
        {
            get => _memoryBankSize;
            set
            {
                // Clamps to 0..254; for example, 300 is stored as 254 and -5 as 0.
                if (value < 0)
                {
                    _memoryBankSize = 0;
                    return;
                }
                if (value > 254)
                {
                    _memoryBankSize = 254;
                    return;
                }
                _memoryBankSize = value;
            }
        }

        public MemoryCell this[int index]
        {
            get => _memory[index];
            set => _memory[index] = value;
        }

        bool ICollection<MemoryCell>.IsReadOnly => false;

        public IEnumerator<MemoryCell> GetEnumerator()
        {
            return _memory.GetEnumerator();
        }

        public void Add(MemoryCell item)
        {
            // Null cells are dropped here, but Insert and the indexer can still store null, which
            // the searches below check for.
            if (item == null)
            {
                return;
            }
            _memory.Add(item);
        }

        public void Clear()
        {
            _memory.Clear();
        }

        public bool Contains(MemoryCell item)
        {
            return _memory.Contains(item);
        }

        public void CopyTo(MemoryCell[] array, int arrayIndex)
        {
            _memory.CopyTo(array, arrayIndex);
        }

        public bool Remove(MemoryCell item)
        {
            return _memory.Remove(item);
        }

        public int IndexOf(MemoryCell item)
        {
            return _memory.IndexOf(item);
        }

        public void Insert(int index, MemoryCell item)
        {
            _memory.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            _memory.RemoveAt(index);
        }

        public void ClearAllValues()
        {
            // ToArray forces the lazy Select to run so that ClearValues is called on each cell;
            // the array itself is discarded, and DoRead and IsReadOnly stay as they are.
            _ = _memory.Select(m => { m.ClearValues(); return m; }).ToArray();
        }

        /// <summary>
        /// Finds the first "DoRead" memory index in the memory bank
        /// </summary>
        /// <param name="index">Out: The first requested index</param>
        /// <returns>True if a memory index was found</returns>
        public bool TryGetNextMemoryIndex(out byte index, bool checkDoRead, bool skipKnownValues)
        {
            // Returns the first cell that passes the enabled filters, or false with 0xFF. A null
            // cell ends the scan, so cells after it are never reported. For example, with both
            // filters on and cells [known+DoRead, unknown, unknown+DoRead], index 2 is found.
            index = 0xFF;
            for (int i = 0; i < Count; i++)
            {
                var memoryItem = _memory[i];
                if (memoryItem == null) break;
                if (checkDoRead)
                {
                    if (!memoryItem.DoRead)
                    {
                        continue; // skip the rest of the loop. We only care about requested memory
                    }
                }
                if (skipKnownValues)
                {
                    if (memoryItem.Value.HasValue)
                    {
                        continue; // skip the rest of the loop. We already have a known value.
                    }
                }
                index = (byte)i;
                return true;
            }
            return false;
        }

        public bool TryGetNextMemoryIndexFromIndex(ref byte index, bool checkDoRead, bool skipKnownValues)
        {
            // The search starts after the given index; in the default unchecked context 0xFF wraps
            // to 0, so the whole bank is searched. Unlike TryGetNextMemoryIndex, null cells are
            // skipped rather than ending the scan, and when nothing matches, index is set to 0xFF.
            index++;
            for (int i = index; i < Count; i++)
            {
                var memoryItem = _memory[i];
                if (memoryItem == null) continue;
                if (checkDoRead)
                {
                    if (!memoryItem.DoRead)
                    {
                        continue; // skip the rest of the loop. We only care about requested memory
                    }
                }
                if (skipKnownValues)
                {
                    if (memoryItem.Value.HasValue)
                    {
                        continue; // skip the rest of the loop. We already have a known value.
                    }
                }
                index = (byte)i;
                return true;
            }
            index = 0xFF;
            return false;
        }

        public bool TryGetNextModifyMemoryIndex(out byte index)
        {
            index = 0xFF;
            // Starts at index 3 so the header cells 0..2 are never reported as pending writes.
            for (int i = IndexBankChecksum + 1; i < Count; i++)
            {
                var memoryItem = _memory[i];
                if (memoryItem == null) break;
                if (memoryItem.CheckModify)
                {
                    index = (byte)i;
                    return true;
                }
            }
            return false;
        }

        public bool TryGetNextModifyMemoryIndexFromIndex(ref byte index)
        {
            // An index of 0xFF or below 3 restarts the search at 3, inclusive; any other index
            // resumes just after it, so 5 resumes at 6.
            if (index == 0xFF || index < IndexBankChecksum + 1) { index = (byte)(IndexBankChecksum + 1); }
            else index++;
            for (int i = index; i < Count; i++)
            {
                var memoryItem = _memory[i];
                if (memoryItem == null) break;
                if (memoryItem.CheckModify)
                {
                    index = (byte)i;
                    return true;
                }
            }
            index = 0xFF;
            return false;
        }

        public static List<MemoryCell> CreateOpenFieldMemoryBankArray(byte highestAddress, ulong gtin, ushort firmwareVersion, ulong serialNumber)
        {
            // Builds bank 0 as DaliStandard, so cell 0 gets 14.
            return CreateOpenFieldMemoryBankArray(DaliProtocolType.DaliStandard, 0, highestAddress, gtin, firmwareVersion, serialNumber);
        }

        public static List<MemoryCell> CreateOpenFieldMemoryBankArray(byte highestAddress, ulong gtin, ushort firmwareVersion, ulong serialNumber, ushort manufacturerID, byte ratedVoltageMaxCurrent, byte ratedVoltageMinCurrent, byte ratedWorkingVoltageMaxCurrent, byte ratedWorkingVoltageMinCurrent, byte optimalGear, byte optimalGearVoltage, byte optimalGearCurrent, byte optimalGearPower, byte overheatTemperature)
        {
            // Appends cells 15..26 to the 15 base cells: serial bytes 4..7, the manufacturer ID
            // with its low byte first, three packed bytes and three plain ones.
            var ret = CreateOpenFieldMemoryBankArray(DaliProtocolType.DaliStandard, 0, highestAddress, gtin, firmwareVersion, serialNumber);
            ret.Add(new MemoryCell((byte)((serialNumber >> 32) & 0xFF), true));
            ret.Add(new MemoryCell((byte)((serialNumber >> 40) & 0xFF), true));
            ret.Add(new MemoryCell((byte)((serialNumber >> 48) & 0xFF), true));
            ret.Add(new MemoryCell((byte)((serialNumber >> 56) & 0xFF), true));
            ret.Add(new MemoryCell((byte)(manufacturerID & 0xFF), true));
            ret.Add(new MemoryCell((byte)((manufacturerID >> 8) & 0xFF), true));
            // Packs the low 6 bits of the first value into bits 7..2 and the low 2 bits of the
            // second into bits 1..0. For example, 5 and 3 give (5 << 2) | 3 = 23, and 0x45 with 7
            // also gives 23 because the extra bits are masked off.
            ret.Add(new MemoryCell((byte)(((ratedVoltageMaxCurrent & 0x3F) << 2) | (ratedVoltageMinCurrent & 0x03)), true));
            ret.Add(new MemoryCell((byte)(((ratedWorkingVoltageMaxCurrent & 0x3F) << 2) | (ratedWorkingVoltageMinCurrent & 0x03)), true));
            ret.Add(new MemoryCell((byte)(((optimalGear & 0x3F) << 2) | (optimalGearVoltage & 0x03)), true));
            ret.Add(new MemoryCell(optimalGearCurrent, true));
            ret.Add(new MemoryCell(optimalGearPower, true));
            ret.Add(new MemoryCell(overheatTemperature, true));
            return ret;
        }

        public static List<MemoryCell> CreateOpenFieldMemoryBankArray(byte highestAddress, ulong gtin, ushort firmwareVersion, ulong serialNumber, ushort manufacturerID,
            byte ratedVoltageMaxCurrent_gear0, byte ratedVoltageMinCurrent_gear0, byte ratedWorkingVoltageMaxCurrent_gear0, byte ratedWorkingVoltageMinCurrent_gear0)
        {
            // Appends four plain cells at 15..18, right after the serial low bytes, so this layout
            // has no serial high bytes and differs from the longer overload from index 15 on.
            var ret = CreateOpenFieldMemoryBankArray(DaliProtocolType.DaliStandard, 0, highestAddress, gtin, firmwareVersion, serialNumber);
            ret.Add(new MemoryCell(ratedVoltageMaxCurrent_gear0, true));
            ret.Add(new MemoryCell(ratedVoltageMinCurrent_gear0, true));
            ret.Add(new MemoryCell(ratedWorkingVoltageMaxCurrent_gear0, true));
            ret.Add(new MemoryCell(ratedWorkingVoltageMinCurrent_gear0, true));
            return ret;
        }

        public static List<MemoryCell> CreateOpenFieldMemoryBankArray(DaliProtocolType protocolType, byte bankIndex, byte highestAddress, ulong gtin, ushort firmwareVersion, ulong serialNumber)
        {
            // Cell 0 gets 14 for a DaliStandard bank 0, 26 for other DaliStandard banks and 17 for
            // DaliProtocolType20; any other type leaves 0. The 14 matches the last index of the 15
            // cells built here.
            var protocolVersion = default(byte);
            switch (protocolType)
            {
                case DaliProtocolType.DaliStandard: // Version 1
                    if (bankIndex == 0x00) protocolVersion = 14;
                    else protocolVersion = 26;
                    break;
                case DaliProtocolType.DaliProtocolType20:
                    protocolVersion = 17;
                    break;
            }
            // Layout: cell 0 holds the value above, cell 1 is zero because no checksum is computed
            // here, cell 2 is highestAddress, 3..8 the GTIN, 9..10 the firmware version and 11..14
            // the serial, each multi-byte field least significant byte first.
            var ret = new List<MemoryCell>()
            {
                new MemoryCell(protocolVersion, true),
                new MemoryCell(0x00, true),
                new MemoryCell(highestAddress, true),
                new MemoryCell((byte)(gtin & 0xFF), true),
                new MemoryCell((byte)((gtin >> 8) & 0xFF), true),
                new MemoryCell((byte)((gtin >> 16) & 0xFF), true),
                new MemoryCell((byte)((gtin >> 24) & 0xFF), true),
                new MemoryCell((byte)((gtin >> 32) & 0xFF), true),
                new MemoryCell((byte)((gtin >> 40) & 0xFF), true),
                new MemoryCell((byte)(firmwareVersion & 0xFF), true),
                new MemoryCell((byte)((firmwareVersion >> 8) & 0xFF), true),
                new MemoryCell((byte)(serialNumber & 0xFF), true),
                new MemoryCell((byte)((serialNumber >> 8) & 0xFF), true),
                new MemoryCell((byte)((serialNumber >> 16) & 0xFF), true),
                new MemoryCell((byte)((serialNumber >> 24) & 0xFF), true),
            };
            return ret;
        }

        /// <summary>
        /// Calculates the checksum value of the passed memory bank.
        /// </summary>
        /// <param name="memoryBank">Memory bank from which to calculate the checksum</param>
        /// <param name="result">out; Calculated checksum; only valid when true is returned</param>
        /// <returns>True if the memoryBank value was successfully calcualated.</returns>
        public static bool TryCalculateBankChecksum(List<MemoryCell> memoryBank, out byte result)
        {
            // Fails on a null or too short list, a null cell 1, or a cell 0 that has no value.
            result = 0;
            if (memoryBank == null) return false;
            if (memoryBank.Count < 2) return false;
            if (memoryBank[IndexProtocolVersion] == null) return false;
            var lastAddress = memoryBank[IndexLastAddress];
            if (lastAddress == null) return false;
            if (!lastAddress.Value.HasValue) return false;
            int memBank_startIndex = lastAddress.Value.Value;
            // Clamps the end to the last cell; a last address of 26 in a 15-cell list sums cells
            // 2..14.
            if (memBank_startIndex >= memoryBank.Count) memBank_startIndex = memoryBank.Count - 1;
            int calculatedChecksum = 0;
            for (int i = IndexProtocolVersion + 1; i <= memBank_startIndex; i++)
            {
                var ji = memoryBank[i];
                if (ji == null) return false;
                // A cell without a value adds nothing, but a null cell makes the whole calculation
                // fail.
                if (ji.Value.HasValue) calculatedChecksum -= ji.Value.Value;
            }
            // Turns the negated sum into a byte: cells 10, 20 and 30 give -60, -60 % 256 is -60,
            // and the default unchecked cast yields 196. Since 60 + 196 = 256, the covered cells
            // plus the checksum add to 0 modulo 256.
            result = (byte)(calculatedChecksum % 0x100);
            return true;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
