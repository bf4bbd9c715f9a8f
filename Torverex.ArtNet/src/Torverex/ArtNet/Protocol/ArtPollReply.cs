using System.Runtime.InteropServices;

namespace Torverex.ArtNet.Protocol;

/// <summary>
/// ArtPollReply: a node's answer to ArtPoll, 239 bytes in Art-Net 4. Addresses are stored as their
/// four octets in order, so reading them as one uint gives the network byte order value.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public unsafe struct ArtPollReply
{
    public const int ShortNameLength = 18;
    public const int LongNameLength = 64;
    public const int NodeReportLength = 64;
    public const int MaxPorts = 4;

    public static readonly int Size = sizeof(ArtPollReply);

    public long Id;
    public ArtPacketOpCode OpCode;
    public uint IpAddress;
    /// <summary>
    /// Always 0x1936, sent low byte first.
    /// </summary>
    public ushort Port;
    public byte VersInfoHigh;
    public byte VersInfoLow;
    public byte NetSwitch;
    public byte SubSwitch;
    public byte OemHigh;
    public byte OemLow;
    public byte UbeaVersion;
    public byte Status1;
    public byte EstaManLow;
    public byte EstaManHigh;
    public fixed byte ShortName[ShortNameLength];
    public fixed byte LongName[LongNameLength];
    public fixed byte NodeReport[NodeReportLength];
    public byte NumPortsHigh;
    public byte NumPortsLow;
    /// <summary>
    /// Per port: bit 7 can output from Art-Net, bit 6 can input onto Art-Net, low bits protocol.
    /// </summary>
    public fixed byte PortTypes[MaxPorts];
    public fixed byte GoodInput[MaxPorts];
    public fixed byte GoodOutputA[MaxPorts];
    /// <summary>
    /// Per port: the low nibble of the input port-address.
    /// </summary>
    public fixed byte SwIn[MaxPorts];
    /// <summary>
    /// Per port: the low nibble of the output port-address.
    /// </summary>
    public fixed byte SwOut[MaxPorts];
    public byte AcnPriority;
    public byte SwMacro;
    public byte SwRemote;
    public fixed byte Spare[3];
    public StyleCode Style;
    public fixed byte Mac[6];
    public uint BindIp;
    public byte BindIndex;
    public byte Status2;
    public fixed byte GoodOutputB[MaxPorts];
    public byte Status3;
    public fixed byte DefaultResponderUid[6];
    public byte UserHigh;
    public byte UserLow;
    public byte RefreshRateHigh;
    public byte RefreshRateLow;
    public fixed byte Filler[11];
}
