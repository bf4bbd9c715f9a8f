/*
 * Creates byte channel managers with the byte fader spec, and wraps existing ones for live
 * configuration updates.
 */
using System;
using Torverex.OldRenderEngine.Engine;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.OldRenderEngine.Engine.Channels.Specification;
using Torverex.OldRenderEngine.Engine.Core;
using Torverex.OldRenderEngine.Rendering.Faders;

namespace Torverex.OldRenderEngine.Effects.Engine.ChannelEffects
{
  public sealed class ByteChannelManagerFactory : ChannelManagerFactory
  {
    public ByteChannelManagerFactory(ChannelSpecsManager specManager) : base(specManager, ByteFaderFuncSpec.Class)
    {
    }

    public override ChannelsManager CreateChannelManager(string prefix)
    {
      // The manager name is the prefix plus a suffix. Example: prefix "Main" gives
      // "Main.Channels".
      return new ByteChannelsManager(prefix + ".Channels");
    }

    public override IEngineModuleConfigUpdater CreateLiveManager(EngineModule channelManager)
    {
      if (channelManager == null)
      {
        throw new ArgumentNullException("channelManager");
      }
      // Only a GenericChannelsManager<byte> is accepted. A null argument throws
      // ArgumentNullException, and any other type throws ArgumentException.
      GenericChannelsManager<byte> genericChannelsManager = channelManager as GenericChannelsManager<byte>;
      if (genericChannelsManager != null)
      {
        return new LiveModelChannelsManager<byte>(base.SpecsManager, genericChannelsManager);
      }
      throw new ArgumentException("Invalid channel manager type.", "channelManager");
    }
  }
}
