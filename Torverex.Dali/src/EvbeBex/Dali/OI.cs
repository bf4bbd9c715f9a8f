/*
 * Builds the memory image of an OpenField device: a ZI holding bank 0 with identity data and an
 * empty bank 1, each a list of read-only MemoryCell objects. The bank 0 builders lay out header
 * cells, then GTIN and serial bytes with the least significant byte first. They set cell 0 to the
 * last index and write the checksum from SI.TryCalculateBankChecksum into cell 1. The longer
 * overload builds on the shorter one and recomputes the checksum after appending its cells.
 */
using System.Collections.Generic;

namespace EvbeBex.Dali
{
    internal sealed class OI
    {
        public static ZI CreateOpenFieldMemoryBankArray(QI device, ulong gtin, byte highestAddress, byte memoryBankMapVersion, ulong serialNumber)
        {
            var ret = new ZI(device);

            // The ZI constructor already adds a placeholder bank 0; clearing it keeps the two
            // built banks at indices 0 and 1. Clear also sets State to UnInitialized.
            ret.Clear();

            var mem_0 = new List<MemoryCell>();
            CreateOpenFieldMemoryBank_BankInfo(mem_0, 1, gtin, highestAddress, memoryBankMapVersion, serialNumber);
            var bank_0 = new SI(ret, 0, mem_0);
            ret.Add(bank_0);

            mem_0 = new List<MemoryCell>();
            CreateOpenFieldMemoryBank_Empty(mem_0);
            var bank_1 = new SI(ret, 1, mem_0);
            ret.Add(bank_1);

            return ret;
        }


        public static void CreateOpenFieldMemoryBank_BankInfo(List<MemoryCell> memoryBank, byte protocolVersion, ulong gtin, byte highestAddress, byte memoryBankMapVersion, ulong serialNumber)
        {
            memoryBank.Clear();

            // Starts at 0 and becomes 14 only after all 15 cells (indices 0..14) exist; the
            // checksum reads this value to know where to stop.
            var lastAddress = new MemoryCell(0x00, true);
            var protocolVersionIdentifier = new MemoryCell(0x00, true);
            // Cell 2 holds the protocolVersion argument, which is 1 when called from
            // CreateOpenFieldMemoryBankArray.
            var memoryBank_size = new MemoryCell(protocolVersion, true);

            memoryBank.Add(lastAddress);
            memoryBank.Add(protocolVersionIdentifier);
            memoryBank.Add(memoryBank_size);

            memoryBank.Add(new MemoryCell((byte)((gtin >> 00) & 0xFF), true));
            memoryBank.Add(new MemoryCell((byte)((gtin >> 08) & 0xFF), true));
            memoryBank.Add(new MemoryCell((byte)((gtin >> 16) & 0xFF), true));
            memoryBank.Add(new MemoryCell((byte)((gtin >> 24) & 0xFF), true));
            memoryBank.Add(new MemoryCell((byte)((gtin >> 32) & 0xFF), true));
            memoryBank.Add(new MemoryCell((byte)((gtin >> 40) & 0xFF), true));
            memoryBank.Add(new MemoryCell(highestAddress, true));
            memoryBank.Add(new MemoryCell(memoryBankMapVersion, true));
            memoryBank.Add(new MemoryCell((byte)((serialNumber >> 00) & 0xFF), true));
            memoryBank.Add(new MemoryCell((byte)((serialNumber >> 08) & 0xFF), true));
            memoryBank.Add(new MemoryCell((byte)((serialNumber >> 16) & 0xFF), true));
            memoryBank.Add(new MemoryCell((byte)((serialNumber >> 24) & 0xFF), true));

            // Must come before the checksum, which sums cells 2 through the last address, here
            // 2..14, so cell 1 itself is left out.
            lastAddress.Value = 14;
            if (SI.TryCalculateBankChecksum(memoryBank, out byte calculatedChecksum)) // calculate the checksum
            {
                protocolVersionIdentifier.Value = calculatedChecksum;
            }
        }

        public static void CreateOpenFieldMemoryBank_BankInfo(List<MemoryCell> memoryBank, byte protocolVersion, ulong gtin, byte highestAddress, byte memoryBankMapVersion, ulong serialNumber,
            byte cell19, byte cell20, byte cell21, byte cell22, byte cell23, byte cell24, byte cell25, byte cell26
            )
        {
            CreateOpenFieldMemoryBank_BankInfo(memoryBank, protocolVersion, gtin, highestAddress, memoryBankMapVersion, serialNumber);

            // Cells 15 to 18 carry the high four serial bytes, so the serial number is split
            // between cells 11..14 and 15..18.
            memoryBank.Add(new MemoryCell((byte)((serialNumber >> 32) & 0xFF), true));
            memoryBank.Add(new MemoryCell((byte)((serialNumber >> 40) & 0xFF), true));
            memoryBank.Add(new MemoryCell((byte)((serialNumber >> 48) & 0xFF), true));
            memoryBank.Add(new MemoryCell((byte)((serialNumber >> 56) & 0xFF), true));
            memoryBank.Add(new MemoryCell(cell19, true));
            memoryBank.Add(new MemoryCell(cell20, true));
            memoryBank.Add(new MemoryCell(cell21, true));
            memoryBank.Add(new MemoryCell(cell22, true));
            memoryBank.Add(new MemoryCell(cell23, true));
            memoryBank.Add(new MemoryCell(cell24, true));
            memoryBank.Add(new MemoryCell(cell25, true));
            memoryBank.Add(new MemoryCell(cell26, true));

            // The checksum from the inner call covered only cells 2..14, so it is recomputed over
            // 2..26 after the last address is raised.
            memoryBank[SI.IndexLastAddress].Value = 26;
            if (SI.TryCalculateBankChecksum(memoryBank, out byte calculatedChecksum)) // calculate the checksum
            {
                memoryBank[SI.IndexProtocolVersion].Value = calculatedChecksum;
            }
        }

        /// <summary>
        /// Create an bank 1 of an OpenField device
        /// </summary>
        /// <param name="memoryBank">memory bank array that is cleared and filled</param>
        public static void CreateOpenFieldMemoryBank_Empty(List<MemoryCell> memoryBank)
        {
            memoryBank.Clear();
            // Prepare required initializations
            var lastAddr = new MemoryCell(0x00, true);          // address 0x00 : Last addressable memory cell
            var cBank0 = new MemoryCell(0x00, true);          // address 0x01 : Checksum of the memory bank
            var lastIndex = new MemoryCell(0x00, true);         // address 0x02
            memoryBank.Add(lastAddr);
            memoryBank.Add(cBank0);
            memoryBank.Add(lastIndex);

            // calculate the checksum
            if (SI.TryCalculateBankChecksum(memoryBank, out byte checksumBank0))
            {
                // With a last address of 0, the summing loop over cells 2..0 never runs, so the
                // checksum is 0 and the bank stays all zeros.
                cBank0.Value = checksumBank0;
            }
        }
    }
}
