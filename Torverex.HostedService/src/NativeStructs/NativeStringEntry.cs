using System.Runtime.InteropServices;

namespace NativeStructs;

struct NativeStringEntry
{
  [MarshalAs(UnmanagedType.LPWStr)]
  internal string Text;

  internal nint Handle;
}
