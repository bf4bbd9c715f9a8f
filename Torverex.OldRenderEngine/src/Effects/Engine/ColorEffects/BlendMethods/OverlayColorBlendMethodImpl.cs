/*
 * Composites source pixels onto destination pixels in place with a single branchless per-channel
 * formula that is driven mostly by the destination value, then weights it by source alpha. Blend
 * pins both buffers and steps paired pointers once per pixel, writing only the destination. The
 * static Factory, via its nested InstanceFactory tied to OverlayColorBlendMethod.Type, creates
 * instances.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects.BlendMethods;
using Torverex.Contracts.Internal.Utils;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.BlendMethods;

public sealed class OverlayColorBlendMethodImpl : RuntimeContentObject, IContentBlendMethod<ProPhotoColor>
{
    #region construction
    public OverlayColorBlendMethodImpl(RuntimeContent owner, Guid id, object? designTimeObjectIdentificator)
        : base(owner, OverlayColorBlendMethod.Type, id, designTimeObjectIdentificator)
    {
    }

    /// <summary>Creates OverlayColorBlendMethodImpl instances.</summary>
    public static readonly ContentObjectFactory Factory = new InstanceFactory();

    private sealed class InstanceFactory : ContentObjectFactory
    {
        internal InstanceFactory()
            : base(OverlayColorBlendMethod.Type)
        {
        }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object? designTimeObjectIdentificator)
        {
            return new OverlayColorBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }
    #endregion

    #region IBlendMethod interface
    /// <summary>
    /// Both buffers must be non-null and equal in Length. The unchecked loop relies on each Data
    /// holding that many pixels.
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

                // The blended channel is p·(p + 2s·(1 − p)). For p = 0.5 and s = 0.5, it gives
                // 0.5·(0.5 + 0.5) = 0.5. For p = 0.5 and s = 1, it gives 0.75. When s = 0, it
                // reduces to p². That value is then weighted by sA against p.
                p->R = p->R * (p->R + (2f * s->R) * (1f - p->R)) * sourceAlpha + p->R * destinationAlpha;
                p->G = p->G * (p->G + (2f * s->G) * (1f - p->G)) * sourceAlpha + p->G * destinationAlpha;
                p->B = p->B * (p->B + (2f * s->B) * (1f - p->B)) * sourceAlpha + p->B * destinationAlpha;
                // Alpha composite: sA = 0.5 over dA = 0 gives 0.5.
                p->A = (destinationAlpha * p->A) + sourceAlpha;

                ++s;
                ++p;
            }
        }
    }
    #endregion
}
