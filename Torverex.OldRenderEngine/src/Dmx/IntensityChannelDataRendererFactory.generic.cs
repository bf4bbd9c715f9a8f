/*
 * Channel data renderer for intensity faders that reads the ChannelsValues<HdrIntensity> under its
 * key from the stage state and returns the raw HdrIntensity array.
 */
using Torverex.Devices.Configuration;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Dmx
{
  internal sealed class IntensityChannelDataRenderer : ChannelDataRenderer
  {
    public object ChannelValuesKey;

    public IntensityChannelDataRenderer(
      System.Collections.Generic.IList<DmxOutputUniverse> universes,
      object key)
      : base(
        Rendering.Faders.IntensityFaderFuncSpec.Class, universes)
    {
      ChannelValuesKey = key;
    }

    protected override object GetChannelValues(Torverex.Contracts.Internal.Engine.IStageState state)
    {
      // Returns null when the detail is absent or holds another value type, and no conversion
      // happens here.
      var values = state.FindDetail(ChannelValuesKey) as ChannelsValues<HdrIntensity>;
      return values == null ? null : values.Values;
    }
  }
}
