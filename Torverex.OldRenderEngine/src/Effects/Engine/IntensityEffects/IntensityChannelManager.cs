/*
 * Manages HdrIntensity channels under a given name with the intensity fader class, and clearing
 * fills every channel with HdrIntensity.None rather than a type default.
 */
namespace Torverex.OldRenderEngine.Effects.Engine.IntensityEffects
{
	using Torverex.Scripting.Compatibility;
	using Torverex.OldRenderEngine.Engine.Channels;
	using Torverex.OldRenderEngine.Rendering.Faders;

	internal sealed class IntensityChannelManager : GenericChannelsManager<HdrIntensity>
    {
        public IntensityChannelManager(string name)
            : base(name, IntensityFaderFuncSpec.Class)
        { }

        protected override void ClearChannelValues(ChannelsValues<HdrIntensity> values)
        {
            values.Clear(HdrIntensity.None);
        }
    }
}
