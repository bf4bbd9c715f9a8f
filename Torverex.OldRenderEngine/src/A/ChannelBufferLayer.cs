/*
 * Saves a stage's channel values into a private buffer when an active sequence begins, then clears
 * the live values so the sequence renders from defaults. When the sequence ends, the subclass
 * blends the live values over the saved ones at the sequence opacity. Initialize sizes and
 * allocates the buffer from the stage's channel count, BeginSequence and EndSequence pairs use it,
 * and Cleanup releases it. All buffer work runs under one lock.
 */
using Torverex.Contracts.Internal.Engine;
using Torverex.Contracts.Internal.Utils;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.OldRenderEngine.Sequencer.Engine;

namespace A
{
  internal abstract class ChannelBufferLayer<T> : SequenceLayerHandler
  {
    private readonly IValueBufferManager<T> bufferManager;
    private readonly object syncRoot;
    private IValueBuffer<T> buffer;
    /// <summary>
    /// Zero or less means no buffer is in use, and BeginSequence, EndSequence and Cleanup then
    /// return at once.
    /// </summary>
    private int channelCount;

    protected abstract void Blend(IValueBuffer<T> buffer, ChannelsValues<T> values, float opacity);

    protected abstract void Copy(IValueBuffer<T> buffer, ChannelsValues<T> values, int count);

    protected ChannelBufferLayer(IValueBufferManager<T> manager)
    {
      syncRoot = new object();
      bufferManager = manager;
    }

    public override void Initialize(Sequencer sequencer, IStageState state)
    {
      lock (syncRoot)
      {
        GenericChannelsManager<T> channelManager = sequencer.GetChannelManager<T>();
        ChannelsValues<T> channelsValues = state.FindDetail(channelManager.Key) as ChannelsValues<T>;
        if (channelsValues == null)
          return;
        channelCount = channelsValues.Values.Length;
        bufferManager.BufferLength = channelCount;
        // The manager length is set before allocating, so the buffer matches the current channel
        // count.
        buffer = bufferManager.AllocateBuffer(channelCount);
        if (channelCount <= 0)
          return;
        T[] data = buffer.Data;
        for (int index = 0; index < channelCount; ++index)
          data[index] = default (T);
      }
    }

    public override void BeginSequence(Sequencer sequencer, IStageState state, SequenceImpl sequence)
    {
      if (!sequence.IsActive || channelCount <= 0)
        return;
      lock (syncRoot)
      {
        GenericChannelsManager<T> channelManager = sequencer.GetChannelManager<T>();
        ChannelsValues<T> channelsValues = state.FindDetail(channelManager.Key) as ChannelsValues<T>;
        if (channelsValues == null)
          return;
        // Copy comes before clearing because the saved values are what Blend later mixes back in.
        Copy(buffer, channelsValues, channelCount);
        ClearValues(channelsValues);
      }
    }

    public override void EndSequence(Sequencer sequencer, IStageState state, SequenceImpl sequence)
    {
      if (!sequence.IsActive || channelCount <= 0)
        return;
      lock (syncRoot)
      {
        GenericChannelsManager<T> channelManager = sequencer.GetChannelManager<T>();
        ChannelsValues<T> channelsValues = state.FindDetail(channelManager.Key) as ChannelsValues<T>;
        if (channelsValues == null)
          return;
        // Sequence opacity is divided by 100, so an opacity of 50 reaches Blend as 0.5f.
        Blend(buffer, channelsValues, sequence.Opacity / 100f);
      }
    }

    public override void Cleanup(Sequencer sequencer, IStageState state)
    {
      if (channelCount <= 0)
        return;
      lock (syncRoot)
        buffer.Release();
      // Resetting the count makes a repeated Cleanup return early instead of releasing again.
      channelCount = 0;
    }

    public void ClearValues(ChannelsValues<T> channelsValues)
    {
      T[] values = channelsValues.Values;
      for (int index = 0; index < values.Length; ++index)
        values[index] = default (T);
    }
  }
}
