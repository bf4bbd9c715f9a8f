using System.Collections.Generic;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.OldRenderEngine.Rendering.Faders;
using Torverex.Scripting.Compatibility;
using Torverex.Contracts.Internal.Engine;

namespace Torverex.OldRenderEngine.Dmx
{
  /// <summary>
  /// A Dmx universe with rgb channels.
  /// </summary>
  internal sealed class GenericColorMultiChannelDataRenderer : ChannelDataRenderer
  {
    /// <summary>
    /// After merging, the universe renderer is split into several
    /// specialized renderer subclasses.
    /// </summary>
    public object ChannelValuesKey;

    /// <summary>Initializes a new instance of the <see cref="GenericColorMultiChannelDataRenderer" /> class.</summary>
    /// <param name="universes">A description of the universe.</param>
    /// <param name="channelValuesKey">The channel data key.</param>
    public GenericColorMultiChannelDataRenderer(IList<DmxOutputUniverse> universes, object channelValuesKey)
      : base(RgbFaderFuncSpec.Class, universes)
    {
      ChannelValuesKey = channelValuesKey;
    }

    /// <summary>Merges a fader group to destination channel base buffer.</summary>
    /// <param name="state">The performance state.</param>
    /// <returns>Channel values.</returns>
    /// <seealso cref="ChannelDataRenderer.GetChannelValues"/>
    protected override object GetChannelValues(IStageState state)
    {
      // Returns null when the channel values are missing, have no values, have no conversion
      // result in the state, or fail to convert; each of these yields no channel data for this
      // frame.
      var channelValues = state.FindDetail(ChannelValuesKey) as ChannelsValues<ProPhotoColor>;

      if (channelValues != null)
      {
        var colorValues = channelValues.Values;
        var dataConversionResult = state.FindDetail(ColorConversionResult.TheKey) as ColorConversionResult;

        if (colorValues != null && dataConversionResult != null)
        {
          // Conversion runs against the shared conversion result from the state, so the buffer
          // returned is the one that result owns, not a copy made here.
          if (dataConversionResult.Convert(colorValues))
          {
            return dataConversionResult.ChannelData;
          }
        }
      }

      return null;
    }
  }
}
