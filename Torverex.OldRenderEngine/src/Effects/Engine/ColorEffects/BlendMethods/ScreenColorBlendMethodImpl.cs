/*
 * Composites source pixels onto destination pixels in place with a per-channel screen formula, 1 −
 * (1 − s)(1 − p), weighted by source alpha. Blend reads only the source and writes only the
 * destination, pixel by pixel, through pinned pointers. The static Factory, through its nested
 * InstanceFactory bound to ScreenColorBlendMethod.Type, creates instances.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects.BlendMethods;
using Torverex.Contracts.Internal.Utils;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.BlendMethods;

public sealed class ScreenColorBlendMethodImpl : RuntimeContentObject, IContentBlendMethod<ProPhotoColor>
{
    #region construction
    public ScreenColorBlendMethodImpl(RuntimeContent owner, Guid id, object? designTimeObjectIdentificator)
        : base(owner, ScreenColorBlendMethod.Type, id, designTimeObjectIdentificator)
    {
    }

    /// <summary>Creates ScreenColorBlendMethodImpl instances.</summary>
    public static readonly ContentObjectFactory Factory = new InstanceFactory();

    private sealed class InstanceFactory : ContentObjectFactory
    {
        internal InstanceFactory()
            : base(ScreenColorBlendMethod.Type)
        {
        }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object? designTimeObjectIdentificator)
        {
            return new ScreenColorBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }
    #endregion

    #region IBlendMethod interface
    /// <summary>
    /// Both buffers must be non-null and the same Length. The pointer walk assumes each Data holds
    /// Length pixels, and an empty pair is a no-op.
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

                // For inputs in 0..1, the screen value never falls below either input. For s = 0.5
                // and p = 0.5, it gives 0.75. s = 0 keeps p, and s = 1 gives 1. The value is then
                // weighted by sA against p.
                p->R = (1 - (1 - s->R) * (1 - p->R)) * sourceAlpha + p->R * destinationAlpha;
                p->G = (1 - (1 - s->G) * (1 - p->G)) * sourceAlpha + p->G * destinationAlpha;
                p->B = (1 - (1 - s->B) * (1 - p->B)) * sourceAlpha + p->B * destinationAlpha;
                // Alpha composite: sA = 0.5 over dA = 0.5 gives 0.75.
                p->A = (destinationAlpha * p->A) + sourceAlpha;

                ++s;
                ++p;
            }
        }
    }
    #endregion
}
