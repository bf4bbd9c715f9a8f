using System.Runtime.InteropServices;

namespace Torverex.ArtNet.Protocol;

/// <summary>
/// ArtAddress: remote programming of a node's names, switches and commands. A switch value with
/// bit 7 clear (0x7f) leaves the node's setting unchanged; empty names are not changed either.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public unsafe struct ArtAddress
{
    public static readonly int Size = sizeof(ArtAddress);

    public long Id;
    public ArtPacketOpCode OpCode;
    public byte ProtVerHigh;
    public byte ProtVerLow;
    public byte NetSwitch;
    public byte BindIndex;
    public fixed byte ShortName[ArtPollReply.ShortNameLength];
    public fixed byte LongName[ArtPollReply.LongNameLength];
    public fixed byte SwIn[ArtPollReply.MaxPorts];
    public fixed byte SwOut[ArtPollReply.MaxPorts];
    public byte SubSwitch;
    public byte AcnPriority;
    public byte Command;
}
