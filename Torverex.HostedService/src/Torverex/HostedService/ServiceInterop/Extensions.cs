/*
 * Copies consecutive unmanaged structures into a managed array, moving a pointer forward one
 * marshalled item size per element.
 */
using System.Runtime.InteropServices;


namespace Torverex.HostedService.ServiceInterop;


internal static class Extensions
{
    internal static T[] MarshalUnmananagedArrayToStruct<T>(this IntPtr unmanagedArray, int length)
    {
        var itemSize = Marshal.SizeOf<T>();
        var managedArray = new T[length];


        for (var i = 0; i < length; i++)
        {
            // Item 3 of 16-byte items starts 48 bytes past the base address.
            var currentUnmanagedArrayItem = new IntPtr(unmanagedArray.ToInt64() + i * itemSize);
            managedArray[i] = Marshal.PtrToStructure<T>(currentUnmanagedArrayItem);
        }

        return managedArray;
    }
}
