using System.Runtime.InteropServices;

namespace Torverex.Devices.ENet.Protocol
{
  /// <summary>
  /// Packed to 10 bytes: magic, version, output count and hash.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  internal struct DmxSnapshotFileHeaderSymplPro
  {
    /// <summary>
    /// Same value as DmxSnapshotFileEntryHeaderSympl.DmxSnapshotEntryMagic, so the magic alone
    /// cannot tell the two headers apart.
    /// </summary>
    public const uint DmxSnapshotFileHeaderMagic = 0x46504648;

    public uint Magic;
    public byte Version;
    public byte OutputCount;

    /// <summary>
    /// Used for caching only. Must match the order and number of DMX Outputs in the encoder/device and their order in the config file.
    /// </summary>
    public uint Hash;
  }

  /// <summary>
  /// Packed to 8 bytes per entry header.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  internal struct DmxSnapshotFileEntryHeaderSymplPro
  {
    public const uint DmxSnapshotEntryMagic = 0x46504645;

    public uint Magic;
    public byte Output; // 1-based
    public ECubeDmxType Protocol;
    public ushort Length;
  }

  /// <summary>
  /// Packed to 50 bytes; the name spans Name1 to Name5, 33 bytes in all.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  internal struct DmxSnapshotFileEntryHeaderSympl
  {
    public const uint DmxSnapshotEntryMagic = 0x46504648;

    public uint Magic;
    public uint Hash;
    public byte Version;
    public long Name1;
    public long Name2;
    public long Name3;
    public long Name4;
    public byte Name5;
    public ushort Framerate;
    public ECubeDmxType Protocol;
    public byte RFU;
    public uint Length;
  }
}
