/*
 * Composites source pixels onto destination pixels in place by giving an SRgbColor copy of the
 * destination the source's Saturation and mixing that copy back by source alpha. The raw R, G, B
 * of each pixel feed SRgbColor directly. Alpha is handled separately and composited at the end.
 * Instances are produced by the static Factory through its nested InstanceFactory, bound to
 * SaturationColorBlendMethod.Type.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects.BlendMethods;
using Torverex.Contracts.Internal.Utils;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.BlendMethods;

public sealed class SaturationColorBlendMethodImpl : RuntimeContentObject, IContentBlendMethod<ProPhotoColor>
{
    #region construction
    public 
        SaturationColorBlendMethodImpl(RuntimeContent owner, Guid id, object? designTimeObjectIdentificator)
        : base(owner, SaturationColorBlendMethod.Type, id, designTimeObjectIdentificator)
    {
    }

    /// <summary>Creates SaturationColorBlendMethodImpl instances.</summary>
    public static readonly ContentObjectFactory Factory = new InstanceFactory();

    private sealed class InstanceFactory : ContentObjectFactory
    {
        internal InstanceFactory()
            : base(SaturationColorBlendMethod.Type)
        {
        }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object? designTimeObjectIdentificator)
        {
            return new SaturationColorBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }
    #endregion

    #region IBlendMethod interface
    /// <summary>
    /// Arguments are validated before pinning: no nulls, and equal Length. The pointer loop then
    /// trusts Length and does no bounds checks.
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
                SRgbColor source = new(s->R, s->G, s->B);
                // The initializer assigns source's Saturation after destination is built. The R,
                // G, B read below come from destination after that assignment, while p keeps the
                // original pixel for the mix.
                SRgbColor destination = new(p->R, p->G, p->B)
                                       {
                                           Saturation = source.Saturation,
                                       };

                // sourceAlpha comes from the raw pixel, so the Saturation change never touches
                // alpha.
                var sourceAlpha = s->A;
                var destinationAlpha = 1 - sourceAlpha;

                // Linear mix per channel. With sA = 0.75, a channel of 0.4 after the change and
                // 0.8 before gives 0.3 + 0.2 = 0.5.
                p->R = destination.R * sourceAlpha + p->R * destinationAlpha;
                p->G = destination.G * sourceAlpha + p->G * destinationAlpha;
                p->B = destination.B * sourceAlpha + p->B * destinationAlpha;
                // Alpha composite: sA = 0 keeps the destination alpha unchanged.
                p->A = sourceAlpha + p->A * destinationAlpha;

                ++s;
                ++p;
            }
        }
    }
    #endregion
}
