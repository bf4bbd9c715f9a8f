/*
 * Lays out an eight-byte packed record: a 32-bit key, then two 16-bit fields.
 */
using System.Runtime.InteropServices;


namespace Interop.PackedRecords {
   [StructLayout( LayoutKind.Sequential, Pack = 1 )]
   internal struct VersionInfo {
      public int   Key;
      public short Major;
      public short Minor;
   }
}
