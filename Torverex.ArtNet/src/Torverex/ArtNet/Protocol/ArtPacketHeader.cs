using System.Runtime.InteropServices;

namespace Torverex.ArtNet.Protocol;

/// <summary>
/// The part every Art-Net packet starts with: the eight bytes "Art-Net\0", read as one 64-bit value,
/// and the little-endian operation code.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public unsafe struct ArtPacketHeader
{
    public static readonly int Size = sizeof(ArtPacketHeader);

    public long Id;
    public ArtPacketOpCode OpCode;
}
