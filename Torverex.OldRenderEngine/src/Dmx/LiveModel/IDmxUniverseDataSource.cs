/*
 * Contract for a GUID-identified universe source that merges its DMX bytes and start byte into
 * caller references.
 */
using System;

namespace Torverex.OldRenderEngine.Dmx.LiveModel
{
  internal interface IDmxUniverseDataSource
  {
    Guid UniverseId { get; }

    byte StartByte { get; }

    void MergeToDestination(ref byte[] dmxData, ref byte startByte);
  }
}
