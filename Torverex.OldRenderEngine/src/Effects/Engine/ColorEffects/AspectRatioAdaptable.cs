using System;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Utils;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects
{
  /// <summary>
  /// Render effect base of the effects that adapt a source picture to the target area
  /// (the model's <c>AspectRatioAdaptable</c>): <see cref="RenderEffectImpl{TPositionType, TValueType}"/>
  /// with the target positions handed over as <see cref="OnSrcPtsChanged"/>, the target size as
  /// <see cref="OnTargetDestPtsRatiosChanged"/> and rendering as <see cref="RedefineCompatible"/>.
  /// </summary>
  internal abstract class AspectRatioAdaptable<TPositionType, TValueType> : RenderEffectImpl<TPositionType, TValueType>
  {
    protected AspectRatioAdaptable(RuntimeContent owner, ContentObjectType type, Guid id, IValueBufferManager<TValueType> bufferManager, object designTimeObjectIdentificator)
      : base(owner, type, id, bufferManager, designTimeObjectIdentificator)
    {
    }

    protected abstract void OnSrcPtsChanged(TPositionType[] value);

    protected abstract void OnTargetDestPtsRatiosChanged(TPositionType value);

    protected abstract bool RedefineCompatible(long time, long length, int frameBufferIndex, IValueBuffer<TValueType> buffer);

    protected sealed override void DoUpdateTargetPositions(TPositionType[] positions)
    {
      OnSrcPtsChanged(positions);
    }

    protected sealed override void DoUpdateSize(TPositionType size)
    {
      OnTargetDestPtsRatiosChanged(size);
    }

    protected sealed override bool DoRender(long position, long length, int startChannel, IValueBuffer<TValueType> values)
    {
      return RedefineCompatible(position, length, startChannel, values);
    }

    /// <summary>
    /// The gamma table of <paramref name="steps"/> entries (see CreateGammaTable).
    /// </summary>
    protected static float[] GetGammaTable(double gamma, int steps)
    {
      return CreateGammaTable(gamma, steps);
    }

    /// <summary>
    /// The gamma-corrected value (see GetGammaCorrectedValue).
    /// </summary>
    protected float GetGamma(ref float[] gammaTable, float value, double gamma)
    {
      return GetGammaCorrectedValue(ref gammaTable, value, gamma);
    }
  }
}
