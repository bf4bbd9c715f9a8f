/*
 * Fills a whole intensity buffer with one value. That value is interpolated linearly between a
 * start and a stop intensity by how far position lies within length. Target positions and size
 * don't change the result, so their updates do nothing.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.IntensityEffects.Effects;
using Torverex.Contracts.Internal.Utils;
using Torverex.Scripting.Compatibility;
using log4net;

namespace Torverex.OldRenderEngine.Effects.Engine.IntensityEffects.Effects
{
    /// <summary>
    /// Implements the effect for the realization of an intensity gradient.
    /// </summary>
    internal sealed class FadeIntensityEffectImpl<TPositionType> : RenderEffectImpl<TPositionType, HdrIntensity>
    {
        internal FadeIntensityEffectImpl(RuntimeContent owner, ContentObjectType type, Guid id, IValueBufferManager<HdrIntensity> buffer, object designTimeObjectIdentificator)
            : base(owner, type, id, buffer, designTimeObjectIdentificator)
        {
        }

        protected override unsafe bool DoRender(long position, long length, int start, IValueBuffer<HdrIntensity> resultBuffer)
        {
            var from = GetPropertyValue<HdrIntensity, HdrIntensity>(FadeIntensityEffect.PropertyStartintensity);
            var to = GetPropertyValue<HdrIntensity, HdrIntensity>(FadeIntensityEffect.PropertyStopintensity);
            // Casting position to double before dividing avoids integer division, which would give
            // 0 for every position below length. Example: from I 0, to I 1, position 250 and
            // length 1000 give I 0.25.
            var value = new HdrIntensity(from.I + (float)((double)position / length * (to.I - from.I)),
                                       from.A + (float)((double)position / length * (to.A - from.A)));
            // The value is computed once per call and copied into every entry of the buffer.
            fixed (HdrIntensity* s = resultBuffer.Data)
            {
                for (var i = 0; i < resultBuffer.Length; ++i)
                    s[i] = value;
            }
            return true;
        }

        protected override void DoUpdateSize(TPositionType size)
        {
            //NOOP
        }

        protected override void DoUpdateTargetPositions(TPositionType[] positions)
        {
            //NOOP
        }
    }
}
