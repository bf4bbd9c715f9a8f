using System;
using Torverex.Contracts.Dmx;

namespace Torverex.OldRenderEngine.Dmx
{
  /// <summary>
  /// Interface describing a dmx universe in a state where it can be merged to destination buffer.
  /// </summary>
  internal interface IDmxMergeableUniverse
  {
    /// <summary>Gets the universe id.</summary>
    Guid UniverseId { get; }

    /// <summary>Gets the byte address that should be mapped to output start byte.</summary>
    byte StartByte { get; }

    /// <summary>Merges this universe local data to aggregated dmx buffer.</summary>
    /// <param name="dmxData">Aggregated dmx data.</param>
    /// <param name="startByte">Starting address point for a universe byte array.</param>
    void MergeToDestination(ref byte[] dmxData, ref byte startByte);
  }

  /// <summary>Data should be represented by channels.</summary>
  internal interface IDmxMergeableUniverseChannelData : IDmxMergeableUniverse
  {
    /// <summary>Gets the DMX channels.</summary>
    DmxMergeableChannel[] DmxChannels { get; }
  }

  /// <summary>Data should be represented as raw bytes.</summary>
  internal interface IDmxMergeableUniverseRawData : IDmxMergeableUniverse
  {
    /// <summary>Gets the DMX channels.</summary>
    byte[] DmxChannels { get; }
  }
}
