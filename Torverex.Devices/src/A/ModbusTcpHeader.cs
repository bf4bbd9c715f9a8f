/*
 * Builds the Modbus TCP header, including the function code, as a packed sequential block and
 * serialises it to bytes. Create fills the fields and swaps the byte order of the three 16-bit
 * fields; GetBytes then copies the memory layout as it stands, so the order set by Create carries
 * straight into the output.
 */
namespace A {
    using Torverex.Base.Utils;
    using Torverex.Devices.Interfaces.Modbus;
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal sealed class ModbusTcpHeader : IModbusHeader
    {
        public ushort TransactionId;

        public ushort ProtocolId;

        public ushort Length;

        public byte UnitId;

        public ModbusFunctionCode FunctionCode;

        public byte[] GetBytes()
        {
            // With Pack = 1, Marshal.SizeOf counts the fields with no padding; the array is pinned
            // so StructureToPtr can write into it directly.
            var array = new byte[Marshal.SizeOf(this)];
            var gchandle = GCHandle.Alloc(array, GCHandleType.Pinned);
            Marshal.StructureToPtr(this, gchandle.AddrOfPinnedObject(), false);
            gchandle.Free();
            return array;
        }

        public int GetSize()
        {
            return Marshal.SizeOf(this);
        }

        internal static ModbusTcpHeader Create(ushort transactionId, ModbusFunctionCode functionCode, byte[] payload)
        {
            var header = new ModbusTcpHeader
            {
                TransactionId = transactionId,
                ProtocolId = 0,
                UnitId = byte.MaxValue,
                FunctionCode = functionCode
            };
            // Length counts the unit identifier, the function code and the payload, worked out
            // before the byte swaps.
            header.Length = (ushort)(payload.Length + 2);
            // Swapping gives big-endian order on a little-endian host, as Modbus TCP expects. For
            // a 4-byte payload, Length 6 becomes the bytes 00 06. The single-byte UnitId needs no
            // swap.
            ByteOrderExtension.SwapEndian(ref header.TransactionId);
            ByteOrderExtension.SwapEndian(ref header.ProtocolId);
            ByteOrderExtension.SwapEndian(ref header.Length);
            return header;
        }
    }
}
