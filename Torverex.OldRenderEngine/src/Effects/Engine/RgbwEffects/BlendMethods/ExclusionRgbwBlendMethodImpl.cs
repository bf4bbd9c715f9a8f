namespace Torverex.OldRenderEngine.Effects.Engine.RgbwEffects.BlendMethods
{
  #region Using directives

  using System;
  using Torverex.Content.Model;
  using Torverex.Content.Model.RgbwEffects.BlendMethods;
  using Torverex.Contracts.Internal.Utils;
  using Torverex.Scripting.Compatibility;

  #endregion

  /// <summary>
  /// Handles exclusion.
  /// </summary>
  public sealed class ExclusionRgbwBlendMethodImpl : RuntimeContentObject, IBlendMethod<RgbwColor>
  {
    /// <see cref="IRuntimeContentObject.Factory"/>
    public static readonly ContentObjectFactory Factory = new BlendMethodFactory();

    /// <summary>
    /// Initializes a new instance of the <see cref="ExclusionRgbwBlendMethodImpl"/> class.
    /// </summary>
    /// <param name="owner">The composition in which this object shall be contained in.</param>
    /// <param name="id">StableIdentifier of this object. This id shall be unique per runtime instance. If an invalid id (<see cref="Guid.Empty"/>) is
    /// passed, the object is assumed to be transient and an id will be created.</param>
    /// <param name="designTimeObjectIdentificator">This identificator targets to the userobject from designtime that was used to create this instance (can be null).</param>
    public ExclusionRgbwBlendMethodImpl(
      RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
      : base(owner, ExclusionRgbwBlendMethod.Type, id, designTimeObjectIdentificator)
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
              // Source alpha v weights the exclusion result and w = 1 - v keeps the old
              // destination.
              var v = rgbSrcBufferP->A;
              var w = 1 - v;

              // Exclusion is s + d - 2sd; source 0.5 and destination 0.5 give 0.5, source 1 and
              // destination 1 give 0.
              var exR = rgbSrcBufferP->R + rgbDstBufferP->R - 2 * rgbSrcBufferP->R * rgbDstBufferP->R;
              var exG = rgbSrcBufferP->G + rgbDstBufferP->G - 2 * rgbSrcBufferP->G * rgbDstBufferP->G;
              var exB = rgbSrcBufferP->B + rgbDstBufferP->B - 2 * rgbSrcBufferP->B * rgbDstBufferP->B;
              var exW = rgbSrcBufferP->W + rgbDstBufferP->W - 2 * rgbSrcBufferP->W * rgbDstBufferP->W;

              // Each channel is written only after its exclusion value was taken from the
              // unblended destination.
              rgbDstBufferP->R = exR * v + rgbDstBufferP->R * w;
              rgbDstBufferP->G = exG * v + rgbDstBufferP->G * w;
              rgbDstBufferP->B = exB * v + rgbDstBufferP->B * w;
              rgbDstBufferP->W = exW * v + rgbDstBufferP->W * w;

              // Alpha accumulates as v plus the remaining share of the old alpha.
              rgbDstBufferP->A = v + rgbDstBufferP->A * w;

              rgbSrcBufferP++;
              rgbDstBufferP++;
            }
          }
        }
      }
    }

    /// <summary>
    /// Creates instances of this blend method for runtime content under the exclusion type.
    /// </summary>
    private sealed class BlendMethodFactory : ContentObjectFactory
    {
      internal BlendMethodFactory()
        : base(ExclusionRgbwBlendMethod.Type)
      {
      }

      public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
      {
        return new ExclusionRgbwBlendMethodImpl(owner, id, designTimeObjectIdentificator);
      }
    }
  }
}
