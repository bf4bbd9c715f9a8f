/*
 * Builds and defines the HdrIntensity item of a 2D sequencer. The factory holds one task pool,
 * buffer manager, threading flag and pair of size limits, and passes that same set to every item
 * it creates, together with the fixed model type. The item inherits its channel-group behavior and
 * supplies only Blend, a per-element linear mix of intensity and alpha that writes into the source
 * buffer.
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
	/// Factory for <see cref="Torverex.Content.Model.Sequencer.IntensityEffect2DSequenceItem"/> objects.
	/// </summary>
	public sealed class IntensityEffect2DSequenceItemFactory : Torverex.Content.Model.ContentObjectFactory
	{
		// managers
		private readonly IValueBufferManager<HdrIntensity> _intensityBufferManager;

		/// <summary>
		/// Kept only to be forwarded to each created item's constructor.
		/// </summary>
		private readonly bool _extendedMultiThreading;
		private readonly int _minBufferSize;
		private readonly int _maxBufferSize;
		private readonly TaskPool _pool;

		/// <summary>
		/// Creates a new <see cref="IntensityEffect2DSequenceItemFactory" /> instance.
		/// </summary>
		/// <param name="pool">The task pool to servize.</param>
		/// <param name="bufferManager">The buffer manager.</param>
		/// <param name="extendedMultiThreading">Whether to enable extended multithreading or not.</param>
		/// <param name="minBufferSize">The absolut minimum buffer size.</param>
		/// <param name="maxBufferSize">The maximum buffer size.</param>
		public IntensityEffect2DSequenceItemFactory(TaskPool pool, IValueBufferManager<HdrIntensity> bufferManager, bool extendedMultiThreading, int minBufferSize, int maxBufferSize) : base(Torverex.Content.Model.Sequencer.IntensityEffect2DSequenceItem.Type)
		{
			this._intensityBufferManager = bufferManager;
			this._extendedMultiThreading = extendedMultiThreading;
			this._minBufferSize = minBufferSize;
			this._maxBufferSize = maxBufferSize;
			this._pool = pool;
		}

		/// <summary>
		/// Every instance gets the model's fixed Type regardless of owner, and all instances share
		/// one pool and one buffer manager.
		/// </summary>
		public override Torverex.Content.Model.RuntimeContentObject CreateInstance(Torverex.Content.Model.RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
		{
			return new IntensityEffect2DSequenceItem(owner, Torverex.Content.Model.Sequencer.IntensityEffect2DSequenceItem.Type, id, this._intensityBufferManager, this._pool, this._extendedMultiThreading, this._minBufferSize, this._maxBufferSize, designTimeObjectIdentificator);
		}
	}

	/// <summary>
	/// Intensity effect item of a 2D sequencer.
	/// </summary>
	internal sealed class IntensityEffect2DSequenceItem : ChannelGroupEffect2DSequenceItemImpl<HdrIntensity>
	{
		public IntensityEffect2DSequenceItem(Torverex.Content.Model.RuntimeContent owner, Torverex.Content.Model.ContentObjectType type, Guid id, IValueBufferManager<HdrIntensity> intensityBufferManager, TaskPool pool, bool extendedMultiThreading, int minBufferSize, int maxBufferSize, object designTimeObjectIdentificator) : base(owner, type, id, intensityBufferManager, pool, extendedMultiThreading, minBufferSize, maxBufferSize, designTimeObjectIdentificator)
		{ }

		/// <summary>
		/// Mixes target into source in place as source = target * blend + source * (1 - blend), so
		/// blend 1 copies target and blend 0 leaves source unchanged. For example, blend 0.25 with
		/// target I 0.8 and source I 0.4 gives 0.2 + 0.3 = 0.5. SequencingEffectTask calls this
		/// with the effect output as target and the saved original as source, then uses source as
		/// its result. Pointer access skips bounds checks, so source.Data must hold at least
		/// target.Length items.
		/// </summary>
		public override unsafe void Blend(IValueBuffer<HdrIntensity> target, IValueBuffer<HdrIntensity> source, float blend)
		{
			float inverblend = 1.0f -blend;
			int length = target.Length;
			fixed (HdrIntensity* psource = source.Data, ptarget = target.Data)
			{
				for (int i = 0; i < length; i++)
				{
					psource[i].I = ptarget[i].I * blend + psource[i].I * inverblend;
					psource[i].A = ptarget[i].A * blend + psource[i].A * inverblend;
				}
			}
		}
	}
}
