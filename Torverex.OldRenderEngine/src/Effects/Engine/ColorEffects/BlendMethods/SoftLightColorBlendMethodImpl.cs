/*
 * Composites source pixels onto destination pixels in place with a per-channel soft-light formula.
 * A dark source channel darkens the destination, and a light one brightens it toward a curve w.
 * All three blended sums are computed from the untouched destination before any write, then each
 * is weighted by source alpha. Instances come from the static Factory through its nested
 * InstanceFactory, bound to SoftLightColorBlendMethod.Type.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects.BlendMethods;
using Torverex.Contracts.Internal.Utils;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.BlendMethods;

public sealed class SoftLightColorBlendMethodImpl : RuntimeContentObject, IContentBlendMethod<ProPhotoColor>
{
    #region construction
    public SoftLightColorBlendMethodImpl(RuntimeContent owner, Guid id, object? designTimeObjectIdentificator)
        : base(owner, SoftLightColorBlendMethod.Type, id, designTimeObjectIdentificator)
    {
    }

    /// <summary>Creates SoftLightColorBlendMethodImpl instances.</summary>
    public static readonly ContentObjectFactory Factory = new InstanceFactory();

    private sealed class InstanceFactory : ContentObjectFactory
    {
        internal InstanceFactory()
            : base(SoftLightColorBlendMethod.Type)
        {
        }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object? designTimeObjectIdentificator)
        {
            return new SoftLightColorBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }
    #endregion

    #region IBlendMethod interface
    /// <summary>
    /// Null and unequal-Length buffers throw before pinning. Otherwise exactly Length pixels are
    /// processed with no bounds checks, and an empty pair does nothing.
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

                // w is shared by the three channels, but it is assigned in the light-source branch
                // right before each use, so no value carries over from one channel to the next.
                float redSum, greenSum, blueSum, w;
                // A source at or below 0.5 computes p − (1 − 2s)·p·(1 − p). For s = 0.25 and p =
                // 0.5, that is 0.5 − 0.5·0.5·0.5 = 0.375. s = 0.5 leaves p unchanged.
                if (s->R <= 0.5f)
                    redSum = p->R - (1f - 2f * s->R) * p->R * (1f - p->R);
                else
                {
                    // For a light source, w is a cubic in p up to 0.25 and √p above it. Both give
                    // 0.5 at p = 0.25, so w has no jump there. Math.Sqrt only ever receives values
                    // above 0.25.
                    if (p->R <= 0.25f)
                        w = ((16f * p->R - 12f) * p->R + 4f) * p->R;
                    else
                        w = (float)Math.Sqrt(p->R);

                    // Moves p toward w by a factor of 2s − 1. For s = 0.75 and p = 0.64, w = 0.8
                    // and the sum is 0.64 + 0.5·0.16 = 0.72.
                    redSum = p->R + (2f * s->R - 1f) * (w - p->R);
                }

                // Same steps as for red. The int literal 1 promotes to float, so the result
                // matches the red formula.
                if (s->G <= 0.5f)
                    greenSum = p->G - (1f - (2f * s->G)) * p->G * (1 - p->G);
                else
                {
                    if (p->G <= 0.25f)
                        w = ((16f * p->G - 12f) * p->G + 4f) * p->G;
                    else
                        w = (float)Math.Sqrt(p->G);

                    greenSum = p->G + (2f * s->G - 1f) * (w - p->G);
                }

                if (s->B <= 0.5f)
                    blueSum = p->B - (1f - (2f * s->B)) * p->B * (1 - p->B);
                else
                {
                    if (p->B <= 0.25f)
                        w = ((16f * p->B - 12f) * p->B + 4f) * p->B;
                    else
                        w = (float)Math.Sqrt(p->B);

                    blueSum = p->B + (2f * s->B - 1f) * (w - p->B);
                }

                // Writes happen only after all three sums are done, so each sum used the original
                // channel values. Each is mixed with p by sA.
                p->R = redSum * sourceAlpha + p->R * destinationAlpha;
                p->G = greenSum * sourceAlpha + p->G * destinationAlpha;
                p->B = blueSum * sourceAlpha + p->B * destinationAlpha;
                // Alpha composite: sA = 1 gives an alpha of 1 whatever the destination held.
                p->A = sourceAlpha + p->A * destinationAlpha;

                ++s;
                ++p;
            }
        }
    }
    #endregion
}
