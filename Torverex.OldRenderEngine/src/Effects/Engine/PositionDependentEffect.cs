using System;
using Torverex.Contracts.Internal.Utils;
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Effects.Engine
{
  /// <summary>
  /// Base for render effects that map their target positions themselves (the polygon and rectangle
  /// effects): new positions, a new size and the rendering into a buffer of the base reach the
  /// subclass as OnPositionsChanged, OnSizeChanged and RenderPrepared.
  /// </summary>
  internal abstract class PositionDependentEffect<TPositionType, TValueType> : RenderEffectImpl<TPositionType, TValueType>
  {
    protected PositionDependentEffect(RuntimeContent owner, ContentObjectType type,
      Guid id, IValueBufferManager<TValueType> bufferManager, object designTimeObjectIdentificator)
      : base(owner, type, id, bufferManager, designTimeObjectIdentificator)
    {
    }

    protected abstract void OnPositionsChanged(TPositionType[] positions);

    protected abstract void OnSizeChanged(TPositionType size);

    /// <summary>
    /// Fills the buffer for the channels from start on; false means nothing was rendered.
    /// </summary>
    protected abstract bool RenderPrepared(long time, long length, int start, IValueBuffer<TValueType> buffer);

    protected override void DoUpdateTargetPositions(TPositionType[] positions)
    {
      OnPositionsChanged(positions);
    }

    protected override void DoUpdateSize(TPositionType size)
    {
      OnSizeChanged(size);
    }

    protected override bool DoRender(long position, long length, int startChannel, IValueBuffer<TValueType> values)
    {
      return RenderPrepared(position, length, startChannel, values);
    }
  }
}
