namespace Torverex.OldRenderEngine.Effects.Engine.RgbwEffects.BlendMethods
{
  #region Using directives

  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using Torverex.Content.Model;
  using Torverex.Content.Model.RgbwEffects.BlendMethods;
  using Torverex.Contracts.Internal.Utils;
  using Torverex.Scripting.Compatibility;

  #endregion

  /// <summary>
  /// Handles lighten.
  /// </summary>
  public sealed class LightenRgbwBlendMethodImpl : RuntimeContentObject, IBlendMethod<RgbwColor>
  {
    /// <see cref="IRuntimeContentObject.Factory"/>
    public static readonly ContentObjectFactory Factory = new BlendMethodFactory();

    /// <summary>
    /// Initializes a new instance of the <see cref="LightenRgbwBlendMethodImpl"/> class.
    /// </summary>
    /// <param name="owner">The composition in which this object shall be contained in.</param>
    /// <param name="id">StableIdentifier of this object. This id shall be unique per runtime instance. If an invalid id (<see cref="Guid.Empty"/>) is
    /// passed, the object is assumed to be transient and an id will be created.</param>
    /// <param name="designTimeObjectIdentificator">This identificator targets to the userobject from designtime that was used to create this instance (can be null).</param>
    public LightenRgbwBlendMethodImpl(
      RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
      : base(owner, LightenRgbwBlendMethod.Type, id, designTimeObjectIdentificator)
    {
    }

    /// <see cref="IBlendMethod{T}.Blend"/>
    public unsafe void Blend(IValueBuffer<RgbwColor> srcBuffer, IValueBuffer<RgbwColor> dstBuffer)
    {
      if (srcBuffer == null)
      {
        throw new ArgumentNullException(nameof(srcBuffer));
      }
      if (dstBuffer == null)
      {
        throw new ArgumentNullException(nameof(dstBuffer));
      }
      if (srcBuffer.Length != dstBuffer.Length)
      {
        throw new ArgumentException("Buffer sizes need to be equal");
      }

      unsafe
      {
        fixed (RgbwColor* rgbSrcBuffer = srcBuffer.Data)
        {
          fixed (RgbwColor* rgbDstBuffer = dstBuffer.Data)
          {
            var rgbSrcBufferP = rgbSrcBuffer;
            var rgbDstBufferP = rgbDstBuffer;

            for (int i = 0, length = dstBuffer.Length; i < length; i++)
            {
              // Source alpha v weights the lighter channel and w = 1 - v keeps the old
              // destination.
              var v = rgbSrcBufferP->A;
              var w = 1 - v;

              // When the destination is already brighter both terms use it, so v + w = 1 leaves it
              // unchanged; otherwise the source is mixed in by v, and equal values take the source
              // branch.
              rgbDstBufferP->R = rgbSrcBufferP->R < rgbDstBufferP->R ? rgbDstBufferP->R * v + rgbDstBufferP->R * w : rgbSrcBufferP->R * v + rgbDstBufferP->R * w;
              rgbDstBufferP->G = rgbSrcBufferP->G < rgbDstBufferP->G ? rgbDstBufferP->G * v + rgbDstBufferP->G * w : rgbSrcBufferP->G * v + rgbDstBufferP->G * w;
              rgbDstBufferP->B = rgbSrcBufferP->B < rgbDstBufferP->B ? rgbDstBufferP->B * v + rgbDstBufferP->B * w : rgbSrcBufferP->B * v + rgbDstBufferP->B * w;
              rgbDstBufferP->W = rgbSrcBufferP->W < rgbDstBufferP->W ? rgbDstBufferP->W * v + rgbDstBufferP->W * w : rgbSrcBufferP->W * v + rgbDstBufferP->W * w;

              // Alpha accumulates as v plus the remaining share of the old alpha.
              rgbDstBufferP->A = w * rgbDstBufferP->A + v;

              rgbSrcBufferP++;
              rgbDstBufferP++;
            }
          }
        }
      }
    }

    /// <summary>
    /// Creates instances of this blend method for runtime content under the lighten type.
    /// </summary>
    private sealed class BlendMethodFactory : ContentObjectFactory
    {
      internal BlendMethodFactory()
        : base(LightenRgbwBlendMethod.Type)
      {
      }

      public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
      {
        return new LightenRgbwBlendMethodImpl(owner, id, designTimeObjectIdentificator);
      }
    }
  }
}
