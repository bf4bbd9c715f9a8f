namespace Torverex.ArtNet.Protocol;

/// <summary>
/// Art-Net operation codes, sent little-endian in the packet header.
/// </summary>
public enum ArtPacketOpCode : ushort
{
    OpPoll = 0x2000,
    OpPollReply = 0x2100,
    OpDiagData = 0x2300,
    OpCommand = 0x2400,
    OpDmx = 0x5000,
    OpNzs = 0x5100,
    OpSync = 0x5200,
    OpAddress = 0x6000,
    OpInput = 0x7000,
    OpTodRequest = 0x8000,
    OpTodData = 0x8100,
    OpTodControl = 0x8200,
    OpRdm = 0x8300,
    OpRdmSub = 0x8400,
    OpTimeCode = 0x9700,
    OpTimeSync = 0x9800,
    OpTrigger = 0x9900,
    OpDirectory = 0x9a00,
    OpDirectoryReply = 0x9b00,
    OpIpProg = 0xf800,
    OpIpProgReply = 0xf900
}
