/*
 * Applies one transform effect to a slice of shared channel values as a runnable task. Run gathers
 * the values addressed by channelIDs from start onward into a fresh buffer and runs the effect on
 * it. If opacity is not 1, it blends the result with an untouched copy of the input. It then
 * scatters the outcome back into channelValues through the same IDs.
 */
using System;
using Torverex.OldRenderEngine.Engine.Core;
using Torverex.OldRenderEngine.Sequencer.Engine;
using Torverex.Contracts.Internal.Utils;

namespace Torverex.OldRenderEngine.Effects.Engine.Sequencer
{
  internal class TransformTask<TPositionType, TValueType>: ITask
  {
    /// <summary>
    /// Maps slice index plus start to an index into channelValues, for both the gather and the
    /// scatter.
    /// </summary>
    private readonly int       [] _channelIDs;
    /// <summary>
    /// The task reads from and writes into this array directly, not into a copy.
    /// </summary>
    private readonly TValueType[] _channelValues;
    private readonly int _count;
    private readonly ITransformEffect<TPositionType, TValueType> _effect;
    private readonly long  _length;
    private readonly float _opacity;
    private readonly long  _position;
    private readonly SequenceItemImpl<TValueType> _sequenceItem;
    private readonly int _start;

    public TransformTask(SequenceItemImpl<TValueType> sequenceItem, ITransformEffect<TPositionType, TValueType> effect, long position, long length, int start, int count, TValueType[] channelValues, int[] channelIDs, float opacity)
    {
      _sequenceItem  = sequenceItem;
      _effect        = effect;
      _position      = position;
      _length        = length;
      _start         = start;
      _count         = count;
      _channelValues = channelValues;
      _channelIDs    = channelIDs;
      _opacity       = opacity;
    }

    public void Run()
    {
      if (_effect != null)
      {
        int    count         = _count;
        int    start         = _start;
        IValueBuffer<TValueType> inputBuffer  = _sequenceItem.BufferManager.AllocateBuffer(count);
        int [] channelIDs    = _channelIDs;
        TValueType[] channelValues = _channelValues;
        TValueType[] inputData     = inputBuffer.Data;
        for (int i = 0; i < count; i++)
          inputData[i] = channelValues[channelIDs[i + start]];

        IValueBuffer<TValueType> opacityBuffer = null;
        // Any opacity not exactly 1 needs a copy of the original values to blend against; at
        // opacity 1, the transformed values are used directly.
        if (Math.Abs(_opacity - 1.0f) > double.Epsilon)
        {
          opacityBuffer = _sequenceItem.BufferManager.AllocateBuffer(count);
          Array.Copy(inputBuffer.Data, opacityBuffer.Data, count);
        }

        IValueBuffer<TValueType> transformBuffer = _effect.Transform(_position, _length, _start, inputBuffer);
        // The effect has consumed its input, so the gather buffer is released here.
        inputBuffer.Release();
        if ((transformBuffer != null) && (Math.Abs(_opacity - 1.0f) > double.Epsilon))
        {
          // The copy of the original values is the background, so the blended result ends up in
          // opacityBuffer, which then takes the place of the transformed buffer.
          _sequenceItem.Blend(transformBuffer, opacityBuffer, _opacity);
          transformBuffer.Release();
          transformBuffer = opacityBuffer;
        }

        if (transformBuffer != null)
        {
          TValueType[] data = transformBuffer.Data;
          // Writes back to the same channel slots that were gathered, so channels outside this
          // slice are untouched.
          for (int i = 0; i < count; i++)
            channelValues[channelIDs[i + start]] = data[i];

          transformBuffer.Release();
        }
      }
    }
  }
}
