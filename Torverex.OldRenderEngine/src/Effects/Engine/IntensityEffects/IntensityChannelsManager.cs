/*
 * Manages intensity channel values on top of the generic channel manager, which is set up with the
 * intensity fader class. The only intensity-specific behaviour is the value used when channels are
 * cleared.
 */
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.OldRenderEngine.Rendering.Faders;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.IntensityEffects
{
    /// <summary>
    /// Manages the channel values during the parallel generation of attribute values.
    /// </summary>
    internal sealed class IntensityChannelsManager : GenericChannelsManager<HdrIntensity>
    {
        public IntensityChannelsManager(string name)
            : base(name, IntensityFaderFuncSpec.Class)
        {
        }

        /// <summary>
        /// Clearing fills the channel values with HdrIntensity.None.
        /// </summary>
        protected override void ClearChannelValues(ChannelsValues<HdrIntensity> values)
        {
            values.Clear(HdrIntensity.None);
        }
    }
}
