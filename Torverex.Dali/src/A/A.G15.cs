namespace A
{
    using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
    using System.Collections.Generic;

    /// <summary>
    /// A memory bank made of addressable elements.
    /// Memory bank 0 contains device information
    /// </summary>
    internal sealed class ZWP : IList<OWP>
    {
        /// <summary>
        /// Byte 0 holds the last readable address of the bank, and byte 1 holds the checksum.
        /// </summary>
        public static int MemBank_FirstByte = 0;
        public static int MemBank_SecondByte = 1;
        /// <summary>
        /// Index 2 is used both as the bank content or lock byte and as the last byte. In bank 0, a
        /// write to it also sets the number of banks.
        /// </summary>
        public static int MemBank_ContentOrLockByte = 2;
        public static int MemBank_LastByte = 2;

        /// <summary>
        /// Memory Bank Values
        /// </summary>
        private readonly List<OWP> values;

        /// <summary>
        /// The bank index
        /// </summary>
        private int bankIndex;

        /// <summary>
        /// The related banks
        /// </summary>
        private UWP relatedBanks;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ZWP(UWP relatedBanks, int bankIndex, List<OWP> values)
        {
            this.BankIndex = bankIndex;
            this.RelatedBanks = relatedBanks;

            // to access memory bytes
            if (values == null)
            {
                // A null list gives an empty bank, so an unread bank can still exist and grow on
                // write.
                values = new List<OWP>();
            }

            // The list is copied, so later changes to the caller's list do not reach the bank. The
            // elements themselves are shared.
            this.values = new List<OWP>(values);
        }

        //// Public properties

        /// <summary>
        /// Gets or sets the bank index.
        /// </summary>
        /// <value>
        /// The bank index.
        /// </value>
        public int BankIndex
        {
            get { return this.bankIndex; }
            protected set { this.bankIndex = value; }
        }

        /// <summary>
        /// Gets or sets the memory banks.
        /// </summary>
        /// <value>
        /// The memory banks.
        /// </value>
        public UWP RelatedBanks
        {
            get { return this.relatedBanks; }
            protected set { this.relatedBanks = value; }
        }

        /// <summary>
        /// Gets the number of elements contained in the <see cref="T:System.Collections.Generic.ICollection`1"/>.
        /// </summary>
        /// <returns>
        /// The number of elements contained in the <see cref="T:System.Collections.Generic.ICollection`1"/>.
        /// </returns>
        public int Count
        {
            get { return this.values.Count; }
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="T:System.Collections.Generic.ICollection`1"/> is read-only.
        /// </summary>
        /// <returns>
        /// true if the <see cref="T:System.Collections.Generic.ICollection`1"/> is read-only; otherwise, false.
        /// </returns>
        public bool IsReadOnly
        {
            get { return false; }
        }

        //// Public indexers

        /// <summary>
        /// Gets the <see cref="OWP"/> with the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>
        /// The memory bank element.
        /// </returns>
        public OWP this[int index]
        {
            get { return this.values[index]; }
            set { this.values[index] = value; }
        }

        //// Public methods

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Collections.Generic.IEnumerator`1"/> that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<OWP> GetEnumerator()
        {
            return this.values.GetEnumerator();
        }

        /// <summary>
        /// Adds an item to the <see cref="T:System.Collections.Generic.ICollection`1"/>.
        /// </summary>
        /// <param name="item">The object to add to the <see cref="T:System.Collections.Generic.ICollection`1"/>.</param>
        public void Add(OWP item)
        {
            this.values.Add(item);
        }

        /// <summary>
        /// Removes all items from the <see cref="T:System.Collections.Generic.ICollection`1"/>.
        /// </summary>
        public void Clear()
        {
            this.values.Clear();
        }

        /// <summary>
        /// Determines whether the <see cref="T:System.Collections.Generic.ICollection`1"/> contains a specific value.
        /// </summary>
        /// <param name="item">The object to locate in the <see cref="T:System.Collections.Generic.ICollection`1"/>.</param>
        /// <returns>
        /// true if <paramref name="item"/> is found in the <see cref="T:System.Collections.Generic.ICollection`1"/>; otherwise, false.
        /// </returns>
        public bool Contains(OWP item)
        {
            return this.values.Contains(item);
        }

        /// <summary>
        /// Copies to.
        /// </summary>
        /// <param name="array">The array.</param>
        /// <param name="arrayIndex">Index of the array.</param>
        public void CopyTo(OWP[] array, int arrayIndex)
        {
            this.values.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Removes the first occurrence of a specific object from the <see cref="T:System.Collections.Generic.ICollection`1"/>.
        /// </summary>
        /// <param name="item">The object to remove from the <see cref="T:System.Collections.Generic.ICollection`1"/>.</param>
        /// <returns>
        /// true if <paramref name="item"/> was successfully removed from the <see cref="T:System.Collections.Generic.ICollection`1"/>; otherwise, false. This method also returns false if <paramref name="item"/> is not found in the original <see cref="T:System.Collections.Generic.ICollection`1"/>.
        /// </returns>
        public bool Remove(OWP item)
        {
            return this.values.Remove(item);
        }

        /// <summary>
        /// Determines the index of a specific item in the <see cref="T:System.Collections.Generic.IList`1"/>.
        /// </summary>
        /// <param name="item">The object to locate in the <see cref="T:System.Collections.Generic.IList`1"/>.</param>
        /// <returns>
        /// The index of <paramref name="item"/> if found in the list; otherwise, -1.
        /// </returns>
        public int IndexOf(OWP item)
        {
            return this.values.IndexOf(item);
        }

        /// <summary>
        /// Inserts an item to the <see cref="T:System.Collections.Generic.IList`1"/> at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which <paramref name="item"/> should be inserted.</param><param name="item">The object to insert into the <see cref="T:System.Collections.Generic.IList`1"/>.</param>
        public void Insert(int index, OWP item)
        {
            this.values.Insert(index, item);
        }

        /// <summary>
        /// Removes the <see cref="T:System.Collections.Generic.IList`1"/> item at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the item to remove.</param>
        public void RemoveAt(int index)
        {
            this.values.RemoveAt(index);
        }

        /// <summary>
        /// Resets each element of the bank.
        /// </summary>
        public void Reset()
        {
            // for each element
            foreach (var element in this.values)
            {
                // Only element state is reset; the number of elements stays the same.
                element.Reset();
            }
        }

        /// <summary>
        /// Creates the values of memory bank 0.
        /// </summary>
        /// <param name="lastBankIndex">The index of the last memory bank.</param>
        /// <param name="gtin">The GTIN.</param>
        /// <param name="firmwareVersion">The firmware version.</param>
        /// <param name="identificationNumber">The identification number.</param>
        /// <returns>
        /// The memory bank elements.
        /// </returns>
        public static List<OWP> CreateBank0Values(byte lastBankIndex, ulong gtin, ushort firmwareVersion, ulong identificationNumber)
        {
            // The bank 0 layout has 15 elements, with the last address fixed at 14.
            return CreateBankValues(DaliProtocolType.IEC62386_102, 0, lastBankIndex, gtin, firmwareVersion, identificationNumber);
        }

        /// <summary>
        /// Creates the values of memory bank 0 including the version bytes.
        /// </summary>
        /// <param name="lastBankIndex">The index of the last memory bank.</param>
        /// <param name="gtin">The GTIN.</param>
        /// <param name="firmwareVersion">The firmware version.</param>
        /// <param name="identificationNumber">The identification number.</param>
        /// <param name="extraWord">The word stored at elements 19 and 20.</param>
        /// <param name="versionMajor1">The major part of the first version.</param>
        /// <param name="versionMinor1">The minor part of the first version.</param>
        /// <param name="versionMajor2">The major part of the second version.</param>
        /// <param name="versionMinor2">The minor part of the second version.</param>
        /// <param name="versionMajor3">The major part of the third version.</param>
        /// <param name="versionMinor3">The minor part of the third version.</param>
        /// <param name="value24">The value of element 24.</param>
        /// <param name="value25">The value of element 25.</param>
        /// <param name="value26">The value of element 26.</param>
        /// <returns>
        /// The memory bank elements.
        /// </returns>
        public static List<OWP> CreateBank0Values(byte lastBankIndex, ulong gtin, ushort firmwareVersion, ulong identificationNumber, ushort extraWord, byte versionMajor1, byte versionMinor1, byte versionMajor2, byte versionMinor2, byte versionMajor3, byte versionMinor3, byte value24, byte value25, byte value26)
        {
            var values = CreateBankValues(DaliProtocolType.IEC62386_102, 0, lastBankIndex, gtin, firmwareVersion, identificationNumber);
            // This grows the list from 15 to 27 slots with null entries, so indices 15 to 26 can
            // be assigned. Element 0 still says 14, so the checksum only covers up to element 14
            // unless that byte is changed.
            values.AddRange(new OWP[12]);
            // These are the upper four bytes of the identification number. Elements 11 to 14 hold
            // the lower four, so the eight bytes run least significant first from 11 to 18.
            values[15] = new OWP((byte)(0xFF & (identificationNumber >> 32)), true);
            values[16] = new OWP((byte)(0xFF & (identificationNumber >> 40)), true);
            values[17] = new OWP((byte)(0xFF & (identificationNumber >> 48)), true);
            values[18] = new OWP((byte)(0xFF & (identificationNumber >> 56)), true);
            // The word is stored low byte first.
            values[19] = new OWP((byte)(extraWord & 255), true);
            values[20] = new OWP((byte)(0xFF & (extraWord >> 8)), true);
            // Each version is packed as major in the top 6 bits and minor in the low 2. For
            // example, major 2 and minor 1 give (2 << 2) | 1 = 0x09. Major values above 63 and
            // minor values above 3 are masked off.
            values[ 21] = new OWP((byte)(((versionMajor1 & 0x3F) << 2) | (versionMinor1 & 0x3)), true);
            values[22] = new OWP((byte)(((versionMajor2 & 0x3F) << 2) | (versionMinor2 & 0x3)), true);
            values[ 23] = new OWP((byte)(((versionMajor3 & 0x3F) << 2) | (versionMinor3 & 0x3)), true);
            values[ 24] = new OWP(value24, true);
            
            values[25] = new OWP(value25, true);
            values[26] = new OWP(value26, true);
              
            return values;
        }

        /// <summary>
        /// Creates the values of memory bank 0 with four additional bytes.
        /// </summary>
        /// <param name="lastBankIndex">The index of the last memory bank.</param>
        /// <param name="gtin">The GTIN.</param>
        /// <param name="firmwareVersion">The firmware version.</param>
        /// <param name="identificationNumber">The identification number.</param>
        /// <param name="extraWord">Not used.</param>
        /// <param name="value15">The value of element 15.</param>
        /// <param name="value16">The value of element 16.</param>
        /// <param name="value17">The value of element 17.</param>
        /// <param name="value18">The value of element 18.</param>
        /// <returns>
        /// The memory bank elements.
        /// </returns>
        public static List<OWP> CreateBank0Values(byte lastBankIndex, ulong gtin, ushort firmwareVersion, ulong identificationNumber, ushort extraWord, byte value15, byte value16, byte value17, byte value18)
        {
            var values = CreateBankValues(DaliProtocolType.IEC62386_102, 0, lastBankIndex, gtin, firmwareVersion, identificationNumber);
            // This gives 19 slots, so indices 15 to 18 can be assigned. Element 0 still says 14,
            // so these four bytes sit beyond the stated last address.
            values.AddRange(new OWP[4]);
            values[15] = new OWP(value15, true);
            values[16] = new OWP(value16, true);
            values[ 17] = new OWP(value17, true);
            values[18] = new OWP(value18, true);
            
            return values;
        }

        /// <summary>
        /// Creates the first fifteen values of a memory bank.
        /// </summary>
        /// <param name="protocolType">Type of the protocol.</param>
        /// <param name="bankIndex">The memory bank.</param>
        /// <param name="lastBankIndex">The index of the last memory bank.</param>
        /// <param name="gtin">The GTIN.</param>
        /// <param name="firmwareVersion">The firmware version.</param>
        /// <param name="identificationNumber">The identification number.</param>
        /// <returns>
        /// The memory bank elements.
        /// </returns>
        public static List<OWP> CreateBankValues(DaliProtocolType protocolType, byte bankIndex, byte lastBankIndex, ulong gtin, ushort firmwareVersion, ulong identificationNumber)
        {
            // Protocol types not listed in the switch leave the last address at 0, which makes the
            // checksum cover nothing.
            byte lastAddress = 0;

            switch (protocolType)
            {
                case DaliProtocolType.IEC62386_102:
                    if (bankIndex == 0)
                    {
                        lastAddress = 14;
                    }
                    else
                    {
                        // Under the 102 protocol, banks other than 0 report 26 as their last
                        // address, even though only 15 elements are built here.
                        lastAddress = 26;
                    }

                    break;
                case DaliProtocolType.IEC62386_103:
                    lastAddress = 17;
                    break;
            }

            // The list starts as 15 nulls so that the index initializers can replace each slot.
            // Byte 1, the checksum, is left at 0 and is not computed here.
            return new List<OWP>(new OWP[15])
                       {
                           [0] = new OWP(lastAddress, true),
                           [1] = new OWP(0x00, true),
                           [2] = new OWP(lastBankIndex, true),

                           //the GTIN
                           [3] = new OWP((byte)(0xFF & gtin), true),
                           [4] = new OWP((byte)(0xFF & (gtin >> 8)), true),
                           [5] = new OWP((byte)(0xFF & (gtin >> 16)), true),
                           [6] = new OWP((byte)(0xFF & (gtin >> 24)), true),
                           [7] = new OWP((byte)(0xFF & (gtin >> 32)), true),
                           [8] = new OWP((byte)(0xFF & (gtin >> 40)), true),

                           //the firmware version
                           [9] = new OWP((byte)(firmwareVersion & 255), true),
                           [10] = new OWP((byte)(0xFF & (firmwareVersion >> 8)), true),

                           //the identification number
                           [11] = new OWP((byte)(0xFF & identificationNumber), true),
                           [12] = new OWP((byte)(0xFF & (identificationNumber >> 8)), true),
                           [13] = new OWP((byte)(0xFF & (identificationNumber >> 16)), true),
                           [14] = new OWP((byte)(0xFF & (identificationNumber >> 24)), true)
                       };
        }

        /// <summary>
        /// Calculates the checksum of the memory bank values.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <param name="sum">The sum.</param>
        /// <returns>
        /// If the operation was successfully it'll be returned true.
        /// </returns>
        public static bool CalculateChecksum(List<OWP> values, out byte sum)
        {
            // sum is 0 on every false return, so callers must check the result before using it.
            sum = 0;

            if (values == null)
            {
                return false;
            }

            // At least the last-address and checksum bytes must exist.
            if (values.Count < 2)
            {
                return false;
            }

            if (values[MemBank_SecondByte] == null)
            {
                return false;
            }

            // actual values
            var first = values[MemBank_FirstByte];
            if (first == null)
            {
                return false;
            }

            // number of last element
            int lastIndex = first.Value;
            // A last address beyond the list is clamped to the final element. Element 0 may
            // therefore claim more bytes than exist without causing an index error.
            if (lastIndex >= values.Count)
            {
                // anyway last index is max possible
                lastIndex = values.Count - 1;
            }

            // first two values don't matter at all for CRC/Checksum calculation
            var total = 0;
            // The loop starts at index 2. If the last address is below 2, nothing is summed and
            // the checksum is 0.
            for (var index = MemBank_SecondByte + 1; index <= lastIndex; index++)
            {
                var element = values[index];
                if (element == null)
                {
                    // A null element inside the covered range fails the whole checksum. Null slots
                    // beyond the last address are never read.
                    return false;
                }

                // The bytes are subtracted, so that the covered bytes plus the checksum add up to
                // 0 modulo 256. For example, bytes 1, 2 and 3 give a total of -6, and the checksum
                // is 250, since 6 + 250 = 256.
                total -= element.Value;
            }

            pkejFix(ref sum, total);
            return true;
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.IEnumerator" /> object that can be used to iterate through the collection.
        /// </returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        private static void pkejFix(ref byte sum, int total)
        {
            // In C#, % keeps the sign of a negative total, and in the default unchecked context
            // the cast to byte keeps the low 8 bits. For example, -261 % 256 is -5, and (byte)-5
            // is 251.
            sum = (byte)(total % 256);
        }
    }
    /// <summary>
    /// Collection of all memory banks and its elements. Each class can have many memory banks.
    /// A memory bank contains a certain amount of memory cells. A memory bank is a virtual object
    /// which can represent the memory of an object or gear or can represent the memory of a program.
    /// A program memory can also contain or being refered to by another object or gear instance.
    /// </summary>
    internal sealed class UWP : IList<ZWP>
    {
        //// Private members

        /// <summary>
        /// Memory Bank Values
        /// </summary>
        private readonly List<ZWP> banks;

        /// <summary>
        /// The related device
        /// </summary>
        private DWP relatedDevice;

        /// <summary>
        /// Flag is set if elements  banks are initialized
        /// </summary>
        private bool areMemoryBanksInitializedRead;

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="device">The device.</param>
        public UWP(DWP device)
        {
            // The new collection always starts with one empty bank 0 and is marked as not read.
            this.RelatedDevice = device;
            this.AreMemoryBanksInitializedRead = false;

            var initialBanks = new List<ZWP> { new ZWP(this, 0, null) };

            this.banks = new List<ZWP>(initialBanks);
        }

        //// Public properties

        /// <summary>
        /// Gets or sets the related dev gear instance.
        /// </summary>
        /// <value>
        /// The related dev gear instance.
        /// </value>
        public DWP RelatedDevice
        {
            get { return this.relatedDevice; }
            internal set { this.relatedDevice = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the are memory banks initialized (read from the device).
        /// </summary>
        /// <value>
        /// TRUE if are memory banks initialized read, FALSE if not.
        /// </value>
        public bool AreMemoryBanksInitializedRead
        {
            get { return this.areMemoryBanksInitializedRead; }
            internal set { this.areMemoryBanksInitializedRead = value; }
        }

        /// <summary>
        /// Gets the number of elements contained in the <see cref="T:System.Collections.Generic.ICollection`1" />.
        /// </summary>
        /// <returns>
        /// The number of elements contained in the <see cref="T:System.Collections.Generic.ICollection`1" />.
        /// </returns>
        public int Count
        {
            get { return this.banks.Count; }
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="T:System.Collections.Generic.ICollection`1" /> is read-only.
        /// </summary>
        /// <returns>
        /// true if the <see cref="T:System.Collections.Generic.ICollection`1" /> is read-only; otherwise, false.
        /// </returns>
        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the <see cref="ZWP" /> with the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The memory bank.</returns>
        public ZWP this[int index]
        {
            get { return this.banks[index]; }
            set { this.banks[index] = value; }
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Collections.Generic.IEnumerator`1" /> that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<ZWP> GetEnumerator()
        {
            return this.banks.GetEnumerator();
        }

        /// <summary>
        /// Adds an item to the <see cref="T:System.Collections.Generic.ICollection`1" />.
        /// </summary>
        /// <param name="item">The object to add to the <see cref="T:System.Collections.Generic.ICollection`1" />.</param>
        public void Add(ZWP item)
        {
            this.banks.Add(item);
        }

        /// <summary>
        /// Removes all items from the <see cref="T:System.Collections.Generic.ICollection`1" />.
        /// </summary>
        public void Clear()
        {
            this.banks.Clear();
        }

        /// <summary>
        /// Determines whether the <see cref="T:System.Collections.Generic.ICollection`1" /> contains a specific value.
        /// </summary>
        /// <param name="item">The object to locate in the <see cref="T:System.Collections.Generic.ICollection`1" />.</param>
        /// <returns>
        /// true if <paramref name="item" /> is found in the <see cref="T:System.Collections.Generic.ICollection`1" />; otherwise, false.
        /// </returns>
        public bool Contains(ZWP item)
        {
            return this.banks.Contains(item);
        }

        /// <summary>
        /// Copies to.
        /// </summary>
        /// <param name="array">The array.</param>
        /// <param name="arrayIndex">Index of the array.</param>
        public void CopyTo(ZWP[] array, int arrayIndex)
        {
            this.banks.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Removes the first occurrence of a specific object from the <see cref="T:System.Collections.Generic.ICollection`1" />.
        /// </summary>
        /// <param name="item">The object to remove from the <see cref="T:System.Collections.Generic.ICollection`1" />.</param>
        /// <returns>
        /// true if <paramref name="item" /> was successfully removed from the <see cref="T:System.Collections.Generic.ICollection`1" />; otherwise, false. This method also returns false if <paramref name="item" /> is not found in the original <see cref="T:System.Collections.Generic.ICollection`1" />.
        /// </returns>
        public bool Remove(ZWP item)
        {
            return this.banks.Remove(item);
        }

        /// <summary>
        /// Determines the index of a specific item in the <see cref="T:System.Collections.Generic.IList`1" />.
        /// </summary>
        /// <param name="item">The object to locate in the <see cref="T:System.Collections.Generic.IList`1" />.</param>
        /// <returns>
        /// The index of <paramref name="item" /> if found in the list; otherwise, -1.
        /// </returns>
        public int IndexOf(ZWP item)
        {
            return this.banks.IndexOf(item);
        }

        /// <summary>
        /// Inserts an item to the <see cref="T:System.Collections.Generic.IList`1" /> at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which <paramref name="item" /> should be inserted.</param>
        /// <param name="item">The object to insert into the <see cref="T:System.Collections.Generic.IList`1" />.</param>
        public void Insert(int index, ZWP item)
        {
            this.banks.Insert(index, item);
        }

        /// <summary>
        /// Removes the <see cref="T:System.Collections.Generic.IList`1" /> item at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the item to remove.</param>
        public void RemoveAt(int index)
        {
            this.banks.RemoveAt(index);
        }

        /// <summary>
        /// Write memory element at a specific address.
        /// </summary>
        /// <param name="bankIndex">Index of the bank.</param>
        /// <param name="elementAddress">The element address.</param>
        /// <param name="value">The value.</param>
        /// <returns>
        /// If the memory has been correctly set the outcome will be true.
        /// </returns>
        public bool WriteElement(byte bankIndex, byte elementAddress, byte value)
        {
            // arg check
            if (bankIndex >= this.Count)
            {
                // This only writes to existing banks; a bank is never created by its own index.
                return false;
            }

            // The bank is taken before any bank growth below, so growing the bank list never
            // changes which bank is written here.
            var bank = this[bankIndex];
            if (bank == null)
            {
                return false;
            }

            // Writing the last-bank index into bank 0 adds empty banks up to that index. Banks are
            // never removed when the value is lower.
            if ((bankIndex == 0) && (elementAddress == ZWP.MemBank_ContentOrLockByte))
            {
                this.EnsureBankCount(value);
            }

            // if we are writing at a memory element which doesn't yet exist
            // we need at least to fill the memory to this certain address
            EnsureElementCount(bank, elementAddress);

            var element = bank[elementAddress];
            if (element == null)
            {
                return false;
            }

            // InitialValue is set to the same value, so a later Reset keeps the written byte.
            // Modified is not changed, and the element becomes read-only even if it was writable.
            element.Value = value;
            element.InitialValue = value;
            element.ReadOnly = true;
            return true;
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.IEnumerator" /> object that can be used to iterate through the collection.
        /// </returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Adds empty memory banks up to the given index.
        /// </summary>
        /// <param name="lastBankIndex">The index of the last memory bank.</param>
        private void EnsureBankCount(byte lastBankIndex)
        {
            // check only if we need resizing at all
            if (lastBankIndex < this.Count || lastBankIndex >= 255)
            {
                return;
            }

            for (var index = this.Count; index <= lastBankIndex; index++)
            {
                // New banks are empty, with index equal to their position.
                this.Add(new ZWP(this, index, null));
            }
        }

        /// <summary>
        /// Reinitializes the memory bank as necessary in order to adapt it to specific address
        /// </summary>
        /// <param name="bank">The memory bank.</param>
        /// <param name="elementAddress">The element address.</param>
        private static void EnsureElementCount(ZWP bank, byte elementAddress)
        {
            if (bank == null)
            {
                return;
            }

            // check only if we need resizing at all
            if (elementAddress < bank.Count || elementAddress >= 255)
            {
                return;
            }

            // fill all with non-initialized memory cells which are always 0.
            for (var index = bank.Count; index <= elementAddress; index++)
            {
                // Filler cells are 0 and read-only, the same as unread memory.
                bank.Add(new OWP(0, true));
            }
        }
    }
}
