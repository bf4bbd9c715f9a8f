/*
 * Codes and packed layouts for file streams: a stream class, stream commands, reply codes, a
 * directory entry and a download header. The commands share numbers with ENetECubeFileCommand but
 * are uints. Here Ok is zero, whereas ENetECubeFileMessage puts None at zero.
 */
using System.Runtime.InteropServices;

namespace Torverex.Devices.ENet.Protocol
{
  internal enum ENetStreamClass : ushort
  {
    File = 1
  }

  internal enum ENetStreamCommand : uint
  {
    FileReadDir = 1,
    FileRead,
    FileWrite,
    FileDelete
  }

  internal enum ENetFileMessage : ushort
  {
    Ok = 0,
    Error, // could not create file
    Busy,  // another stream is currently active
    WrongSeq, // wrong packet number
    EndOfData // there is more data from client
  };

  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  internal struct ENetStreamDirEntry
  {
    public uint FileSize;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
    public string FileName;
    public byte Attrib;
    public byte CreationHour;
    public byte CreationMinute;
    public byte CreationSecond;
    public ushort CreationYear;
    public byte CreationMonth;
    public byte CreationDay;
  }

  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  internal struct ENetStreamDownloadHeader
  {
    public ulong Magic1;
    public ulong Magic2;
    public ushort Checksum;
    /// <summary>
    /// RFU1_1 and RFU1_2 together fill six reserved bytes between Checksum and Size.
    /// </summary>
    public uint RFU1_1; // Reserved
    public ushort RFU1_2; // Reserved
    public uint Size;
    public uint RFU2; // Reserved
    public uint VersionMajor;
    public uint VersionMinor;
    public uint VersionId;
    public uint RFU3; // Reserved
    /// <summary>
    /// A fixed 16-character field, like the directory entry names.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
    public string Timestamp;
    public byte DownloadValid;
  }
}
