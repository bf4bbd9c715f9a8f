using System;
using Torverex.Contracts.Internal.Utils;
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Effects.Engine
{
  /// <summary>
  /// Base for effects that fill each requested output buffer in one evaluation step; target
  /// positions arrive as the active effectors and the target size as the view port scale.
  /// </summary>
  internal abstract class SimpleEvaluatedEffect<TPositionType, TValueType> : RenderEffectImpl<TPositionType, TValueType>
  {
    protected SimpleEvaluatedEffect(RuntimeContent owner, ContentObjectType type,
      Guid id, IValueBufferManager<TValueType> bufferManager, object designTimeObjectIdentificator)
      : base(owner, type, id, bufferManager, designTimeObjectIdentificator)
    {
    }

    /// <summary>
    /// Fills output with the values of the channels starting at startChannel; returns false when
    /// nothing was rendered.
    /// </summary>
    protected abstract bool EvaluateNextColorBuffer(long time, long length, int startChannel, IValueBuffer<TValueType> output);

    protected virtual void OnActiveEffectors(TPositionType[] effectors)
    {
    }

    protected virtual void OnViewPortScaleChanged(TPositionType newValue)
    {
    }

    protected sealed override bool DoRender(long position, long length, int startChannel, IValueBuffer<TValueType> values)
    {
      return EvaluateNextColorBuffer(position, length, startChannel, values);
    }

    protected sealed override void DoUpdateTargetPositions(TPositionType[] positions)
    {
      OnActiveEffectors(positions);
    }

    protected sealed override void DoUpdateSize(TPositionType size)
    {
      OnViewPortScaleChanged(size);
    }
  }
}
