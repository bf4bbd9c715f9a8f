/*
 * Color channel data renderer for ProPhotoColor values, stored under its own Key object that
 * RgbChannelDmxDataRenderer uses to find it in the stage state.
 */
using Torverex.OldRenderEngine.Dmx.LiveModel;
using Torverex.OldRenderEngine.Rendering.Data;
using Torverex.OldRenderEngine.Rendering.Faders;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Dmx
{
  internal sealed class RgbLiveModelRenderer : ColorChannelDataRenderer<ProPhotoColor>
  {
    public new static readonly object Key = new object();

    public RgbLiveModelRenderer(ColorConversionConfigUpdater<ProPhotoColor> updater)
      : base(updater, Key)
    {
    }
  }
}
