/*
 * Channel manager for RGBW values. It gives the generic base its name and the RGBW fader class,
 * and clears channel values to RgbwColors.Black rather than to a zero byte.
 */
using Torverex.OldRenderEngine.Rendering.Faders;
using Torverex.Scripting.Compatibility;

#pragma warning disable SA1402 // File may only contain a single type
#pragma warning disable SA1649 // Only one type per file
namespace Torverex.OldRenderEngine.Engine.Channels
{
    internal sealed class RgbwChannelsManager : GenericChannelsManager<RgbwColor>
    {
        public RgbwChannelsManager(string name)
            : base(name, RgbwFaderFuncSpec.Class)
        {
        }

        protected override void ClearChannelValues(ChannelsValues<RgbwColor> values)
        {
            values.Clear(RgbwColors.Black);
        }
    }
}
#pragma warning restore SA1402 // File may only contain a single type
#pragma warning restore SA1649 // Only one type per file
