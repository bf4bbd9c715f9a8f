/*
 * RGBW counterpart of RgbLiveModelRenderer that converts RgbwColor values and is found by
 * RgbwDmxDataRenderer through its own Key object.
 */
using Torverex.OldRenderEngine.Dmx.LiveModel;
using Torverex.OldRenderEngine.Rendering.Data;
using Torverex.OldRenderEngine.Rendering.Faders;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Dmx
{
  internal sealed class RgbwLiveModelRenderer : ColorChannelDataRenderer<RgbwColor>
  {
    public new static readonly object Key = new object();

    public RgbwLiveModelRenderer(ColorConversionConfigUpdater<RgbwColor> updater)
      : base(updater, Key)
    {
    }
  }
}
