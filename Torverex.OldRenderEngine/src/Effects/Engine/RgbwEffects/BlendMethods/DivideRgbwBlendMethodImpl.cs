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
  /// Divides the rgbw colors.
  /// </summary>
  public class DivideRgbwBlendMethodImpl : RuntimeContentObject, IBlendMethod<RgbwColor>
  {
    /// <see cref="IRuntimeContentObject.Factory"/>
    public static readonly ContentObjectFactory Factory = new BlendMethodFactory();

    /// <summary>
    /// Initializes a new instance of the <see cref="DivideRgbwBlendMethodImpl"/> class.
    /// </summary>
    /// <param name="owner">The composition in which this object shall be contained in.</param>
    /// <param name="id">StableIdentifier of this object. This id shall be unique per runtime instance. If an invalid id (<see cref="Guid.Empty"/>) is
    /// passed, the object is assumed to be transient and an id will be created.</param>
    /// <param name="designTimeObjectIdentificator">This identificator targets to the userobject from designtime that was used to create this instance (can be null).</param>
    public DivideRgbwBlendMethodImpl(
      RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
      : base(owner, DivideRgbwBlendMethod.Type, id, designTimeObjectIdentificator)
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
              // Source alpha v weights the divided value and w = 1 - v keeps the old destination.
              var v = rgbwSrcBufferP->A;
              var w = 1 - v;

              var r = (*rgbwSrcBufferP).R;
              var g = (*rgbwSrcBufferP).G;
              var b = (*rgbwSrcBufferP).B;
              var donw = (*rgbwSrcBufferP).W;

              // Each ratio starts at 1 so a source or destination channel at or near zero
              // contributes 1 in place of a quotient.
              var divR = 1f;
              var divG = 1f;
              var divB = 1f;
              var divW = 1f;

              // Both the source and the destination channel are tested, and the quotient is
              // source over destination; with source 0.4 and destination 0.8 the ratio is 0.5.
              if (Math.Abs(r) > float.Epsilon && Math.Abs((*rgbwDstBufferP).R) > float.Epsilon)
              {
                divR = (*rgbwSrcBufferP).R / (*rgbwDstBufferP).R;
              }

              if (Math.Abs(g) > float.Epsilon && Math.Abs((*rgbwDstBufferP).G) > float.Epsilon)
              {
                divG = (*rgbwSrcBufferP).G / (*rgbwDstBufferP).G;
              }

              if (Math.Abs(b) > float.Epsilon && Math.Abs((*rgbwDstBufferP).B) > float.Epsilon)
              {
                divB = (*rgbwSrcBufferP).B / (*rgbwDstBufferP).B;
              }

              if (Math.Abs(donw) > float.Epsilon && Math.Abs((*rgbwDstBufferP).W) > float.Epsilon)
              {
                divW = (*rgbwSrcBufferP).W / (*rgbwDstBufferP).W;
              }

              (*rgbwDstBufferP).R = divR * v + (*rgbwDstBufferP).R * w;
              (*rgbwDstBufferP).G = divG * v + (*rgbwDstBufferP).G * w;
              (*rgbwDstBufferP).B = divB * v + (*rgbwDstBufferP).B * w;
              (*rgbwDstBufferP).W = divW * v + (*rgbwDstBufferP).W * w;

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
    /// Creates instances of this blend method for runtime content under the divide type.
    /// </summary>
    private sealed class BlendMethodFactory : ContentObjectFactory
    {
      internal BlendMethodFactory()
        : base(DivideRgbwBlendMethod.Type)
      {
      }

      public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
      {
        return new DivideRgbwBlendMethodImpl(owner, id, designTimeObjectIdentificator);
      }
    }
  }
}
