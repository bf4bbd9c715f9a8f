/*
 * Turns the intensities rendered by a nested effect into colors by sampling a gradient. OnPrepared
 * caches the gradient property value, and Render asks PreparedEffect for an intensity buffer over
 * the same channels. Each intensity is clamped to 0..1, looked up in the gradient, and the
 * intensity's alpha scales the resulting color's alpha. The returned buffer belongs to the caller;
 * the nested buffer is released here.
 */
using System;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Utils;
using Torverex.Content.Model.ColorIntensityMapping;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorIntensityMapping
{
    internal sealed class ColorizeEffectImpl<TPositionType> : NestedPositionDependentEffectImpl<TPositionType>, 
        IRenderEffect<TPositionType, ProPhotoColor>
    {
        #region Fields

        private ProPhotoGradient _gradient;
        private readonly IValueBufferManager<ProPhotoColor> _bufferManager;

        #endregion Fields

        #region Construction

        public ColorizeEffectImpl(RuntimeContent owner, ContentObjectType type, Guid id, IValueBufferManager<ProPhotoColor> bufferManager, object designTimeObjectIdentificator)
            : base(owner, type, id, ColorizeEffect.PropertyNameEffect, designTimeObjectIdentificator)
        {
            _bufferManager = bufferManager;
        }

        #endregion Construction

        #region Implementation of IRenderEffect<out ProPhotoColor>

        public unsafe IValueBuffer<ProPhotoColor> Render(long position, long length, int startChannel, int channelCount)
        {
            IValueBuffer<ProPhotoColor> result = null;
            var nestedEffect = PreparedEffect as IRenderEffect<TPositionType, HdrIntensity>;
            // Render returns null if the nested effect does not render HdrIntensity or no gradient
            // has been prepared.
            if(nestedEffect != null && _gradient != null)
            {
                // Allocated before the nested render, so the null branch below has to give it
                // back.
                result = _bufferManager.AllocateBuffer(channelCount);
                IValueBuffer<HdrIntensity> intensities = nestedEffect.Render(position, length, startChannel, channelCount);
                if (intensities == null)
                {
                    // The nested effect produced nothing, so the unused result is released and
                    // null is passed on.
                    result.Release();
                    result = null;
                }
                else
                {
                    fixed(ProPhotoColor* resultPtr = result.Data)
                    fixed(HdrIntensity* intensityPtr = intensities.Data)
                    {
                        for (int channel = 0; channel < channelCount; ++channel)
                        {
                            float intensity = intensityPtr[channel].I;
                            // Clamping keeps the gradient lookup in range; for example 1.4 becomes
                            // 1 and -0.2 becomes 0.
                            if (intensity < 0) intensity = 0;
                            if (intensity > 1) intensity = 1;
                            var color = _gradient.GetColor(intensity);
                            // For example a gradient color with alpha 1 over an intensity with
                            // alpha 0.8 ends up with alpha 0.8.
                            color.A *= intensityPtr[channel].A;
                            resultPtr[channel] = color;
                        }
                    }
                    // Released only after every value has been copied out of it.
                    intensities.Release();
                }
            }
            return result;
        }

        #endregion Implementation of IRenderEffect<out ProPhotoColor>

        #region RuntimeContentObject abstract implementation

        protected override void OnPrepared(long time, long length)
        {
            base.OnPrepared(time, length);
            // Runs after the base preparation; Render reads only this cached value.
            _gradient = ((RuntimeProperty<ProPhotoGradient>) FindPropertyByIdentifier(ColorizeEffect.PropertyNameGradient)).Value;
        }

        #endregion RuntimeContentObject abstract implementation
    }
}
