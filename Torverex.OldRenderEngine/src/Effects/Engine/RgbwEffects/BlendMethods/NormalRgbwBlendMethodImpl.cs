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
  /// Normal blend method
  /// </summary>
  public class NormalRgbwBlendMethodImpl : RuntimeContentObject, IBlendMethod<RgbwColor>
  {
    /// <see cref="IRuntimeContentObject.Factory"/>
    public static readonly ContentObjectFactory Factory = new BlendMethodFactory();

    /// <summary>
    /// Initializes a new instance of the <see cref="NormalRgbwBlendMethodImpl"/> class.
    /// </summary>
    /// <param name="owner">The composition in which this object shall be contained in.</param>
    /// <param name="id">StableIdentifier of this object. This id shall be unique per runtime instance. If an invalid id (<see cref="Guid.Empty"/>) is
    /// passed, the object is assumed to be transient and an id will be created.</param>
    /// <param name="designTimeObjectIdentificator">This identificator targets to the userobject from designtime that was used to create this instance (can be null).</param>
    public NormalRgbwBlendMethodImpl(
      RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
      : base(owner, NormalRgbwBlendMethod.Type, id, designTimeObjectIdentificator)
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
              // Source alpha v is the share taken from the source and w = 1 - v the share kept
              // from the destination.
              var v = rgbSrcBufferP->A;
              var w = 1 - v;

              // Plain linear mix; source 1.0 over destination 0.2 at v = 0.5 gives 0.6.
              rgbDstBufferP->R = rgbSrcBufferP->R * v + w * rgbDstBufferP->R;
              rgbDstBufferP->G = rgbSrcBufferP->G * v + w * rgbDstBufferP->G;
              rgbDstBufferP->B = rgbSrcBufferP->B * v + w * rgbDstBufferP->B;
              rgbDstBufferP->W = rgbSrcBufferP->W * v + w * rgbDstBufferP->W;

              // Alpha accumulates as v plus the remaining share of the old alpha, so it never
              // drops below the source alpha for inputs in 0 to 1.
              rgbDstBufferP->A = v + w * rgbDstBufferP->A;

              rgbSrcBufferP++;
              rgbDstBufferP++;
            }
          }
        }
      }
    }

    /// <summary>
    /// Creates instances of this blend method for runtime content under the normal type.
    /// </summary>
    private sealed class BlendMethodFactory : ContentObjectFactory
    {
      internal BlendMethodFactory()
        : base(NormalRgbwBlendMethod.Type)
      {
      }

      public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
      {
        return new NormalRgbwBlendMethodImpl(owner, id, designTimeObjectIdentificator);
      }
    }
  }
}
