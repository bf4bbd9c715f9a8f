/*
 * Builds the pieces for DALI ballast channels: a channel manager for the ballast function class,
 * named from a prefix, and a live-model updater that wraps such a manager with the shared specs
 * manager.
 */
using System;
using Torverex.Devices.Interfaces.Dali.Faders;
using Torverex.OldRenderEngine.Engine;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.OldRenderEngine.Engine.Channels.Specification;
using Torverex.OldRenderEngine.Engine.Core;
using Torverex.OldRenderEngine.Rendering.Data;
using Tuple = System.Tuple<int[], int[], int[]>;

namespace Torverex.OldRenderEngine.Dali.Engine
{
    public sealed class DaliBallastChannelManagerFactory : ChannelManagerFactory
    {
        public DaliBallastChannelManagerFactory(ChannelSpecsManager specManager)
          : base(specManager, DaliBallastFuncSpec.Class)
        {
        }

        public override ChannelsManager CreateChannelManager(string prefix)
        {
            // The name is the prefix followed by a fixed suffix, so a prefix of "x_" gives
            // "x_lm_dali_ballast".
            return new DaliBallastChannelsManager(prefix + "lm_dali_ballast");
        }

        public override IEngineModuleConfigUpdater CreateLiveManager(EngineModule channelManager)
        {
            if (channelManager == null)
                throw new ArgumentNullException("channelManager");

            // Any GenericChannelsManager<DaliColor> passes this check, not only the one this
            // factory creates; any other type throws below.
            var m = channelManager as GenericChannelsManager<DaliColor>;
            if (m == null)
                throw new ArgumentException(@"Unexpected type", "channelManager");

            return new LiveModelChannelsManager<DaliColor>(SpecsManager, m);
        }
    }
}
