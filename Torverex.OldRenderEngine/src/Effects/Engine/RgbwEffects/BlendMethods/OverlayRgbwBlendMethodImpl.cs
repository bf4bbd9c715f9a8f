namespace Torverex.OldRenderEngine.Effects.Engine.RgbwEffects.BlendMethods
{
  #region Using directives

  using System;
  using System.Runtime.CompilerServices;
  using Torverex.Content.Model;
  using Torverex.Content.Model.RgbwEffects.BlendMethods;
  using Torverex.Contracts.Internal.Utils;
  using Torverex.Scripting.Compatibility;

  #endregion

  /// <summary>
  /// Handles overlay
  /// </summary>
  public sealed class OverlayRgbwBlendMethodImpl : RuntimeContentObject, IBlendMethod<RgbwColor>
  {
    /// <see cref="IRuntimeContentObject.Factory"/>
    public static readonly ContentObjectFactory Factory = new BlendMethodFactory();

    /// <summary>
    /// Initializes a new instance of the <see cref="OverlayRgbwBlendMethodImpl"/> class.
    /// </summary>
    /// <param name="owner">The composition in which this object shall be contained in.</param>
    /// <param name="id">StableIdentifier of this object. This id shall be unique per runtime instance. If an invalid id (<see cref="Guid.Empty"/>) is
    /// passed, the object is assumed to be transient and an id will be created.</param>
    /// <param name="designTimeObjectIdentificator">This identificator targets to the userobject from designtime that was used to create this instance (can be null).</param>
    public OverlayRgbwBlendMethodImpl(
      RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
      : base(owner, OverlayRgbwBlendMethod.Type, id, designTimeObjectIdentificator)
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
              // Source alpha v weights the overlay result and w = 1 - v keeps the old destination.
              var v = rgbSrcBufferP->A;
              var w = 1 - v;

              // The overlay term is d * (d + 2s(1 - d)); destination 0.5 and source 0.5 give 0.5 *
              // 1.0 = 0.5, destination 0 always gives 0.
              rgbDstBufferP->R = rgbDstBufferP->R * (rgbDstBufferP->R + 2 * rgbSrcBufferP->R * (1 - rgbDstBufferP->R)) * v + rgbDstBufferP->R * w;
              rgbDstBufferP->G = rgbDstBufferP->G * (rgbDstBufferP->G + 2 * rgbSrcBufferP->G * (1 - rgbDstBufferP->G)) * v + rgbDstBufferP->G * w;
              rgbDstBufferP->B = rgbDstBufferP->B * (rgbDstBufferP->B + 2 * rgbSrcBufferP->B * (1 - rgbDstBufferP->B)) * v + rgbDstBufferP->B * w;
              rgbDstBufferP->W = rgbDstBufferP->W * (rgbDstBufferP->W + 2 * rgbSrcBufferP->W * (1 - rgbDstBufferP->W)) * v + rgbDstBufferP->W * w;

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
    /// Creates instances of this blend method for runtime content under the overlay type.
    /// </summary>
    private sealed class BlendMethodFactory : ContentObjectFactory
    {
      internal BlendMethodFactory()
        : base(OverlayRgbwBlendMethod.Type)
      {
      }

      public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
      {
        return new OverlayRgbwBlendMethodImpl(owner, id, designTimeObjectIdentificator);
      }
    }
  }
}
