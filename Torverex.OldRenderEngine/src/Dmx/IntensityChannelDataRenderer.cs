using System.Collections.Generic;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.OldRenderEngine.Rendering.Faders;
using Torverex.Scripting.Compatibility;
using Torverex.Contracts.Internal.Engine;

namespace Torverex.OldRenderEngine.Dmx
{
  /// <summary>
  /// Represents a universe renderer that is responsible for only one channel type.
  /// </summary>
  internal sealed class IntensityChannelDataRenderer : ChannelDataRenderer
  {
    /// <summary>
    /// After merging, the universe renderer is split into several
    /// specialized renderer subclasses.
    /// </summary>
    public object ChannelValuesKey;

    /// <summary>
    /// Initializes a new instance of the <see cref="IntensityChannelDataRenderer" /> class.
    /// </summary>
    /// <param name="universes">The destination universe.</param>
    /// <param name="channelValuesKey">The channel data key.</param>
    public IntensityChannelDataRenderer(IList<DmxOutputUniverse> universes, object channelValuesKey)
      : base(IntensityFaderFuncSpec.Class, universes)
    {
      // The key is compared by the state lookup, so it must be the same object used when the
      // values were stored.
      ChannelValuesKey = channelValuesKey;
    }

    /// <summary>Merges a fader group to destination channel base buffer.</summary>
    /// <param name="state">The performance state.</param>
    /// <returns>Channel values.</returns>
    /// <seealso cref="ChannelDataRenderer.GetChannelValues"/>
    protected override object GetChannelValues(IStageState state)
    {
      // A missing detail, or one stored under a different value type, yields null rather than
      // throwing.
      return (state.FindDetail(ChannelValuesKey) as ChannelsValues<HdrIntensity>)?.Values;
    }
  }
}
