using System;
using System.Runtime.InteropServices;

namespace NativeInterop
{
    internal struct NativeEventData
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        internal string Text;
        internal IntPtr Data;
    }
}
