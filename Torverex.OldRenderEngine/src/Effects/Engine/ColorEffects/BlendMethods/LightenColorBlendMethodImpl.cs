/*
 * Composites source pixels onto destination pixels in place, keeping the larger of each pair of
 * colour channels and weighting that choice by source alpha. Blend steps a pointer through each
 * buffer in lockstep and writes only the destination. The static Factory, through its nested
 * InstanceFactory bound to LightenColorBlendMethod.Type, is how instances get created.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects.BlendMethods;
using Torverex.Contracts.Internal.Utils;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.BlendMethods;

public sealed class LightenColorBlendMethodImpl : RuntimeContentObject, IContentBlendMethod<ProPhotoColor>
{
    #region construction
    public LightenColorBlendMethodImpl(RuntimeContent owner, Guid id, object? designTimeObjectIdentificator)
        : base(owner, LightenColorBlendMethod.Type, id, designTimeObjectIdentificator)
    {
    }

    /// <summary>Creates LightenColorBlendMethodImpl instances.</summary>
    public static readonly ContentObjectFactory Factory = new InstanceFactory();

    private sealed class InstanceFactory : ContentObjectFactory
    {
        internal InstanceFactory()
            : base(LightenColorBlendMethod.Type)
        {
        }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object? designTimeObjectIdentificator)
        {
            return new LightenColorBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }
    #endregion

    #region IBlendMethod interface
    /// <summary>
    /// The buffers must be non-null and of equal Length. The pointer loop assumes each Data holds
    /// that many pixels, and empty buffers are a no-op.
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

                // When the source channel is smaller, both terms use p and sum to p·(sA + 1 − sA),
                // so the channel keeps its value. Otherwise, including when the two are equal, the
                // channel moves toward the source by sA. For example, s = 0.9, p = 0.3, sA = 0.5
                // gives 0.45 + 0.15 = 0.6.
                p->R = s->R < p->R ? p->R * sourceAlpha + p->R * destinationAlpha : s->R * sourceAlpha + p->R * destinationAlpha;
                p->G = s->G < p->G ? p->G * sourceAlpha + p->G * destinationAlpha : s->G * sourceAlpha + p->G * destinationAlpha;
                p->B = s->B < p->B ? p->B * sourceAlpha + p->B * destinationAlpha : s->B * sourceAlpha + p->B * destinationAlpha;
                // Alpha always composes as sA + dA·(1 − sA), whichever branch the colour took.
                p->A = (destinationAlpha * p->A) + sourceAlpha;

                ++s;
                ++p;
            }
        }
    }
    #endregion
}
