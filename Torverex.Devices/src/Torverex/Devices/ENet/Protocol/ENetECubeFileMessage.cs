/*
 * Codes and layout for ECube file operations. Commands are numbered from one, reply codes put None
 * at zero and Ok at one, and a packed struct describes a directory entry.
 */
using System.Runtime.InteropServices;

namespace Torverex.Devices.ENet.Protocol
{
  internal enum ENetECubeFileCommand : ushort
  {
    None = 0,
    FileReadDir,
    FileRead,
    FileWrite,
    FileDelete
  }

  internal enum ENetECubeFileMessage : ushort
  {
    None = 0,
    Ok, // ready to continue
    Error, // could not create file
    Busy,  // another stream is currently active
    WrongSeq // wrong packet number
  };

  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  internal struct ENetECubeFileReadResponseDirEntry
  {
    public uint    FileSize;
    /// <summary>
    /// When marshaled, the name occupies a fixed 16-character field, so longer names cannot be
    /// carried whole.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
    public string  FileName;
    public byte    Attrib;
    public byte    CreationHour;
    public byte    CreationMinute;
    public byte    CreationSecond;
    public ushort  CreationYear;
    public byte    CreationMonth;
    public byte    CreationDay;
  }
}
