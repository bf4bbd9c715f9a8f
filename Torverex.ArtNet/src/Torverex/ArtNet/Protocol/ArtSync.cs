using System.Runtime.InteropServices;

namespace Torverex.ArtNet.Protocol;

/// <summary>
/// ArtSync: tells the nodes to output the ArtDmx data received since the last sync at once.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public unsafe struct ArtSync
{
    public static readonly int Size = sizeof(ArtSync);

    public long Id;
    public ArtPacketOpCode OpCode;
    public byte ProtVerHigh;
    public byte ProtVerLow;
    public byte Aux1;
    public byte Aux2;
}
