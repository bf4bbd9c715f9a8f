/*
 * Merge source variant exposing its channels as DmxMergeableChannel values rather than bytes.
 */
using Torverex.Contracts.Dmx;

namespace Torverex.OldRenderEngine.Internal
{
  internal interface IMergeableDmxMergeSource : IDmxMergeSource
  {
    DmxMergeableChannel[] DmxChannels { get; }
  }
}
