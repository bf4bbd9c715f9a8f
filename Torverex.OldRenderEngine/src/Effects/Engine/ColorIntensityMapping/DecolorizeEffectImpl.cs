/*
 * Converts the colors rendered by a nested effect into gray intensities, the reverse of the
 * colorize effect. Render asks PreparedEffect for a color buffer over the same channels, takes a
 * weighted sum of red, green and blue for each channel, clamps it to 0..1 and carries the color's
 * alpha over unchanged. The caller receives the new intensity buffer, and the nested color buffer
 * is released here.
 */
using System;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Utils;
using Torverex.Content.Model.ColorIntensityMapping;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorIntensityMapping
{
    internal sealed class DecolorizeEffectImpl<TPositiontype> : NestedPositionDependentEffectImpl<TPositiontype>, 
        IRenderEffect<TPositiontype, HdrIntensity>
    {
        private readonly IValueBufferManager<HdrIntensity> _bufferManager;

        #region Construction

        public DecolorizeEffectImpl(RuntimeContent owner, ContentObjectType type, Guid id, IValueBufferManager<HdrIntensity> bufferManager, object designTimeObjectIdentificator)
            : base(owner, type, id, DecolorizeEffect.PropertyNameEffect, designTimeObjectIdentificator)
        {
            _bufferManager = bufferManager;
        }

        #endregion Construction

        #region Implementation of IRenderEffect<out HdrIntensity>

        public unsafe IValueBuffer<HdrIntensity> Render(long position, long length, int startChannel, int channelCount)
        {
            IValueBuffer<HdrIntensity> result = null;
            var nestedEffect = PreparedEffect as IRenderEffect<TPositiontype, ProPhotoColor>;
            // Null is returned if the nested effect does not render ProPhotoColor.
            if(nestedEffect != null)
            {
                result = _bufferManager.AllocateBuffer(channelCount);
                IValueBuffer<ProPhotoColor> pixelColors = nestedEffect.Render(position, length, startChannel, channelCount);
                if (pixelColors == null)
                {
                    // The nested render returned null, so the buffer allocated above is released
                    // rather than returned empty.
                    result.Release();
                    result = null;
                }
                else
                {
                    fixed (HdrIntensity* resultPtr = result.Data)
                    fixed (ProPhotoColor* colorPtr = pixelColors.Data)
                    {
                        for (int channel = 0; channel < channelCount; ++channel)
                        {
                            ProPhotoColor c = colorPtr[channel];
                            // The weights add up to 1, so white (1, 1, 1) maps to 1; for example R
                            // = 1, G = 0.5, B = 0 gives 0.3 + 0.295 = 0.595.
                            float intensity = 0.3f * c.R + 0.59f * c.G + 0.11f * c.B;
                            // Colors with components outside 0..1 can push the sum out of range,
                            // so it is clamped.
                            if (intensity < 0) intensity = 0;
                            if (intensity > 1) intensity = 1;
                            var color = new HdrIntensity(intensity) { A = c.A };
                            resultPtr[channel] = color;
                        }
                    }
                    // Released after the last read through colorPtr, once the fixed block has
                    // ended.
                    pixelColors.Release();
                }
            }
            return result;
        }

        #endregion Implementation of IRenderEffect<out HdrIntensity>
    }
}
