namespace A
{
    using System.Collections.Generic;

    /// <summary>
    ///     Implements the common process for low-level memory structure class.
    /// </summary>
    internal sealed class JWP
    {
        public JWP()
        {
        }

        //// Public methods

        /// <summary>
        ///     Generate the memory banks.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="gtin">The GTIN.</param>
        /// <param name="firmwareMajor">The major firmware version.</param>
        /// <param name="firmwareMinor">The minor firmware version.</param>
        /// <param name="identificationNumber">The identification number.</param>
        /// <returns>The memory banks.</returns>
        public static UWP CreateMemoryBanks(DWP device, ulong gtin, byte firmwareMajor, byte firmwareMinor, ulong identificationNumber)
        {
            // The constructor already adds an empty bank 0. Clear removes it so that the built
            // bank 0 takes index 0.
            var banks = new UWP(device);
            banks.Clear();

            var values = new List<OWP>();
            // The last-bank index is 1, which matches the two banks added here.
            Bank0Construct(values, 1, gtin, firmwareMajor, firmwareMinor, identificationNumber);

            var bank0 = new ZWP(banks, 0, values);

            banks.Add(bank0);

            values = new List<OWP>();
            GenBank1(values);

            var bank1 = new ZWP(banks, 1, values);

            banks.Add(bank1);

            return banks;
        }

        /// <summary>
        ///     Bank0s the construct.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <param name="lastBankIndex">The index of the last memory bank.</param>
        /// <param name="gtin">The GTIN.</param>
        /// <param name="firmwareMajor">The major firmware version.</param>
        /// <param name="firmwareMinor">The minor firmware version.</param>
        /// <param name="identificationNumber">The identification number.</param>
        public static void Bank0Construct(List<OWP> values, byte lastBankIndex, ulong gtin, byte firmwareMajor, byte firmwareMinor, ulong identificationNumber)
        {
            // for indexing
            values.Clear();

            // last address and checksum
            var lastAddress = new OWP(0, true);
            // The checksum stays 0 while it is computed. Byte 1 is outside the summed range, so
            // its content does not affect the result.
            var checksum = new OWP(0, true);

            // Bank content
            var lastBank = new OWP(lastBankIndex, true);

            values.Add(lastAddress);
            values.Add(checksum);
            values.Add(lastBank);

            // 6 bytes
            values.Add(new OWP((byte)(0xFF & gtin), true));
            values.Add(new OWP((byte)(0xFF & (gtin >> 8)), true));
            values.Add(new OWP((byte)(0xFF & (gtin >> 16)), true));
            values.Add(new OWP((byte)(0xFF & (gtin >> 24)), true));
            values.Add(new OWP((byte)(0xFF & (gtin >> 32)), true));
            values.Add(new OWP((byte)(0xFF & (gtin >> 40)), true));

            // firmware version
            values.Add(new OWP(firmwareMajor, true));
            values.Add(new OWP(firmwareMinor, true));

            // identification number
            values.Add(new OWP((byte)(0xFF & identificationNumber), true));
            values.Add(new OWP((byte)(0xFF & (identificationNumber >> 8)), true));
            values.Add(new OWP((byte)(0xFF & (identificationNumber >> 16)), true));
            values.Add(new OWP((byte)(0xFF & (identificationNumber >> 24)), true));

            // Initial last address for bank0
            lastAddress.Value = 14;

            // Process checksum
            byte sum;
            if (ZWP.CalculateChecksum(values, out sum))
            {
                checksum.Value = sum;
            }
        }

        /// <summary>
        ///     Bank0s the construct.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <param name="lastBankIndex">The index of the last memory bank.</param>
        /// <param name="gtin">The GTIN.</param>
        /// <param name="firmwareMajor">The major firmware version.</param>
        /// <param name="firmwareMinor">The minor firmware version.</param>
        /// <param name="identificationNumber">The identification number.</param>
        /// <param name="value19">The value of element 19.</param>
        /// <param name="value20">The value of element 20.</param>
        /// <param name="value21">The value of element 21.</param>
        /// <param name="value22">The value of element 22.</param>
        /// <param name="value23">The value of element 23.</param>
        /// <param name="value24">The value of element 24.</param>
        /// <param name="value25">The value of element 25.</param>
        /// <param name="value26">The value of element 26.</param>
        public static void Bank0Construct(List<OWP> values, byte lastBankIndex, ulong gtin, byte firmwareMajor, byte firmwareMinor, ulong identificationNumber, byte value19,
                                          byte value20, byte value21, byte value22, byte value23, byte value24, byte value25, byte value26)
        {
            // The base builder leaves 15 elements with a checksum over elements 2 to 14. The
            // appends below make elements 15 to 26.
            Bank0Construct(values, lastBankIndex, gtin, firmwareMajor, firmwareMinor, identificationNumber);

            // These are the upper four identification bytes, completing an 8-byte number from
            // element 11, least significant first.
            values.Add(new OWP((byte)(0xFF & (identificationNumber >> 32)), true));
            values.Add(new OWP((byte)(0xFF & (identificationNumber >> 40)), true));
            values.Add(new OWP((byte)(0xFF & (identificationNumber >> 48)), true));
            values.Add(new OWP((byte)(0xFF & (identificationNumber >> 56)), true));
            values.Add(new OWP(value19, true));
            values.Add(new OWP(value20, true));
            values.Add(new OWP(value21, true));
            values.Add(new OWP(value22, true));
            values.Add(new OWP(value23, true));
            values.Add(new OWP(value24, true));
            values.Add(new OWP(value25, true));
            values.Add(new OWP(value26, true));

            // Initial last address for bank0
            values[ZWP.MemBank_FirstByte].Value = 0x1A;

            // Process checksum
            var checksum = values[ZWP.MemBank_SecondByte];
            byte sum;
            // The checksum is recomputed over elements 2 to 26, replacing the value the base
            // builder stored.
            if (checksum != null && ZWP.CalculateChecksum(values, out sum))
            {
                checksum.Value = sum;
            }
        }

        /// <summary>
        ///     Gens the bank1.
        /// </summary>
        /// <param name="values">The values of memory bank 1.</param>
        public static void GenBank1(List<OWP> values)
        {
            // for indexing
            values.Clear();

            // last address, checksum and first value
            var lastAddress = new OWP(0, true);
            var checksum = new OWP(0, true);
            // Bank 1 has three zero bytes and a last address of 0.
            var first = new OWP(0, true);

            values.Add(lastAddress);
            values.Add(checksum);
            values.Add(first);

            // process checksum
            byte sum;
            // With a last address of 0, no bytes are summed, so the checksum stays 0.
            if (ZWP.CalculateChecksum(values, out sum))
            {
                checksum.Value = sum;
            }
        }
    }
}
