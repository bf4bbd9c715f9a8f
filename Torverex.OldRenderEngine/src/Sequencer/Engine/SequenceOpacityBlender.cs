/*
 * Coordinates per-update compositing of sequences onto shared channel values. PrepareStage sizes
 * and zeroes a result buffer to match the channel count found in the stage state. For each active
 * sequence, PrepareRender saves the current channel values into that buffer and clears them, and
 * BlendResult merges whatever the channel values then hold over the saved copy at the sequence's
 * opacity. FinishUpdateStage releases the buffer. The calls must come in that order, and the
 * shared channel count is reset to zero at the end, which makes the middle calls do nothing until
 * the next PrepareStage.
 */
using Torverex.Contracts.Internal.Engine;
using Torverex.Contracts.Internal.Utils;
using Torverex.OldRenderEngine.Engine.Channels;

namespace Torverex.OldRenderEngine.Sequencer.Engine
{
	internal abstract class SequenceOpacityBlender
	{
		#region Construction and Destruction

		protected SequenceOpacityBlender()
		{
		}

		#endregion

		#region Public Methods

		public abstract void PrepareStage(Sequencer sequencer, IStageState state);

		public abstract void PrepareRender(Sequencer sequencer, IStageState state, SequenceImpl sequence);

		public abstract void BlendResult(Sequencer sequencer, IStageState state, SequenceImpl sequence);

		public abstract void FinishUpdateStage(Sequencer sequencer, IStageState state);

		#endregion
	}

	internal abstract class SequenceOpacityBlender<TValueType> : SequenceOpacityBlender
	{
		#region Instance Fields

		/// <summary>
		/// Serializes access to the result buffer and the channel values during each step.
		/// </summary>
		private readonly object _accessLock = new object();
		private readonly IValueBufferManager<TValueType> _bufferManager;

		private IValueBuffer<TValueType> _resultBuffer;
		private int _channelCount;

		#endregion

		#region Construction and Destruction

		protected SequenceOpacityBlender(IValueBufferManager<TValueType> bufferManager)
		{
			_bufferManager = bufferManager;
		}

		#endregion

		#region Public Methods

		public override void PrepareStage(Sequencer sequencer, IStageState state)
		{
			lock (_accessLock) {
				var channelManager = sequencer.GetChannelManager<TValueType>();
				var channelValues = state.FindDetail(channelManager.Key) as ChannelsValues<TValueType>;

				// Without a channel value detail for this type, no buffer is allocated and the
				// channel count keeps its previous value.
				if (channelValues != null) {
					_channelCount = channelValues.Values.Length;
					_bufferManager.BufferLength = _channelCount;
					_resultBuffer = _bufferManager.AllocateBuffer(_channelCount);

					if (_channelCount > 0) {
						var values = _resultBuffer.Data;

						for (var c = 0; c < _channelCount; c++) {
							values[c] = default(TValueType);
						}
					}
				}
			}
		}

		public override void PrepareRender(Sequencer sequencer, IStageState state, SequenceImpl sequence)
		{
			// Inactive sequences, and stages with no channels, skip both the save and the clear.
			if (sequence.IsActive && _channelCount > 0) {
				lock (_accessLock) {
					var channelManager = sequencer.GetChannelManager<TValueType>();
					var channelValues = state.FindDetail(channelManager.Key) as ChannelsValues<TValueType>;

					if (channelValues != null) {
						CopyToResult(_resultBuffer, channelValues, _channelCount);
						ClearSequenceBuffer(channelValues);
					}
				}
			}
		}

		public override void BlendResult(Sequencer sequencer, IStageState state, SequenceImpl sequence)
		{
			if (sequence.IsActive && _channelCount > 0) {
				lock (_accessLock) {
					var channelManager = sequencer.GetChannelManager<TValueType>();
					var channelValues = state.FindDetail(channelManager.Key) as ChannelsValues<TValueType>;

					if (channelValues != null) {
						// Opacity is divided by 100, so 50 becomes 0.5.
						MergeResult(_resultBuffer, channelValues, sequence.Opacity / 100.0f);
					}
				}
			}
		}

		public override void FinishUpdateStage(Sequencer sequencer, IStageState state)
		{
			if (_channelCount > 0) {
				lock (_accessLock) {
					_resultBuffer.Release();
				}

				// Reset to zero so later calls skip their work until PrepareStage allocates a new
				// buffer.
				_channelCount = 0;
			}
		}

		public void ClearSequenceBuffer(ChannelsValues<TValueType> channelValues)
		{
			var colors = channelValues.Values;
			for (int c = 0; c < colors.Length; c++) {
				colors[c]	= default(TValueType);
			}
		}

		#endregion

		#region Protected Methods

		protected abstract void MergeResult(IValueBuffer<TValueType> resultBuffer, ChannelsValues<TValueType> channelValues, float opacity);

		protected abstract void CopyToResult(IValueBuffer<TValueType> resultBuffer, ChannelsValues<TValueType> channelValues, int channelCount);
	
		#endregion
	}
}
