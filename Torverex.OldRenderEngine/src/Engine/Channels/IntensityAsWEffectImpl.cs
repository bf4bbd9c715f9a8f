/*
 * Turns the output of the intensity effect prepared by the HBE base into RGBW values that use only
 * the white channel. Render takes a pooled output buffer and renders the prepared effect. It
 * copies each intensity, clamped to 0 through 1, into W along with its alpha, sets R, G and B to
 * zero, then releases the intensity buffer. With no prepared effect, or when that effect renders
 * nothing, Render returns null and gives the output buffer back.
 */
using System;
using Torverex.Base.Utils;
using Torverex.Content.Model;
using Torverex.Content.Model.RgbwEffects.Effects;
using Torverex.OldRenderEngine.Effects.Engine;
using Torverex.Scripting.Compatibility;

#pragma warning disable SA1402 // File may only contain a single type
namespace Torverex.OldRenderEngine.Engine.Channels
{
    internal sealed class IntensityAsWEffectImpl<TPosition> : HBE<TPosition>, IRenderEffect<TPosition, RgbwColor>
    {
        private readonly ValueBufferManager<RgbwColor> _singleChannelBufferManager;

        public IntensityAsWEffectImpl(
            RuntimeContent owner,
            ContentObjectType type,
            Guid id,
            ValueBufferManager<RgbwColor> singleChannelBufferManager,
            object designTimeObjectIdentificator)
            : base(owner, type, id, IntensityAsWEffect.PropertyNameEffect, designTimeObjectIdentificator)
        {
            _singleChannelBufferManager = singleChannelBufferManager;
        }

        public unsafe ValueBuffer<RgbwColor> Render(long position, long length, int startChannel, int channelCount)
        {
            ValueBuffer<RgbwColor> result = null;

            // The explicit cast throws InvalidCastException if the prepared effect is not an
            // HdrIntensity render effect for TPosition.
            var effect = (IRenderEffect<TPosition, HdrIntensity>)PreparedEffect;
            if (effect != null)
            {
                result = _singleChannelBufferManager.AllocateBuffer(channelCount);
                var intensities = effect.Render(position, length, startChannel, channelCount);
                if (intensities == null)
                {
                    result.Release();
                    result = null;
                }
                else
                {
                    // Pins both arrays for pointer access. The loop runs to channelCount, so both
                    // buffers must hold at least that many elements.
                    fixed (RgbwColor* rgbwColors = result.Data)
                    fixed (HdrIntensity* intensitiesFirst = intensities.Data)
                    {
                        for (var index = 0; index < channelCount; index++)
                        {
                            var white = intensitiesFirst[index].I;
                            // Example: an intensity of 1.4 becomes 1, and -0.2 becomes 0.
                            if (white < 0f)
                            {
                                white = 0.0f;
                            }

                            if (white > 1f)
                            {
                                white = 1f;
                            }

                            var rgbw = new RgbwColor(0.0f, 0.0f, 0.0f, white, intensitiesFirst[index].A);
                            rgbwColors[index] = rgbw;
                        }
                    }

                    intensities.Release();
                }
            }

            return result;
        }

        /// <summary>
        /// Explicit interface member that returns the Type already available on the instance.
        /// </summary>
        ContentObjectType IEffect.Type => Type;
    }
}
#pragma warning restore SA1402 // File may only contain a single type
