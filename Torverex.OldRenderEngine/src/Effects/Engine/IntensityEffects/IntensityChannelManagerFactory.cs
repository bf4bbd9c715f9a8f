/*
 * Builds intensity channel managers and the live updaters that wrap them, both tied to the
 * intensity fader class and to the channel spec manager given at construction.
 */
namespace Torverex.OldRenderEngine.Effects.Engine.IntensityEffects
{
	using System;
	using Torverex.OldRenderEngine.Engine;
    using Torverex.OldRenderEngine.Engine.Channels;
	using Torverex.OldRenderEngine.Engine.Channels.Specification;
	using Torverex.OldRenderEngine.Rendering.Faders;
	using Torverex.OldRenderEngine.Engine.Core;
	using Torverex.Scripting.Compatibility;

    public sealed class IntensityChannelManagerFactory : ChannelManagerFactory
    {
        public IntensityChannelManagerFactory(ChannelSpecsManager specManager)
            : base(specManager, IntensityFaderFuncSpec.Class)
        { }

        public override ChannelsManager CreateChannelManager(string prefix)
        {
            // The manager's name is the caller's prefix followed by a fixed looked-up suffix.
            return new IntensityChannelManager(prefix + A.UWD.K(7631));
        }

        public override IEngineModuleConfigUpdater CreateLiveManager(EngineModule channelManager)
        {
            if (channelManager == null)
            {
                throw new ArgumentNullException(A.UWD.K(2796));
            }

            // Only a generic HdrIntensity channel manager can be wrapped. Null throws
            // ArgumentNullException, and any other module type throws ArgumentException.
            if (channelManager is GenericChannelsManager<HdrIntensity> channelsManager)
            {
                return new LiveModelChannelsManager<HdrIntensity>(SpecsManager, channelsManager);
            }

            throw new ArgumentException(A.UWD.K(7684), A.UWD.K(2796));
        }
    }
}
