/*
 * Packed header for one part of a DMX data transfer. With Pack = 1 and a byte-sized Type it spans
 * 29 bytes, and a payload split into parts numbers each part by PacketNumber.
 */
using System.Runtime.InteropServices;

namespace Torverex.Devices.ENet.Protocol
{
  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  internal struct ENetECubeDmxDataPacket
  {
    public const uint   Magic = 0x78645145;
    public uint         ECubeDmxDataPacketMagic;

    public ECubeDmxType Type;
    public uint         PacketId;
    public ushort       PacketLength;
    public byte         PacketNumber;      // 0 .. TotalPacketCount-1
    public byte         TotalPacketCount;

    public ushort       SourceUniverse;
    public ushort       OutputPort;

    public uint         PacketKey;
    public uint         PacketOffset;
    public uint         Flags;
  }
}
