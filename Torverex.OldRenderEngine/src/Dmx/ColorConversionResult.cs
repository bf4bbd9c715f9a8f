/*
 * Binds a ProPhotoColor conversion result to one shared static key, which
 * GenericColorMultiChannelDataRenderer uses to find it in the stage state.
 */
using Torverex.OldRenderEngine.Dmx.LiveModel;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Dmx
{
  internal sealed class ColorConversionResult : ConversionResult<ProPhotoColor>
  {
    public static readonly object TheKey = new object();

    public ColorConversionResult(ColorConversionConfigUpdater<ProPhotoColor> conversionConfig)
      : base(conversionConfig, TheKey)
    {
    }
  }
}
