using System.Runtime.InteropServices;
using Torverex.Fundamentals.Memory;

namespace Torverex.Devices.Net;

internal static class UnmanagedExtensions
{
    /// <summary>
    /// Sets every byte of the block to zero.
    /// </summary>
    public static unsafe void Clear<T>(this Unmanaged<T> memory) where T : unmanaged
    {
        if (memory.Item != null)
            NativeMemory.Clear(memory.Item, (nuint)memory.AllocatedSize);
    }
}
