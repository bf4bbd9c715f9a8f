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
  /// Diff rgbw blend-method.
  /// </summary>
  public sealed class DifferenceRgbwBlendMethodImpl : RuntimeContentObject, IBlendMethod<RgbwColor>
  {
    /// <see cref="IRuntimeContentObject.Factory"/>
    public static readonly ContentObjectFactory Factory = new BlendMethodFactory();

    /// <summary>
    /// Initializes a new instance of the <see cref="DifferenceRgbwBlendMethodImpl"/> class.
    /// </summary>
    /// <param name="owner">The composition in which this object shall be contained in.</param>
    /// <param name="id">StableIdentifier of this object. This id shall be unique per runtime instance. If an invalid id (<see cref="Guid.Empty"/>) is
    /// passed, the object is assumed to be transient and an id will be created.</param>
    /// <param name="designTimeObjectIdentificator">This identificator targets to the userobject from designtime that was used to create this instance (can be null).</param>
    public DifferenceRgbwBlendMethodImpl(
      RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
      : base(owner, DifferenceRgbwBlendMethod.Type, id, designTimeObjectIdentificator)
    {
    }

    /// <see cref="IBlendMethod{T}.Blend"/>
    public unsafe void Blend(IValueBuffer<RgbwColor> srcBuffer, IValueBuffer<RgbwColor> dstBuffer)
    {
      // Both buffers are walked in step, so each must be present and of equal length before any
      // pointer is pinned; a shorter source would be read past its end.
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
        // Pinning keeps the garbage collector from moving either array while raw pointers walk it;
        // both stay fixed for the whole loop.
        fixed (RgbwColor* rgbSrcBuffer = srcBuffer.Data)
        {
          fixed (RgbwColor* rgbDstBuffer = dstBuffer.Data)
          {
            // Separate cursors are advanced so the pinned base pointers stay untouched for the
            // fixed statements.
            var rgbSrcBufferP = rgbSrcBuffer;
            var rgbDstBufferP = rgbDstBuffer;

            for (int i = 0, length = dstBuffer.Length; i < length; i++)
            {
              // Source alpha v weights the blended value and w = 1 - v keeps the old destination;
              // with v = 0.25 a channel gets a quarter of the blend and three quarters of its old
              // value.
              var v = rgbSrcBufferP->A;
              var w = 1 - v;

              // The difference is taken before the destination is overwritten, so both operands
              // are the unblended inputs; destination 0.8 and source 0.3 give 0.5.
              var diffR = Math.Abs(rgbDstBufferP->R - rgbSrcBufferP->R);
              var diffG = Math.Abs(rgbDstBufferP->G - rgbSrcBufferP->G);
              var diffB = Math.Abs(rgbDstBufferP->B - rgbSrcBufferP->B);
              var diffW = Math.Abs(rgbDstBufferP->W - rgbSrcBufferP->W);

              rgbDstBufferP->R = diffR * v + rgbDstBufferP->R * w;
              rgbDstBufferP->G = diffG * v + rgbDstBufferP->G * w;
              rgbDstBufferP->B = diffB * v + rgbDstBufferP->B * w;
              rgbDstBufferP->W = diffW * v + rgbDstBufferP->W * w;

              // Alpha accumulates as v plus the remaining share of the old alpha, so an opaque
              // source gives 1 and a transparent one leaves alpha unchanged.
              rgbDstBufferP->A = w * rgbDstBufferP->A + v;

              rgbSrcBufferP++;
              rgbDstBufferP++;
            }
          }
        }
      }
    }

    /// <summary>
    /// Creates instances of this blend method for runtime content under the difference type.
    /// </summary>
    private sealed class BlendMethodFactory : ContentObjectFactory
    {
      internal BlendMethodFactory()
        : base(DifferenceRgbwBlendMethod.Type)
      {
      }

      public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
      {
        return new DifferenceRgbwBlendMethodImpl(owner, id, designTimeObjectIdentificator);
      }
    }
  }
}
