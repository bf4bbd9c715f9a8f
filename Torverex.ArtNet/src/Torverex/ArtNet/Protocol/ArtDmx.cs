using System.Runtime.InteropServices;

namespace Torverex.ArtNet.Protocol;

/// <summary>
/// ArtDmx (OpOutput): one universe of DMX data. FixedPartSize is the header before the data; the
/// packet sent holds only Length data bytes (even, 2 to 512).
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public unsafe struct ArtDmx
{
    public const int FixedPartSize = 18;
    public const int MaxDataLength = 512;

    public long Id;
    public ArtPacketOpCode OpCode;
    public byte ProtVerHigh;
    public byte ProtVerLow;
    /// <summary>
    /// 1 to 255, counting up per universe; 0 switches the sequence check of the receiver off.
    /// </summary>
    public byte Sequence;
    /// <summary>
    /// The physical input port the data came from (information only).
    /// </summary>
    public byte Physical;
    /// <summary>
    /// Low byte of the 15-bit port-address: sub-net in the high nibble, universe in the low nibble.
    /// </summary>
    public byte SubUni;
    /// <summary>
    /// High seven bits of the 15-bit port-address.
    /// </summary>
    public byte Net;
    public byte LengthHigh;
    public byte LengthLow;
    public fixed byte Data[MaxDataLength];

    /// <summary>
    /// The 15-bit port-address of the packet.
    /// </summary>
    public int PortAddress => ((Net & 0x7f) << 8) | SubUni;
}
