/*
 * Maps the fixed frame header (transaction, protocol, length, unit and function code) to and from
 * bytes by marshalling a packed sequential class. Parse pins the input, copies it into a new
 * header and swaps the byte order of the three 16-bit fields, as Modbus TCP sends them big-endian.
 * It then rejects a header whose protocol identifier is not zero or whose length is under 1.
 * Readers take the header size from Marshal.SizeOf of this class.
 */
using Torverex.Base.Utils;
using System;
using System.Runtime.InteropServices;

namespace A
{
    /// <summary>
    /// Pack = 1 removes padding, so the fields sit back to back in declaration order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal sealed class ModbusHeader : IModbusHeader
    {
        public ushort TransactionIdentifier;
        public UInt16 ProtocolIdentifier;
        public ushort Length;
        public byte UnitIdentifier;
        public ModbusFunctionCode FunctionCode;
        public ModbusHeader() { }
        public byte[] GetBytes()
        {
            var bytes = new byte[Marshal.SizeOf(this)];
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            Marshal.StructureToPtr(this, handle.AddrOfPinnedObject(), false);
            handle.Free();
            return bytes;
        }
        public int GetSize()
        {
            return Marshal.SizeOf(this);
        }
        public static ModbusHeader Parse(byte[] data)
        {
            var headerSize = Marshal.SizeOf(typeof(ModbusHeader));
            if (data == null || data.Length < headerSize)
                return null;
            var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            var header = (ModbusHeader)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(ModbusHeader));
            handle.Free();
            ByteOrderExtension.SwapEndian(ref header.Length);
            ByteOrderExtension.SwapEndian(ref header.ProtocolIdentifier);
            ByteOrderExtension.SwapEndian(ref header.TransactionIdentifier);
            return ((header.ProtocolIdentifier != 0) || (header.Length < 1)) ? null : header;
        }
    }
}
