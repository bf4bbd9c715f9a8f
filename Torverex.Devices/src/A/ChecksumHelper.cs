/*
 * Computes and checks 16-bit additive checksums, whose sums wrap modulo 65536. The Eos pair seeds
 * the sum with 204 and compares it with the last two bytes. The settings pair finds a 17-byte
 * frame with BFM.E, sums its inner bytes and compares them with a value built from its last four
 * bytes.
 */
using System;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
namespace A;

/// <summary>Helper for Checksum.</summary>
internal sealed class ChecksumHelper
{
    public static ushort CalculateSettingsChecksum(byte[] data)
    {
        // Sums bytes 1 through Length-5, skipping the first byte and the last four. For a 17-byte
        // frame that is bytes 1 to 12, and buffers of five bytes or fewer give 0.
        ushort settingsChecksum = 0;
        for (int index = 1; index < data.Length - 4; ++index)
            settingsChecksum += (ushort) data[index];
        return settingsChecksum;
    }

    public static byte[] CalculateEosChecksumBytes(byte[] data)
    {
        // The seed is dropped when the first byte already is 204, so {204, 1, 2} and {1, 2} both
        // sum to 207. An empty array throws at data[0].
        ushort num1 = 204;
        if ((int) data[0] == 204)
            num1 = (ushort) 0;
        for (int index = 0; index < data.Length; ++index)
            num1 += (ushort) data[index];
        byte[] destination = new byte[2];
        ByteConversion.GetBytes(num1, destination, 2);
        return destination;
    }

    public static ushort CalculateEosChecksum(byte[] data)
    {
        ushort eosChecksum = 204;
        if ((int) data[0] == 204)
            eosChecksum = (ushort) 0;
        // The last two bytes are left out here because they hold the stored checksum.
        for (int index = 0; index < data.Length - 2; ++index)
            eosChecksum += (ushort) data[index];
        return eosChecksum;
    }

    /// <summary>Check EOS checksum.</summary>
    /// <param name="data">The buffer with data.</param>
    /// <param name="length">The length of the data.</param>
    /// <returns>True if checksum matches otherwise false.</returns>
    public static bool VerifyEosChecksum(byte[] data, int length)
    {
        if (data == null || length < 24)
            return false;
        // Only the first length bytes count, so the stored value sits at length-2 and length-1. A
        // length above data.Length makes BlockCopy throw.
        byte[] data1 = new byte[length];
        Buffer.BlockCopy((Array) data, 0, (Array) data1, 0, length);
        ushort eosChecksum = ChecksumHelper.CalculateEosChecksum(data1);
        byte[] data2 = new byte[2]
        {
            data1[length - 2],
            data1[length - 1]
        };
        return (int) eosChecksum == (int) ByteConversion.ToUInt16(data2, 0);
    }

    /// <summary>Check settings checksum.</summary>
    /// <param name="data">The buffer with data.</param>
    /// <returns>True if checksum matches otherwise false.</returns>
    public static bool VerifySettingsChecksum(byte[] data)
    {
        if (data == null)
            return false;
        int index;
        if (!BFM.E(data, out index))
            return false;
        int length = data.Length - index;
        if (length != 17 || (int) data[index] != 170)
            return false;
        byte[] destination = new byte[length];
        Buffer.BlockCopy((Array) data, index, (Array) destination, 0, length);
        ushort settingsChecksum = ChecksumHelper.CalculateSettingsChecksum(destination);
        // The expected value ANDs frame bytes 13 with 14, and 15 with 16, into two bytes.
        byte[] data1 = new byte[2]
        {
            (byte) ((uint) destination[length - 4] & (uint) destination[length - 3]),
            (byte) ((uint) destination[length - 2] & (uint) destination[length - 1])
        };
        return (int) settingsChecksum == (int) ByteConversion.ToUInt16(data1, 0);
    }
}
