/*
 * Merge source whose channel data is exposed as raw bytes.
 */
namespace Torverex.OldRenderEngine.Internal
{
  internal interface IByteDmxMergeSource : IDmxMergeSource
  {
    byte[] DmxChannels { get; }
  }
}
