/*
 * Manages RGBW output channels, built with the RGBW fader function class, and resets channel
 * values to black whenever they are cleared.
 */
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.OldRenderEngine.Rendering.Faders;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.RgbwEffects
{
  internal sealed class RgbwChannelsManager : GenericChannelsManager<RgbwColor>
  {
    public RgbwChannelsManager(string name)
      : base(name, RgbwFaderFuncSpec.Class)
    {
    }

    protected override void ClearChannelValues(ChannelsValues<RgbwColor> values)
    {
      // Black is the reset value, so a cleared channel reads as dark rather than keeping its last
      // colour.
      values.Clear(RgbwColors.Black);
    }
  }
}
