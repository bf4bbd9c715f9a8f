/*
 * Binds an RgbwColor conversion result to its own static key, passing that key and the given
 * config to the base constructor.
 */
using Torverex.OldRenderEngine.Dmx.LiveModel;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Dmx
{
  internal sealed class RgbwConversionResult : ConversionResult<RgbwColor>
  {
    public static readonly object TheKey = new object();

    public RgbwConversionResult(ColorConversionConfigUpdater<RgbwColor> conversionConfig)
      : base(conversionConfig, TheKey)
    {
    }
  }
}
