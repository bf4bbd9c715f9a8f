/*
 * Holds one universe's channel values, each with its own merge rule, and merges them into a
 * destination DMX buffer while setting the destination start byte to this data's start byte.
 */
using System;
using Torverex.Contracts.Dmx;

namespace Torverex.OldRenderEngine.Dmx
{
  public class DmxMergeableUniverseChannelData : IDmxMergeableUniverseChannelData
  {
    #region Fields

    private readonly Guid _universeId;
    private readonly byte _startByte;
    private readonly DmxMergeableChannel[] _dmxChannels;

    #endregion

    #region Constructor

    public DmxMergeableUniverseChannelData(Guid universeId, DmxMergeableChannel[] dmxChannels, byte startByte = 0)
    {
      _universeId = universeId;
      _startByte = startByte;
      _dmxChannels = dmxChannels;
    }

    #endregion

    #region Merge data

    public Guid UniverseId => _universeId;

    public byte StartByte => _startByte;

    public DmxMergeableChannel[] DmxChannels => _dmxChannels;

    /// <summary>
    /// Only the first min(channel count, buffer length) bytes are touched, and a null buffer leaves
    /// both arguments unchanged. Ignore keeps the destination byte, Copy overwrites it, and Htp
    /// keeps the higher of the two. With a source of 80, an Htp destination of 100 stays 100, while
    /// a destination of 40 becomes 80.
    /// </summary>
    public void MergeToDestination( ref byte[] dmxData, ref byte startByte)
    {
      if (dmxData == null)
      {
        return;
      }

      int num = ((DmxChannels.Length < dmxData.Length) ? DmxChannels.Length : dmxData.Length);
      startByte = StartByte;
      for (int i = 0; i < num; i++)
      {
        switch (DmxChannels[i].MergeType)
        {
          case DmxChannelMergeType.Ignore:
            break;
          case DmxChannelMergeType.Copy:
            dmxData[i] = DmxChannels[i].Data;
            break;
          case DmxChannelMergeType.Htp:
            if (dmxData[i] < DmxChannels[i].Data)
            {
              dmxData[i] = DmxChannels[i].Data;
            }
            break;
          default:
            // When this throws, the bytes before the unknown merge type have already been written.
            throw new ArgumentOutOfRangeException();
        }
      }
    }
    #endregion
  }
}
