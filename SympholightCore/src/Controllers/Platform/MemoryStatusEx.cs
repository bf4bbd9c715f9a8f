/*
 * Sequential-layout class that mirrors a native memory-status record for interop; the constructor
 * fills Length so an instance can be passed to native code as is.
 */
using System.Runtime.InteropServices;

#pragma warning disable 1591

namespace SympholightCore.Controllers.Platform
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    internal class MemoryStatusEx
    {
        public uint Length;
        public uint MemoryLoad;
        public ulong TotalPhys;
        public ulong AvailPhys;
        public ulong TotalPageFile;
        public ulong AvailPageFile;
        public ulong TotalVirtual;
        public ulong AvailVirtual;
        public ulong AvailExtendedVirtual;

        public MemoryStatusEx()
        {
            // Marshal.SizeOf measures the marshaled layout, so adding or reordering fields changes
            // this value.
            this.Length = (uint)Marshal.SizeOf(typeof(MemoryStatusEx));
        }
    }
}
