/*
 * Factory and renderer for the RGBW fader function class. The factory creates an
 * RgbwDmxDataRenderer. That renderer takes the RgbwColor values stored under its key and converts
 * them into channel data with the stage's RgbwLiveModelRenderer.
 */
using Torverex.Devices.Configuration;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.OldRenderEngine.Rendering.Faders;
using System.Collections.Generic;

namespace Torverex.OldRenderEngine.Dmx
{
  public sealed class RgbwDataRendererFactory : DataRendererFactory
  {
    public RgbwDataRendererFactory()
      : base(RgbwFaderFuncSpec.Class)
    {
    }

    public override ChannelDataRenderer Create(List<DmxOutputUniverse> universes, object key)
    {
      return new RgbwDmxDataRenderer(universes, key);
    }
  }

  public sealed class RgbwDmxDataRenderer : ChannelDataRenderer
  {
    public object ChannelValuesKey;

    public RgbwDmxDataRenderer(
      System.Collections.Generic.IList<DmxOutputUniverse> universes, object channelValuesKey)
      : base(RgbwFaderFuncSpec.Class, universes)
    {
      ChannelValuesKey = channelValuesKey;
    }

    protected override object GetChannelValues(Torverex.Contracts.Internal.Engine.IStageState state)
    {
      var values = state.FindDetail(ChannelValuesKey) as ChannelsValues<Scripting.Compatibility.RgbwColor>;
      if (values != null)
      {
        Scripting.Compatibility.RgbwColor[] colors = values.Values;

        var conv = state.FindDetail(RgbwLiveModelRenderer.Key) as RgbwLiveModelRenderer;
        // Returns the live model's ChannelData only when both the colors and the renderer exist
        // and UpdateFrom succeeds, and null otherwise.
        if (colors != null && conv != null && conv.UpdateFrom(colors))
          return conv.ChannelData;
      }

      return null;
    }
  }
}
