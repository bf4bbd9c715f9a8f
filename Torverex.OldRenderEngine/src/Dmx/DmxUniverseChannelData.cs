/*
 * Holds one universe's raw channel bytes and merges them into a destination buffer by plain
 * overwrite, with no per-channel merge rule.
 */
using System;

namespace Torverex.OldRenderEngine.Dmx
{
  internal sealed class DmxUniverseChannelData : IDmxMergeableUniverseRawData
  {
    #region Fields

    private readonly Guid _universeId;

    private readonly byte _startByte;
    private readonly byte[] _dmxChannels;

    #endregion

    #region Constructor

    public DmxUniverseChannelData(Guid universeId, byte[] dmxChannels, byte startByte = 0)
    {
      _universeId = universeId;
      _startByte = startByte;
      _dmxChannels = dmxChannels;
    }

    #endregion

    #region Merge data

    public Guid UniverseId => _universeId;

    public byte StartByte => _startByte;

    public byte[] DmxChannels => _dmxChannels;

    public void MergeToDestination(ref byte[] dmxData, ref byte startByte)
    {
      if (dmxData == null)
      {
        return;
      }

      // Copies min(source, destination) bytes starting at index 0. For example, 512 source bytes
      // into a 24-byte buffer copy 24, and the tail of a longer destination is left unchanged. A
      // null destination returns before the start byte is set.
      int length = ((DmxChannels.Length < dmxData.Length) ? DmxChannels.Length : dmxData.Length);
      startByte = StartByte;
      Buffer.BlockCopy(DmxChannels, 0, dmxData, 0, length);
    }
    #endregion
  }
}
