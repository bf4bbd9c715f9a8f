using System.Collections.Generic;
using Torverex.Modbus.Modbus;

namespace Torverex.Modbus
{
    /// <summary>
    /// Builds and reads the parts of request and response PDUs that several function codes share.
    /// A PDU starts with the function code; addresses and counts are big-endian words.
    /// </summary>
    internal static class ModbusPduHelper
    {
        /// <summary>
        /// Function code, start address and quantity, e.g. [03 00 10 00 02].
        /// </summary>
        public static byte[] BuildAddressAndQuantity(ModbusFunctionCode functionCode, ushort startAddress, int quantity)
        {
            return new byte[]
            {
                (byte)functionCode,
                (byte)((startAddress >> 8) & 0xFF), (byte)(startAddress & 0xFF),
                (byte)((quantity >> 8) & 0xFF), (byte)(quantity & 0xFF)
            };
        }

        /// <summary>
        /// An exception response: the request's function code with the top bit set, then the
        /// exception code, e.g. [83 02].
        /// </summary>
        public static bool IsExceptionResponse(byte[] responseData, ModbusFunctionCode functionCode)
        {
            return responseData != null && responseData.Length >= 2 && responseData[0] == (byte)((byte)functionCode | 0x80);
        }

        /// <summary>
        /// Reads [fc, byteCount, bits…]: bit i of the data (least significant bit of the first byte
        /// first) becomes register startAddress + i, with 0xFF00 for on and 0 for off.
        /// </summary>
        public static bool TryReadBits(byte[] responseData, ModbusFunctionCode functionCode, ushort startAddress, int count, SortedDictionary<ushort, ModbusRegisterValue> registerValues)
        {
            if (responseData == null || responseData.Length < 2 || responseData[0] != (byte)functionCode) return false;
            int byteCount = responseData[1];
            if (byteCount < (count + 7) / 8 || responseData.Length < byteCount + 2) return false;
            for (int i = 0; i < count; i++)
            {
                bool isOn = (responseData[2 + i / 8] & (1 << (i % 8))) != 0;
                GetRegister(registerValues, (ushort)(startAddress + i)).Value = isOn ? (ushort)0xFF00 : (ushort)0;
            }
            return true;
        }

        /// <summary>
        /// Reads [fc, byteCount, words…]: word i becomes register startAddress + i.
        /// </summary>
        public static bool TryReadRegisters(byte[] responseData, ModbusFunctionCode functionCode, ushort startAddress, int count, SortedDictionary<ushort, ModbusRegisterValue> registerValues)
        {
            if (responseData == null || responseData.Length < 2 || responseData[0] != (byte)functionCode) return false;
            int byteCount = responseData[1];
            if (byteCount < count * 2 || responseData.Length < byteCount + 2) return false;
            for (int i = 0; i < count; i++)
            {
                if (!BigEndianReader.TryGetUInt16(responseData, 2 + i * 2, out ushort word)) return false;
                GetRegister(registerValues, (ushort)(startAddress + i)).Value = word;
            }
            return true;
        }

        /// <summary>
        /// A write response that echoes the request's first two words, e.g. [06 00 10 12 34] for a
        /// single register or [10 00 10 00 02] for several.
        /// </summary>
        public static bool IsEcho(byte[] responseData, ModbusFunctionCode functionCode, ushort firstWord, ushort secondWord)
        {
            if (responseData == null || responseData.Length < 5 || responseData[0] != (byte)functionCode) return false;
            return BigEndianReader.TryGetUInt16(responseData, 1, out ushort first) && first == firstWord
                && BigEndianReader.TryGetUInt16(responseData, 3, out ushort second) && second == secondWord;
        }

        private static ModbusRegisterValue GetRegister(SortedDictionary<ushort, ModbusRegisterValue> registerValues, ushort address)
        {
            if (!registerValues.TryGetValue(address, out ModbusRegisterValue register))
            {
                register = new ModbusRegisterValue(address);
                registerValues.Add(address, register);
            }
            return register;
        }
    }
}
