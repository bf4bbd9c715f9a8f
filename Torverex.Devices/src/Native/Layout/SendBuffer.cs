/*
 * Describes a native send layout whose byte size is measured once, and a send slot that combines
 * it with overlapped state, a receiver address, a volatile busy flag, a length field and an inline
 * 2048-byte buffer.
 */
using Native.Layout;
using PaHjE6hcv4QIVdOvxd5;
using System;

namespace Native.Layout
{
    internal struct NativeSendLayout
    {
        public static readonly int StructSize;

        public IntPtr Handle;
        public IntPtr BufferPointer;
        public uint Flags;
        public uint BytesTransferred;
        public IntPtr Context;

        static unsafe NativeSendLayout()
        {
            // sizeof counts any padding the runtime adds between fields, so StructSize can be
            // larger than the sum of the field sizes.
            StructSize = sizeof(NativeSendLayout);
        }
    }
}

namespace Torverex.Devices.Net
{
    public unsafe struct SendBufferAsync
    {
        public const int BufferSize = 2048;
        internal NativeSendLayout Layout;
#pragma warning disable CS0649
        internal OverlappedState State;
#pragma warning restore CS0649
        /// <summary>
        /// Because the flag is volatile, each read sees the latest write from another thread rather
        /// than a cached value.
        /// </summary>
        public volatile bool InSendProcess;
        public SockAddrIn Receiver;
        public int UsedLength;
        /// <summary>
        /// The fixed array is stored inline in the struct, which is why the struct must be declared
        /// unsafe.
        /// </summary>
        public fixed byte Buffer[BufferSize];
    }
}
