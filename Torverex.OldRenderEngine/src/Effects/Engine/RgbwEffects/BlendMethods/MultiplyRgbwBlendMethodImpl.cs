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
  /// Multiplies the rgbw colors.
  /// </summary>
  public class MultiplyRgbwBlendMethodImpl : RuntimeContentObject, IBlendMethod<RgbwColor>
  {
    /// <see cref="IRuntimeContentObject.Factory"/>
    public static readonly ContentObjectFactory Factory = new BlendMethodFactory();

    /// <summary>
    /// Initializes a new instance of the <see cref="MultiplyRgbwBlendMethodImpl"/> class.
    /// </summary>
    /// <param name="owner">The composition in which this object shall be contained in.</param>
    /// <param name="id">StableIdentifier of this object. This id shall be unique per runtime instance. If an invalid id (<see cref="Guid.Empty"/>) is
    /// passed, the object is assumed to be transient and an id will be created.</param>
    /// <param name="designTimeObjectIdentificator">This identificator targets to the userobject from designtime that was used to create this instance (can be null).</param>
    public MultiplyRgbwBlendMethodImpl(
      RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
      : base(owner, MultiplyRgbwBlendMethod.Type, id, designTimeObjectIdentificator)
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
        fixed (RgbwColor* rgbwSrcBuffer = srcBuffer.Data)
        {
          fixed (RgbwColor* rgbwDstBuffer = dstBuffer.Data)
          {
            var rgbwSrcBufferP = rgbwSrcBuffer;
            var rgbwDstBufferP = rgbwDstBuffer;

            for (int i = 0, length = dstBuffer.Length; i < length; i++)
            {
              // Source alpha v weights the product and w = 1 - v keeps the old destination; source
              // 0.5 on destination 0.8 at v = 1 gives 0.4, at v = 0.5 gives 0.6.
              var v = rgbwSrcBufferP->A;
              var w = 1 - v;

              (*rgbwDstBufferP).R = (*rgbwSrcBufferP).R * (*rgbwDstBufferP).R * v + (*rgbwDstBufferP).R * w;
              (*rgbwDstBufferP).G = (*rgbwSrcBufferP).G * (*rgbwDstBufferP).G * v + (*rgbwDstBufferP).G * w;
              (*rgbwDstBufferP).B = (*rgbwSrcBufferP).B * (*rgbwDstBufferP).B * v + (*rgbwDstBufferP).B * w;
              (*rgbwDstBufferP).W = (*rgbwSrcBufferP).W * (*rgbwDstBufferP).W * v + (*rgbwDstBufferP).W * w;

              (*rgbwDstBufferP).A = w * (*rgbwDstBufferP).A + v;

              // Both cursors advance together so element i of the source always blends into
              // element i of the destination.
              rgbwSrcBufferP++;
              rgbwDstBufferP++;
            }
          }
        }
      }
    }

    /// <summary>
    /// Creates instances of this blend method for runtime content under the multiply type.
    /// </summary>
    private sealed class BlendMethodFactory : ContentObjectFactory
    {
      internal BlendMethodFactory()
        : base(MultiplyRgbwBlendMethod.Type)
      {
      }

      public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
      {
        return new MultiplyRgbwBlendMethodImpl(owner, id, designTimeObjectIdentificator);
      }
    }
  }
}
