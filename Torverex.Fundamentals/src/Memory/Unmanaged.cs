using System;
using System.Runtime.InteropServices;

namespace Torverex.Fundamentals.Memory;

/// <summary>
/// A block of native memory holding <c>count</c> items of an unmanaged type, for buffers handed to native calls. The memory does not move and is freed on dispose.
/// </summary>
/// <typeparam name="T">The item type.</typeparam>
public sealed unsafe class Unmanaged<T> : IDisposable where T : unmanaged {
    private T* _item;

    /// <summary>
    /// Allocates the memory and fills every byte with <paramref name="fillValue"/>.
    /// </summary>
    /// <param name="count">The number of items.</param>
    /// <param name="fillValue">The value of every byte of the new memory.</param>
    public Unmanaged(int count, byte fillValue = 0) {
        if (count <= 0)
            throw new ArgumentOutOfRangeException(nameof(count));

        Count         = count;
        AllocatedSize = count * sizeof(T);
        _item         = (T*)NativeMemory.Alloc((nuint)AllocatedSize);
        NativeMemory.Fill(_item, (nuint)AllocatedSize, fillValue);
    }

    ~Unmanaged() {
        Free();
    }

    /// <summary>
    /// Gets the pointer to the first item.
    /// </summary>
    public T* Item => _item;

    /// <summary>
    /// Gets the number of items.
    /// </summary>
    public int Count { get; }

    /// <summary>
    /// Gets the size of the memory in bytes.
    /// </summary>
    public int AllocatedSize { get; }

    public void Dispose() {
        Free();
        GC.SuppressFinalize(this);
    }

    private void Free() {
        T* item = _item;
        _item = null;

        if (item != null)
            NativeMemory.Free(item);
    }
}
