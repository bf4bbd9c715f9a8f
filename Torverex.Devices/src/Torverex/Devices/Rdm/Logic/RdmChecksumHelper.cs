/*
 * Computes and checks the additive 16-bit checksums of RDM frames. Normal responses are summed
 * together with the 0xCC start code and compared with their last two bytes. Discovery responses
 * are stripped of their preamble and checked against a checksum decoded from four AND-combined
 * bytes.
 */
using System;

using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;

namespace Torverex.Devices.Rdm.Logic
{
    internal class RdmChecksumHelper
    {
        public static ushort CalcDiscUniqueBranchResponseChecksum(byte[] array)
        {
            ushort checksum = 0;
            // Skips byte 0 and the last four checksum bytes, so a 17-byte response sums indices 1
            // to 12, wrapping modulo 65536.
            for (var i = 1; i < (array.Length - 4); i++)
            {
                checksum += array[i];
            }

            return checksum;
        }

        public static byte[] CalcChecksum(byte[] array)
        {
            // The sum starts at 0xCC unless the array already begins with it, so the start code is
            // counted exactly once; for example, {0x01, 0x02} gives 0xCF.
            ushort checksum = 0xcc;

            if (array[0] == 0xcc)
            {
                checksum = 0;
            }

            for (var i = 0; i < array.Length; i++)
            {
                checksum = (ushort) (checksum + array[i]);
            }

            byte[] checksumArray = new byte[2];
            ByteConversion.GetBytes(checksum, checksumArray, 2);
            return checksumArray;
        }

        public static ushort CalcResponseChecksum(byte[] array)
        {
            ushort checksum = 0xcc;

            if (array[0] == 0xcc)
            {
                checksum = 0;
            }

            // The final two bytes hold the received checksum and are left out of the sum.
            for (var i = 0; i < (array.Length - 2); i++)
            {
                checksum = (ushort) (checksum + array[i]);
            }

            return checksum;
        }

        public static bool IsRdmResponseValid(byte[] response, int responseLength)
        {
            // Buffers shorter than 24 bytes are rejected without a checksum, and only the first
            // responseLength bytes are checked.
            if (response != null && responseLength >= 24)
            {
                var data = new byte[responseLength];
                Buffer.BlockCopy(response, 0, data, 0, responseLength);

                var checkSum = CalcResponseChecksum(data);
                var checkSumContainer = ByteConversion.ToUInt16(new[] { data[responseLength - 2], data[responseLength - 1] }, 0);

                return checkSum == checkSumContainer;
            }

            return false;
        }

        public static bool IsRdmDiscoveryResponseValid(byte[] response)
        {
            if (response != null)
            {
                int preambleLength;
                if (!RdmResponseHelper.GetPreambleLength(response, out preambleLength))
                {
                    return false;
                }

                var discoveryResponseLength = response.Length - preambleLength;

                // Only a body of exactly 17 bytes that begins with 0xAA after the preamble is
                // checked further.
                if (discoveryResponseLength == 17 && response[preambleLength] == 0xAA)
                {
                    var data = new byte[discoveryResponseLength];
                    Buffer.BlockCopy(response, preambleLength, data, 0, discoveryResponseLength);

                    var checkSum = CalcDiscUniqueBranchResponseChecksum(data);

                    // Each checksum byte arrives as two bytes, and ANDing each pair yields one
                    // byte of the received checksum.
                    var checkSumContainer = ByteConversion.ToUInt16(new[]
                    {
                        (byte)(data[discoveryResponseLength - 4] & data[discoveryResponseLength - 3]),
                        (byte)(data[discoveryResponseLength - 2] & data[discoveryResponseLength - 1])
                    }, 0);

                    return checkSum == checkSumContainer;
                }
            }

            return false;
        }
    }
}
