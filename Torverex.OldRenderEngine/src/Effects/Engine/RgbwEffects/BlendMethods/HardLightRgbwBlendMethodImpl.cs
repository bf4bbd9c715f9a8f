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
  /// Handles HardLight
  /// </summary>
  public sealed class HardLightRgbwBlendMethodImpl : RuntimeContentObject, IBlendMethod<RgbwColor>
  {
    /// <see cref="IRuntimeContentObject.Factory"/>
    public static readonly ContentObjectFactory Factory = new BlendMethodFactory();

    /// <summary>
    /// Initializes a new instance of the <see cref="HardLightRgbwBlendMethodImpl"/> class.
    /// </summary>
    /// <param name="owner">The composition in which this object shall be contained in.</param>
    /// <param name="id">StableIdentifier of this object. This id shall be unique per runtime instance. If an invalid id (<see cref="Guid.Empty"/>) is
    /// passed, the object is assumed to be transient and an id will be created.</param>
    /// <param name="designTimeObjectIdentificator">This identificator targets to the userobject from designtime that was used to create this instance (can be null).</param>
    public HardLightRgbwBlendMethodImpl(
      RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
      : base(owner, HardLightRgbwBlendMethod.Type, id, designTimeObjectIdentificator)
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
              // Source alpha v weights the hard-light result and w = 1 - v keeps the old
              // destination.
              var v = rgbSrcBufferP->A;
              var w = 1 - v;

              // At or below 0.5 the source multiplies the destination doubled, above it screens;
              // source 0.25 on destination 0.8 gives 0.4, source 0.75 on destination 0.8 gives 1 -
              // 0.5 * 0.2 = 0.9, each then mixed by v.
              rgbDstBufferP->R = rgbSrcBufferP->R <= 0.5f ? (rgbSrcBufferP->R * rgbDstBufferP->R * v * 2 + rgbDstBufferP->R * w) : (1 - (2 - rgbSrcBufferP->R * 2) * (1 - rgbDstBufferP->R)) * v + rgbDstBufferP->R * w;
              rgbDstBufferP->G = rgbSrcBufferP->G <= 0.5f ? (rgbSrcBufferP->G * rgbDstBufferP->G * v * 2 + rgbDstBufferP->G * w) : (1 - (2 - rgbSrcBufferP->G * 2) * (1 - rgbDstBufferP->G)) * v + rgbDstBufferP->G * w;
              rgbDstBufferP->B = rgbSrcBufferP->B <= 0.5f ? (rgbSrcBufferP->B * rgbDstBufferP->B * v * 2 + rgbDstBufferP->B * w) : (1 - (2 - rgbSrcBufferP->B * 2) * (1 - rgbDstBufferP->B)) * v + rgbDstBufferP->B * w;
              rgbDstBufferP->W = rgbSrcBufferP->W <= 0.5f ? (rgbSrcBufferP->W * rgbDstBufferP->W * v * 2 + rgbDstBufferP->W * w) : (1 - (2 - rgbSrcBufferP->W * 2) * (1 - rgbDstBufferP->W)) * v + rgbDstBufferP->W * w;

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
    /// Creates instances of this blend method for runtime content under the hard light type.
    /// </summary>
    private sealed class BlendMethodFactory : ContentObjectFactory
    {
      internal BlendMethodFactory()
        : base(HardLightRgbwBlendMethod.Type)
      {
      }

      public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
      {
        return new HardLightRgbwBlendMethodImpl(owner, id, designTimeObjectIdentificator);
      }
    }
  }
}
