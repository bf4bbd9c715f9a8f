using System.Runtime.InteropServices;

namespace Torverex.ArtNet.Protocol;

/// <summary>
/// ArtIpProg: reprograms the IP address, subnet mask and port of a node. Command bit 7 enables
/// programming; bits 2, 1 and 0 select the address, mask and port to be set.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public unsafe struct ArtIpProg
{
    public static readonly int Size = sizeof(ArtIpProg);

    public long Id;
    public ArtPacketOpCode OpCode;
    public byte ProtVerHigh;
    public byte ProtVerLow;
    public byte Filler1;
    public byte Filler2;
    public byte Command;
    public byte Filler4;
    public uint ProgIp;
    public uint ProgSubnetMask;
    public byte ProgPortHigh;
    public byte ProgPortLow;
    public uint ProgDefaultGateway;
    public fixed byte Spare[4];
}

/// <summary>
/// ArtIpProgReply: the node's answer to ArtIpProg with its current settings. Status bit 6 tells
/// that DHCP is enabled.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public unsafe struct ArtIpProgReply
{
    public static readonly int Size = sizeof(ArtIpProgReply);

    public long Id;
    public ArtPacketOpCode OpCode;
    public byte ProtVerHigh;
    public byte ProtVerLow;
    public fixed byte Filler[4];
    public uint ProgIp;
    public uint ProgSubnetMask;
    public byte ProgPortHigh;
    public byte ProgPortLow;
    public byte Status;
    public byte Spare2;
    public uint ProgDefaultGateway;
    public byte Spare7;
    public byte Spare8;
}
