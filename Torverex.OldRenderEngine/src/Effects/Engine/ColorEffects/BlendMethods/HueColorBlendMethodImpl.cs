/*
 * Walks paired source and destination pixels in place, turning the RGB part of each into SRgbColor
 * values and letting CopyHue form the blended colour. Alpha never enters SRgbColor: it is read
 * from the source and used only for the final weighting and the alpha composite. Instances are
 * made by the static Factory through its nested InstanceFactory, which is tied to
 * HueColorBlendMethod.Type.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects.BlendMethods;
using Torverex.Contracts.Internal.Utils;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.BlendMethods;

/// <summary>
/// Mixes a colour built by SRgbColor.CopyHue from the destination and source channels into the
/// destination pixel, weighted by source alpha.
/// </summary>
public sealed class HueColorBlendMethodImpl : RuntimeContentObject, IContentBlendMethod<ProPhotoColor>
{
    #region construction
    public HueColorBlendMethodImpl(RuntimeContent owner, Guid id, object? designTimeObjectIdentificator)
        : base(owner, HueColorBlendMethod.Type, id, designTimeObjectIdentificator)
    {
    }

    /// <summary>Creates HueColorBlendMethodImpl instances.</summary>
    public static readonly ContentObjectFactory Factory = new InstanceFactory();

    private sealed class InstanceFactory : ContentObjectFactory
    {
        internal InstanceFactory()
            : base(HueColorBlendMethod.Type)
        {
        }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object? designTimeObjectIdentificator)
        {
            return new HueColorBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }
    #endregion

    #region IBlendMethod interface
    /// <summary>
    /// The source and destination buffers must be non-null and equal in Length. The loop trusts
    /// that Length and does no bounds checks on Data. An empty pair of buffers does nothing.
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
                // Both colours are rebuilt for every pixel straight from the raw R, G, B values,
                // with no conversion step in this code.
                SRgbColor source = new(s->R, s->G, s->B);
                SRgbColor destination = new(p->R, p->G, p->B);
                // The blend reads destination's channels after this call, so it relies on CopyHue
                // to change destination. p still holds the original pixel for the mix below.
                destination.CopyHue(source);

                var sourceAlpha = s->A;
                var destinationAlpha = 1 - sourceAlpha;

                // The mix is linear. With sourceAlpha 0.25, a channel of 0.8 after CopyHue and 0.4
                // before gives 0.8·0.25 + 0.4·0.75 = 0.5.
                p->R = destination.R * sourceAlpha + p->R * destinationAlpha;
                p->G = destination.G * sourceAlpha + p->G * destinationAlpha;
                p->B = destination.B * sourceAlpha + p->B * destinationAlpha;
                // Standard alpha composite: sA = 1 forces the result to 1, and sA = 0 keeps the
                // destination alpha.
                p->A = sourceAlpha + p->A * destinationAlpha;

                ++s;
                ++p;
            }
        }
    }
    #endregion
}
