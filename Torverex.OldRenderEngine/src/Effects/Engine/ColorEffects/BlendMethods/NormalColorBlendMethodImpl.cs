/*
 * Composites source pixels over destination pixels in place by plain linear interpolation of every
 * channel toward the source, controlled by source alpha. Blend checks its arguments, pins both
 * buffers and advances one pointer per buffer for each pixel. Instances come from the static
 * Factory, whose nested InstanceFactory is bound to NormalColorBlendMethod.Type.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects.BlendMethods;
using Torverex.Contracts.Internal.Utils;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.BlendMethods;

public class NormalColorBlendMethodImpl : RuntimeContentObject, IContentBlendMethod<ProPhotoColor>
{
    #region construction
    public NormalColorBlendMethodImpl(RuntimeContent owner, Guid id, object? designTimeObjectIdentificator)
        : base(owner, NormalColorBlendMethod.Type, id, designTimeObjectIdentificator)
    {
    }

    /// <summary>Creates NormalColorBlendMethodImpl instances.</summary>
    public static readonly ContentObjectFactory Factory = new InstanceFactory();

    private sealed class InstanceFactory : ContentObjectFactory
    {
        internal InstanceFactory()
            : base(NormalColorBlendMethod.Type)
        {
        }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object? designTimeObjectIdentificator)
        {
            return new NormalColorBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }
    #endregion

    #region IBlendMethod interface
    /// <summary>
    /// Null and unequal-Length buffers throw. Otherwise, Length pixels are processed with no bounds
    /// checks, and an empty pair does nothing.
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

                // Interpolation from destination toward source by sA. For s = 1, p = 0.2 and sA =
                // 0.25, the result is 0.25 + 0.15 = 0.4. sA = 1 copies the source, and sA = 0
                // leaves the pixel as it was.
                p->R = s->R * sourceAlpha + destinationAlpha * p->R;
                p->G = s->G * sourceAlpha + destinationAlpha * p->G;
                p->B = s->B * sourceAlpha + destinationAlpha * p->B;
                // Alpha uses the same composite as the colour channels, but with the source term
                // fixed at 1. So sA = 1 gives an alpha of 1 regardless of the destination.
                p->A = sourceAlpha + destinationAlpha * p->A;

                ++s;
                ++p;
            }
        }
    }
    #endregion
}
