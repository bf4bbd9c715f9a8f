using System;
using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects.BlendMethods;
using Torverex.Contracts.Internal.Utils;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.BlendMethods;

/// <summary>
/// Darkens the destination by the source per channel (1 - (1 - d) / s, at least 0), faded in by
/// source alpha, and writes the result into the destination buffer.
/// </summary>
public sealed class ColorBurnColorBlendMethodImpl : RuntimeContentObject, IContentBlendMethod<ProPhotoColor>
{
    #region construction
    public ColorBurnColorBlendMethodImpl(RuntimeContent owner, Guid id, object? designTimeObjectIdentificator)
        : base(owner, ColorBurnColorBlendMethod.Type, id, designTimeObjectIdentificator)
    {
    }

    /// <summary>Creates ColorBurnColorBlendMethodImpl instances.</summary>
    public static readonly ContentObjectFactory Factory = new InstanceFactory();

    private sealed class InstanceFactory : ContentObjectFactory
    {
        internal InstanceFactory()
            : base(ColorBurnColorBlendMethod.Type)
        {
        }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object? designTimeObjectIdentificator)
        {
            return new ColorBurnColorBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }
    #endregion

    #region IBlendMethod interface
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
            // The loop length comes from the destination. The length check above makes it equal to
            // the source length.
            for (int i = 0, n = dstBuffer.Length; i < n; ++i)
            {
                var sourceAlpha = s->A;
                var destinationAlpha = 1f - sourceAlpha;

                p->R = (Burn(s->R, p->R)) * sourceAlpha + p->R * destinationAlpha;
                p->G = (Burn(s->G, p->G)) * sourceAlpha + p->G * destinationAlpha;
                p->B = (Burn(s->B, p->B)) * sourceAlpha + p->B * destinationAlpha;
                // Alpha composites as source over destination, so 0.5 over 0.5 gives 0.75.
                p->A = (destinationAlpha * p->A) + sourceAlpha;

                ++s;
                ++p;
            }
        }
    }
    #endregion

    private static float Burn(float s, float d)
    {
        if (s <= 0f)
            return 0f;
        return Math.Max(0f, 1f - (1f - d) / s);
    }
}
