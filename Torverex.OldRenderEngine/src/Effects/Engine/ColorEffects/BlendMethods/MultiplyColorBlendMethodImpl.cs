/*
 * Composites source pixels onto destination pixels in place by multiplying each colour channel
 * pair and weighting the product by source alpha. Blend walks both buffers with pointers and
 * writes only the destination. New instances are created by the static Factory through its nested
 * InstanceFactory, keyed to MultiplyColorBlendMethod.Type.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects.BlendMethods;
using Torverex.Contracts.Internal.Utils;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.BlendMethods;

public class MultiplyColorBlendMethodImpl : RuntimeContentObject, IContentBlendMethod<ProPhotoColor>
{
    #region construction
    public MultiplyColorBlendMethodImpl(RuntimeContent owner, Guid id, object? designTimeObjectIdentificator)
        : base(owner, MultiplyColorBlendMethod.Type, id, designTimeObjectIdentificator)
    {
    }

    /// <summary>Creates MultiplyColorBlendMethodImpl instances.</summary>
    public static readonly ContentObjectFactory Factory = new InstanceFactory();

    private sealed class InstanceFactory : ContentObjectFactory
    {
        internal InstanceFactory()
            : base(MultiplyColorBlendMethod.Type)
        {
        }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object? designTimeObjectIdentificator)
        {
            return new MultiplyColorBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }
    #endregion

    #region IBlendMethod interface
    /// <summary>
    /// The buffers must be non-null and of equal Length, and each Data must hold that many pixels
    /// for the unchecked pointer walk.
    /// </summary>
    public unsafe void Blend(IValueBuffer<ProPhotoColor> srcBuffer, IValueBuffer<ProPhotoColor> dstBuffer)
    {
        if (srcBuffer == null)
            throw new ArgumentNullException(nameof(srcBuffer));
        if (dstBuffer == null)
            throw new ArgumentNullException(nameof(dstBuffer));

        if (srcBuffer.Length != dstBuffer.Length)
            throw new ArgumentException("Source and destination buffer must have the same length");

        fixed (ProPhotoColor* src = srcBuffer.Data)
        fixed (ProPhotoColor* dst = dstBuffer.Data)
        {
            var s = src;
            var p = dst;
            for (int i = 0, n = dstBuffer.Length; i < n; ++i)
            {
                var sourceAlpha = s->A;
                var destinationAlpha = 1f - sourceAlpha;

                // The product s·p is mixed against p by sA. For s = 0.5, p = 0.8 and sA = 0.5, the
                // result is 0.2 + 0.4 = 0.6. With sA = 1 it would be 0.4, and with sA = 0 it stays
                // 0.8.
                p->R = s->R * p->R * sourceAlpha + p->R * destinationAlpha;
                p->G = s->G * p->G * sourceAlpha + p->G * destinationAlpha;
                p->B = s->B * p->B * sourceAlpha + p->B * destinationAlpha;
                // The alpha composite does not depend on the colour formula. For sA = 0.25 over dA
                // = 0.4, it gives 0.3 + 0.25 = 0.55.
                p->A = (destinationAlpha * p->A) + sourceAlpha;

                ++s;
                ++p;
            }
        }
    }
    #endregion
}
