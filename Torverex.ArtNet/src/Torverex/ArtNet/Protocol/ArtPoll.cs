using System.Runtime.InteropServices;

namespace Torverex.ArtNet.Protocol;

/// <summary>
/// ArtPoll: asks every node to answer with an ArtPollReply. Size is the 14 bytes every protocol
/// version sends; the Art-Net 4 target range fields that may follow are not read.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public unsafe struct ArtPoll
{
    public static readonly int Size = sizeof(ArtPoll);

    public long Id;
    public ArtPacketOpCode OpCode;
    public byte ProtVerHigh;
    public byte ProtVerLow;
    /// <summary>
    /// Flags that set the reply behaviour of the nodes.
    /// </summary>
    public byte TalkToMe;
    /// <summary>
    /// The lowest priority of diagnostics messages to be sent.
    /// </summary>
    public byte Priority;
}
