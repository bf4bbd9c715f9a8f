/*
 * Builds one RGBW value per channel from two sub-effects: an intensity effect whose output fills
 * W, and a color effect whose output fills R, G and B. PrepareEffects reads the sub-effects from
 * two object properties and caches them whenever target positions or size are set. Prepare,
 * SetTargetPositions and SetSize then forward to whichever sub-effects are cached. Render renders
 * each cached effect into its own pooled buffer, merges it into a pooled output buffer and
 * releases the intermediate buffers. When neither effect is cached, Render returns null.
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
    /// <summary>
    /// Composite channel effect that handles both intensity (W) and color (RGB) effects.
    /// </summary>
    /// <typeparam name="TPosition">The type of the position values.</typeparam>
    internal sealed class ColorAndIntensityAsRgbwEffectImpl<TPosition> : BBE<TPosition, RgbwColor>
    {
        /// <summary>
        /// Pools for the intensity input, the color input and the returned output. The output pool
        /// is the same manager given to the base.
        /// </summary>
        private readonly ValueBufferManager<HdrIntensity> _intensityBufferManager;
        private readonly ValueBufferManager<ProPhotoColor> _colorBufferManager;
        private readonly ValueBufferManager<RgbwColor> _outputBufferManager;
        private readonly RuntimeProperty<RuntimeContentObject> _intensityEffectProperty;
        private readonly RuntimeProperty<RuntimeContentObject> _colorEffectProperty;
        /// <summary>
        /// Cached sub-effects. Each is null when its property is empty or holds an object that is
        /// not a PEE of the matching position and value types. Only PrepareEffects changes them.
        /// </summary>
        private PEE<TPosition, HdrIntensity> _effectiveIntensityEffect;
        private PEE<TPosition, ProPhotoColor> _effectiveColorEffect;

        public ColorAndIntensityAsRgbwEffectImpl(
            RuntimeContent owner,
            ContentObjectType type,
            Guid id,
            ValueBufferManager<RgbwColor> singleChannelBufferManager,
            ValueBufferManager<HdrIntensity> hdrIntensityBufferManager,
            ValueBufferManager<ProPhotoColor> colorBufferManager,
            object designTimeObjectIdentificator)
            : base(owner, type, id, singleChannelBufferManager, designTimeObjectIdentificator)
        {
            _intensityBufferManager = hdrIntensityBufferManager;
            _colorBufferManager = colorBufferManager;
            _outputBufferManager = singleChannelBufferManager;
            // The explicit casts throw InvalidCastException if either property is not a
            // RuntimeProperty of RuntimeContentObject.
            _intensityEffectProperty = (RuntimeProperty<RuntimeContentObject>)FindPropertyByIdentifier(
                                            ColorAndIntensityAsRgbwEffect.PropertyIdentifierIntensityEffect);
            _colorEffectProperty = (RuntimeProperty<RuntimeContentObject>)FindPropertyByIdentifier(
                                          ColorAndIntensityAsRgbwEffect.PropertyIdentifierColorEffect);
        }

        public override void Prepare(long time, long length)
        {
            base.Prepare(time, length);
            // These calls use the effects cached by the last PrepareEffects call; an absent
            // sub-effect is skipped.
            _effectiveIntensityEffect?.Prepare(time, length);
            _effectiveColorEffect?.Prepare(time, length);
        }

        private void PrepareEffects()
        {
            if (_intensityEffectProperty.Value != null)
            {
                // The as cast makes an object of another effect type count as absent instead of
                // throwing.
                _effectiveIntensityEffect = _intensityEffectProperty.Value as PEE<TPosition, HdrIntensity>;
            }
            else
            {
                _effectiveIntensityEffect = null;
            }

            if (_colorEffectProperty.Value != null)
            {
                _effectiveColorEffect = _colorEffectProperty.Value as PEE<TPosition, ProPhotoColor>;
            }
            else
            {
                _effectiveColorEffect = null;
            }
        }

        protected override void SetTargetPositions(TPosition[] targetPositions)
        {
            // Refreshes the cached effects first, so a changed property is picked up before the
            // new positions are passed on.
            PrepareEffects();

            _effectiveIntensityEffect?.UpdateTargetPositions(targetPositions);
            _effectiveColorEffect?.UpdateTargetPositions(targetPositions);

            base.SetTargetPositions(targetPositions);
        }

        protected override void SetSize(TPosition size)
        {
            // Refreshes the cached effects as SetTargetPositions does; here the color effect
            // receives the size before the intensity effect.
            PrepareEffects();

            _effectiveColorEffect?.UpdateSize(size);
            _effectiveIntensityEffect?.UpdateSize(size);

            base.SetSize(size);
        }

        public override ValueBuffer<RgbwColor> Render(long position, long length, int startChannel, int channelCount)
        {
            // With nothing to combine, no output buffer is taken from the pool.
            if (_effectiveIntensityEffect == null && _effectiveColorEffect == null)
            {
                return null;
            }

            // Each pass below writes only its own components of each element up to result.Length,
            // so the intensity and color passes leave each other's channels in place.
            var result = _outputBufferManager.AllocateBuffer(channelCount);

            if (_effectiveIntensityEffect != null)
            {
                var intensityInput = _intensityBufferManager.AllocateBuffer(channelCount);
                // A pooled buffer keeps its last values, so it is cleared first. Render may return
                // null or a different buffer instance; the input and the result are both released.
                Array.Clear(intensityInput.Data, 0, channelCount);
                var intensityBuffer = _effectiveIntensityEffect?.Render(
                                      position,
                                      length,
                                      startChannel,
                                      intensityInput);
                intensityInput.Release();
                if (intensityBuffer != null)
                {
                    for (var index = 0; index < result.Length; index++)
                    {
                        var intensity = intensityBuffer.Data[index];
                        var color = result.Data[index];
                        // The intensity value becomes W and its alpha becomes A.
                        color.W = intensity.I;
                        color.A = intensity.A;
                        result.Data[index] = color;
                    }
                    intensityBuffer.Release();
                }
            }

            if (_effectiveColorEffect != null)
            {
                var colorInput = _colorBufferManager.AllocateBuffer(channelCount);
                Array.Clear(colorInput.Data, 0, channelCount);
                var colorBuffer = _effectiveColorEffect?.Render(
                                  position,
                                  length,
                                  startChannel,
                                  colorInput);
                colorInput.Release();
                if (colorBuffer != null)
                {
                    for (var index = 0; index < result.Length; index++)
                    {
                        var color = colorBuffer.Data[index];
                        var rgbw = result.Data[index];
                        rgbw.R = color.R;
                        rgbw.G = color.G;
                        rgbw.B = color.B;
                        // Alpha is the larger of the two alphas, which relies on the intensity
                        // pass running first. Example: intensity alpha 0.3 and color alpha 0.8
                        // give 0.8.
                        rgbw.A = Math.Max(rgbw.A, color.A);
                        result.Data[index] = rgbw;
                    }
                    colorBuffer.Release();
                }
            }

            // The caller owns the output buffer; both intermediate buffers have already been
            // released.
            return result;
        }
    }
}
#pragma warning restore SA1402 // File may only contain a single type
