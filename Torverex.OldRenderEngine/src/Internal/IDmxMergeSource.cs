/*
 * DMX source tied to a universe and start byte that merges into referenced destination buffers.
 */
using System;

namespace Torverex.OldRenderEngine.Internal
{
  internal interface IDmxMergeSource
  {
    Guid UniverseId { get; }

    byte StartByte { get; }

    void MergeToDestination(ref byte[] dmxData, ref byte startByte);
  }
}
