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
  /// Handles burn
  /// </summary>
  public sealed class RgbwBurnBlendMethodImpl : RuntimeContentObject, IBlendMethod<RgbwColor>
  {
    /// <see cref="IRuntimeContentObject.Factory"/>
    public static readonly ContentObjectFactory Factory = new BlendMethodFactory();

    /// <summary>
    /// Initializes a new instance of the <see cref="RgbwBurnBlendMethodImpl"/> class.
    /// </summary>
    /// <param name="owner">The composition in which this object shall be contained in.</param>
    /// <param name="id">StableIdentifier of this object. This id shall be unique per runtime instance. If an invalid id (<see cref="Guid.Empty"/>) is
    /// passed, the object is assumed to be transient and an id will be created.</param>
    /// <param name="designTimeObjectIdentificator">This identificator targets to the userobject from designtime that was used to create this instance (can be null).</param>
    public RgbwBurnBlendMethodImpl(
      RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
      : base(owner, RgbwBurnBlendMethod.Type, id, designTimeObjectIdentificator)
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
              // Source alpha v weights the burn result and w = 1 - v keeps the old destination.
              var v = rgbSrcBufferP->A;
              var w = 1 - v;

              // Each ratio defaults to 0, which is the result for a source channel of zero or less
              // and whenever the quotient reaches 1.
              var invertRatioR = 0.0f;
              var invertRatioG = 0.0f;
              var invertRatioB = 0.0f;
              var invertRatioW = 0.0f;
              // The positive check keeps the division from running on a zero source channel.
              if (rgbSrcBufferP->R > 0)
              {
                // Burn is 1 - (1 - d) / s; destination 0.8 and source 0.5 give 1 - 0.4 = 0.6,
                // destination 0.2 and source 0.5 give a quotient of 1.6 so the ratio stays 0.
                var tmpR = (1 - rgbDstBufferP->R) / rgbSrcBufferP->R;
                if (tmpR < 1)
                {
                  invertRatioR = 1 - tmpR;
                }
              }
              if (rgbSrcBufferP->G > 0)
              {
                var tmpG = (1 - rgbDstBufferP->G) / rgbSrcBufferP->G;
                if (tmpG < 1)
                {
                  invertRatioG = 1 - tmpG;
                }
              }
              if (rgbSrcBufferP->B > 0)
              {
                var tmpB = (1 - rgbDstBufferP->B) / rgbSrcBufferP->B;
                if (tmpB < 1)
                {
                  invertRatioB = 1 - tmpB;
                }
              }
              if (rgbSrcBufferP->W > 0)
              {
                var tmpW = (1 - rgbDstBufferP->W) / rgbSrcBufferP->W;
                if (tmpW < 1)
                {
                  invertRatioW = 1 - tmpW;
                }
              }

              // Each channel is written only after its ratio was taken from the unblended
              // destination.
              rgbDstBufferP->R = invertRatioR * v + rgbDstBufferP->R * w;
              rgbDstBufferP->G = invertRatioG * v + rgbDstBufferP->G * w;
              rgbDstBufferP->B = invertRatioB * v + rgbDstBufferP->B * w;
              rgbDstBufferP->W = invertRatioW * v + rgbDstBufferP->W * w;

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
    /// Creates instances of this blend method for runtime content under the burn type.
    /// </summary>
    private sealed class BlendMethodFactory : ContentObjectFactory
    {
      internal BlendMethodFactory()
        : base(RgbwBurnBlendMethod.Type)
      {
      }

      public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
      {
        return new RgbwBurnBlendMethodImpl(owner, id, designTimeObjectIdentificator);
      }
    }
  }
}
