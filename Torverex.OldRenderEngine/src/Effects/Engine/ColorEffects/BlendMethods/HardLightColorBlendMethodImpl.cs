/*
 * Composites a source pixel buffer onto a destination buffer in place using a per-channel
 * hard-light formula, then mixes each result with the old destination value by the source alpha.
 * Blend reads only the source and writes only the destination, moving one pixel at a time with
 * paired pointers. Instances are created through the static Factory, whose nested InstanceFactory
 * is bound to HardLightColorBlendMethod.Type and calls the public constructor.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects.BlendMethods;
using Torverex.Contracts.Internal.Utils;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.BlendMethods;

public sealed class HardLightColorBlendMethodImpl : RuntimeContentObject, IContentBlendMethod<ProPhotoColor>
{
    #region construction
    public HardLightColorBlendMethodImpl(RuntimeContent owner, Guid id, object? designTimeObjectIdentificator)
        : base(owner, HardLightColorBlendMethod.Type, id, designTimeObjectIdentificator)
    {
    }

    /// <summary>Creates HardLightColorBlendMethodImpl instances.</summary>
    public static readonly ContentObjectFactory Factory = new InstanceFactory();

    private sealed class InstanceFactory : ContentObjectFactory
    {
        internal InstanceFactory()
            : base(HardLightColorBlendMethod.Type)
        {
        }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object? designTimeObjectIdentificator)
        {
            return new HardLightColorBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }
    #endregion

    #region IBlendMethod interface
    /// <summary>
    /// Both buffers must have the same Length, which is checked below. The pointer walk does no
    /// bounds checks, so each Data must hold at least Length pixels. A pair of empty buffers leaves
    /// the loop unrun and the destination untouched.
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

                // The source channel picks the branch. At or below 0.5 it multiplies, 2·s·d. Above
                // 0.5 it screens, 1 − (2 − 2s)(1 − d). For s = 0.25, d = 0.5 the blend is 0.25;
                // for s = 0.75, d = 0.5 it is 0.75. Either value is then weighted by sourceAlpha
                // against the unchanged destination.
                p->R = s->R <= 0.5f
                           ? s->R * p->R * sourceAlpha * 2f + p->R * destinationAlpha
                           : (1f - (2f - s->R * 2f) * (1f - p->R)) * sourceAlpha + p->R * destinationAlpha;
                p->G = s->G <= 0.5f
                           ? s->G * p->G * sourceAlpha * 2f + p->G * destinationAlpha
                           : (1f - (2f - s->G * 2f) * (1f - p->G)) * sourceAlpha + p->G * destinationAlpha;
                p->B = s->B <= 0.5f
                           ? s->B * p->B * sourceAlpha * 2f + p->B * destinationAlpha
                           : (1f - (2f - s->B * 2f) * (1f - p->B)) * sourceAlpha + p->B * destinationAlpha;
                // Alpha composes as sA + dA·(1 − sA), so sA = 0.5 over dA = 0.5 gives 0.75. The
                // result is not clamped.
                p->A = (destinationAlpha * p->A) + sourceAlpha;

                ++s;
                ++p;
            }
        }
    }
    #endregion
}
