/*
 * Supplies RGBW channel management for the engine. The factory creates a manager whose name is the
 * given prefix followed by a fixed suffix. It also wraps an existing generic RGBW channel manager
 * in a live model manager. The manager it creates resets channel values to black.
 */
using System;
using Torverex.Content.Model.RgbwEffects;
using Torverex.OldRenderEngine.Engine;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.OldRenderEngine.Engine.Core;
using Torverex.OldRenderEngine.Engine.Channels.Specification;
using Torverex.OldRenderEngine.Rendering.Faders;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.RgbwEffects
{
    public sealed class RgbwChannelsManagerFactory : ChannelManagerFactory
    {
        public RgbwChannelsManagerFactory(ChannelSpecsManager specManager) : base(specManager, RgbwFaderFuncSpec.Class)
        {
        }

        public override Torverex.OldRenderEngine.Engine.Channels.ChannelsManager CreateChannelManager(string prefix)
        {
            // Example: prefix "Main" gives "MainRgbwaChannelsChannelManager"; a null prefix leaves
            // only the suffix.
            return new RgbwChannelsManager(prefix + "RgbwaChannelsChannelManager");
        }

        public override IEngineModuleConfigUpdater CreateLiveManager(EngineModule channelManager)
        {
            if (channelManager == null)
            {
                throw new ArgumentNullException("channelManager");
            }
            // Only a GenericChannelsManager of RgbwColor is accepted; any other module is rejected
            // with an ArgumentException.
            GenericChannelsManager<RgbwColor> genericManager = channelManager as GenericChannelsManager<RgbwColor>;
            if (genericManager != null)
            {
                return new LiveModelChannelsManager<RgbwColor>(this.SpecsManager, genericManager);
            }
            throw new ArgumentException("Provided channel manager is not of the desired type", "channelManager");
        }
    }
}

namespace A
{
    internal sealed class RgbwChannelsManager : GenericChannelsManager<RgbwColor>
    {
        public RgbwChannelsManager(string name) : base(name, RgbwFaderFuncSpec.Class)
        {
        }

        /// <summary>
        /// Cleared channels read as RgbwColors.Black.
        /// </summary>
        protected override void ClearChannelValues(ChannelsValues<RgbwColor> values)
        {
            values.Clear(RgbwColors.Black);
        }
    }
}
