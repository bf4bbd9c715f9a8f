using System;
using System.Runtime.InteropServices;

namespace NativeInterop;

static class IntPtrExtensions
{
  internal static T[] ReadStructArray<T>(this nint pointer, int count)
  {
    var size = Marshal.SizeOf<T>();
    var result = new T[count];
    for (var index = 0; index < count; index++)
    {
      var current = new IntPtr((long)pointer + index * size);
      result[index] = Marshal.PtrToStructure<T>(current);
    }
    return result;
  }
}
