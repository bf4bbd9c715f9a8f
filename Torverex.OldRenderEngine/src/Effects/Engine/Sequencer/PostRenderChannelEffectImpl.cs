/*
 * Post-render step that finds the current values of the sequencer's channel manager for TValueType
 * in the stage state and has the subclass scale them by the given opacity. If the state holds no
 * matching channel values, nothing happens; the lock keeps transforms on one instance from
 * overlapping.
 */
using System;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.Contracts.Internal.Engine;
using Torverex.OldRenderEngine.Sequencer.Engine;
using Torverex.Content.Model;
using Torverex.Content.Model.Sequencer;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.Sequencer
{
  internal abstract class PostRenderChannelEffectImpl<TValueType> : PostRenderEffectImpl
  {
    private readonly object _accessLock = new object();

    protected PostRenderChannelEffectImpl(RuntimeContent owner, ContentObjectType type,
      Guid id, object designTimeObjectIdentificator)
      : base(owner, type, id, designTimeObjectIdentificator)
    {
    }

    protected override void OnTransform(Torverex.OldRenderEngine.Sequencer.Engine.Sequencer sequencer, IStageState state, float opacity)
    {
      lock (_accessLock)
      {
        GenericChannelsManager<TValueType> channelManager = sequencer.GetChannelManager<TValueType>();
        if (state.FindDetail(channelManager.Key) is ChannelsValues<TValueType> currentState)
        {
          ApplyOpacity(currentState.Values, opacity);
        }
      }
    }

    /// <summary>
    /// The values array from the stage state is passed in directly, and implementations apply the
    /// opacity to its entries.
    /// </summary>
    protected abstract void ApplyOpacity(TValueType[] channels, float opacity);
  }
}
