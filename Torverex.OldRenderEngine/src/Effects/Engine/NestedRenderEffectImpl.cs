/*
 * Base for render effects that fill a fresh buffer themselves: Render allocates a buffer of
 * channelCount values from the manager and lets the subclass DoRender fill it.
 */
using System;
using Torverex.Base.Utils;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Utils;

namespace Torverex.OldRenderEngine.Effects.Engine
{
	internal abstract class NestedRenderEffectImpl<TPositionType, TValueType> : NestedPositionDependentEffectImpl<TPositionType>, IRenderEffect<TPositionType, TValueType>, IPositionDependentEffect<TPositionType>, IEffect, IRuntimeContentObject
	{
		private readonly ValueBufferManager<TValueType> _bufferManager;

		/// <summary>
		/// Returns false when nothing was rendered, in which case the caller gets null.
		/// </summary>
		protected abstract bool DoRender(long position, long length, int startChannel, IValueBuffer<TValueType> values);

		protected NestedRenderEffectImpl(RuntimeContent owner, ContentObjectType type, Guid id, ValueBufferManager<TValueType> bufferManager, string effectPropertyName, object designTimeObjectIdentificator) : base(owner, type, id, effectPropertyName, designTimeObjectIdentificator)
		{
			// The manager is checked up front because every Render call allocates from it.
			if (bufferManager == null)
			{
				throw new ArgumentNullException("bufferManager");
			}
			_bufferManager = bufferManager;
		}

		public IValueBuffer<TValueType> Render(long position, long length, int startChannel, int channelCount)
		{
			IValueBuffer<TValueType> valueBuffer = _bufferManager.AllocateBuffer(channelCount);
			if (DoRender(position, length, startChannel, valueBuffer))
			{
				return valueBuffer;
			}
			// On failure the buffer is released, so Render hands out a buffer only when it returns
			// one. A null result leaves the layer loop in LayeredEffectImpl with nothing to pass
			// on, and BlendedEffect skips blending.
			valueBuffer.Release();
			return null;
		}

		Torverex.Content.Model.ContentObjectType IEffect.Type
		{
			get
			{
				return Type;
			}
		}
	}
}
