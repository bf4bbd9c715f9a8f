/*
 * Supplies channel managers for the SymplTrace device class: a SymplTraceChannelsManager named
 * from a prefix and, for byte-valued generic channel managers, a live-model updater.
 */
using Torverex.Devices.Interfaces.SymplTrace.Topology;
using Torverex.OldRenderEngine.Engine;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.OldRenderEngine.Engine.Channels.Specification;
using Torverex.OldRenderEngine.Engine.Core;
using System;

namespace Torverex.OldRenderEngine.SymplTrace
{
    public sealed class SymplTraceChannelManagerFactory : ChannelManagerFactory
    {
        public SymplTraceChannelManagerFactory(ChannelSpecsManager specManager)
            : base(specManager, SymplTraceDeviceTypes.SymplTraceDeviceClass)
        {
        }

        /// <summary>
        /// The prefix gets ".SymplTraceChannelsManager" appended, so "Main" becomes
        /// "Main.SymplTraceChannelsManager".
        /// </summary>
        public override ChannelsManager CreateChannelManager(string prefix)
        {
            return new SymplTraceChannelsManager(prefix + ".SymplTraceChannelsManager");
        }

        /// <summary>
        /// Accepts only a GenericChannelsManager&lt;byte&gt;; null throws ArgumentNullException and
        /// any other type throws ArgumentException.
        /// </summary>
        public override IEngineModuleConfigUpdater CreateLiveManager(EngineModule channelManager)
        {
            if (channelManager == null)
            {
                throw new ArgumentNullException(nameof(channelManager));
            }
            if (channelManager is GenericChannelsManager<byte> c)
            {
                return new LiveModelChannelsManager<byte>(SpecsManager, c);
            }
            throw new ArgumentException("Unsupported channel manager type.", nameof(channelManager));
        }
    }
}
