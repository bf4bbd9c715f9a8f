/*
 * Builds and defines the RgbwColor item of a 3D sequencer. One factory holds a task pool, buffer
 * manager, threading flag and pair of size limits, and gives that same set, plus the fixed model
 * type, to each item it creates. The item inherits its channel-group handling and adds only Blend,
 * which hands both buffers to RgbwColor.Blend.
 */
using System;

using Torverex.Content.Model.Sequencer;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Utils;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.OldRenderEngine.Engine.Core;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.Sequencer
{
	/// <summary>
	/// Factory for <see cref="Torverex.Content.Model.Sequencer.RgbwEffect3DSequenceItem"/> objects.
	/// </summary>
	public sealed class RgbwEffect3DSequenceItemFactory : Torverex.Content.Model.ContentObjectFactory
	{
		// managers
		private readonly IValueBufferManager<RgbwColor> _intensityBufferManager;

		/// <summary>
		/// Kept only for forwarding, so all items from this factory share one pool and one buffer
		/// manager.
		/// </summary>
		private readonly bool _extendedMultiThreading;
		private readonly int _minBufferSize;
		private readonly int _maxBufferSize;
		private readonly TaskPool _pool;

		/// <summary>
		/// Creates a new <see cref="RgbwEffect3DSequenceItemFactory" /> instance.
		/// </summary>
		/// <param name="pool">The task pool to servize.</param>
		/// <param name="bufferManager">The buffer manager.</param>
		/// <param name="extendedMultiThreading">Whether to enable extended multithreading or not.</param>
		/// <param name="minBufferSize">The absolut minimum buffer size.</param>
		/// <param name="maxBufferSize">The maximum buffer size.</param>
		public RgbwEffect3DSequenceItemFactory(TaskPool pool, IValueBufferManager<RgbwColor> bufferManager, bool extendedMultiThreading, int minBufferSize, int maxBufferSize) : base(Torverex.Content.Model.Sequencer.RgbwEffect3DSequenceItem.Type)
		{
			this._intensityBufferManager = bufferManager;
			this._extendedMultiThreading = extendedMultiThreading;
			this._minBufferSize = minBufferSize;
			this._maxBufferSize = maxBufferSize;
			this._pool = pool;
		}

		public override Torverex.Content.Model.RuntimeContentObject CreateInstance(Torverex.Content.Model.RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
		{
			// Every instance carries the model's fixed Type regardless of owner.
			return new RgbwEffect3DSequenceItem(owner, Torverex.Content.Model.Sequencer.RgbwEffect3DSequenceItem.Type, id, this._intensityBufferManager, this._pool, this._extendedMultiThreading, this._minBufferSize, this._maxBufferSize, designTimeObjectIdentificator);
		}
	}

	/// <summary>
	/// Rgbw effect item of a 3D sequencer.
	/// </summary>
	internal sealed class RgbwEffect3DSequenceItem : ChannelGroupEffect3DSequenceItemImpl<RgbwColor>
	{
		public RgbwEffect3DSequenceItem(Torverex.Content.Model.RuntimeContent owner, Torverex.Content.Model.ContentObjectType type, Guid id, IValueBufferManager<RgbwColor> intensityBufferManager, TaskPool pool, bool extendedMultiThreading, int minBufferSize, int maxBufferSize, object designTimeObjectIdentificator) : base(owner, type, id, intensityBufferManager, pool, extendedMultiThreading, minBufferSize, maxBufferSize, designTimeObjectIdentificator)
		{ }

		public override void Blend(IValueBuffer<RgbwColor> target, IValueBuffer<RgbwColor> source, float blend)
		{
			// Source goes to RgbwColor.Blend first and target second, over the target's full
			// length, which is the reverse of this method's parameter order. SequencingEffectTask
			// calls this with its effect output as target and the saved original as source and
			// then uses source as the result.
			RgbwColor.Blend(source.Data, target.Data, blend, 0, target.Length);
		}
	}
}
