/*
 * Base for post-render fades that scale the channel values of one value type in the current stage
 * state; each subclass decides how alpha applies to a single element.
 */
using System;

using Torverex.Contracts.Internal.Engine;
using Torverex.OldRenderEngine.Engine.Channels;

namespace Torverex.OldRenderEngine.Effects.Engine.Sequencer
{
	/// <summary>
	/// Base class for postrendering effects that fade the channel values of one value type.
	/// </summary>
	/// <typeparam name="TValue">The type of channel value.</typeparam>
	internal abstract class PostRenderEffect<TValue> : Torverex.OldRenderEngine.Sequencer.Engine.PostRenderEffectImpl
	{
		private readonly object _syncRoot = new object();

		protected PostRenderEffect(Torverex.Content.Model.RuntimeContent owner, Torverex.Content.Model.ContentObjectType type, Guid id, object designTimeObjectIdentificator) : base(owner, type, id, designTimeObjectIdentificator)
		{ }

		protected abstract void ApplyMask(TValue[] values, float alpha);

		/// <summary>
		/// The sequencer supplies the channel manager for TValue, whose Key finds this type's
		/// values in the state; if no ChannelsValues&lt;TValue&gt; detail is found, nothing
		/// changes. The lock keeps two transforms of one effect from masking the same array at
		/// once.
		/// </summary>
		protected override void OnTransform(Torverex.OldRenderEngine.Sequencer.Engine.Sequencer sequencer, IStageState state, float alpha)
		{
			lock (this._syncRoot)
			{
				GenericChannelsManager<TValue> manager = sequencer.GetChannelManager<TValue>();
				ChannelsValues<TValue> channelValues = state.FindDetail(manager.Key) as ChannelsValues<TValue>;
				if (channelValues != null)
				{
					this.ApplyMask(channelValues.Values, alpha);
				}
			}
		}
	}
}
