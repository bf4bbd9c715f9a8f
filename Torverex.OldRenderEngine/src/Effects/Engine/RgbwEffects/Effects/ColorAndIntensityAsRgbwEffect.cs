/*
 * Builds RGBW channel data from intensity effects, colour effects or a fixed value.
 * ColorAndIntensityAsRgbwEffectImpl takes an intensity effect and a colour blended effect from
 * object properties and re-reads them whenever target positions or size change. It writes
 * intensity into W and A, and colour into R, G and B with the larger of the two alphas.
 * IntensityAsWEffectImpl turns a nested intensity effect into RGBW where only W, clamped to 0..1,
 * and alpha are set. SolidRgbwEffectImpl fills every channel with one RGBW value, read at each
 * Prepare.
 */
using System;
using Autofac;
using Torverex.Base.Utils;
using Torverex.Content.Model;
using Torverex.Content.Model.RgbwEffects.Effects;
using Torverex.Contracts.Internal.Utils;
using Torverex.Scripting.Compatibility;
using Math = System.Math;

namespace Torverex.OldRenderEngine.Effects.Engine.RgbwEffects.Effects
{
    #region Implementation class

    #region Farbe als RGBW (Float)

    /// <summary>
    /// Merges an intensity sub-effect and a colour sub-effect into one RGBW buffer per render.
    /// </summary>
    internal class ColorAndIntensityAsRgbwEffectImpl<TPositionType> : RenderEffectImpl<TPositionType, RgbwColor>
    {
        #region Fields

        /// <summary>
        /// These two managers supply the zeroed input buffers on which the sub-effects blend.
        /// </summary>
        private readonly IValueBufferManager<HdrIntensity> _intensityBufferManager;
        private readonly IValueBufferManager<ProPhotoColor> _colorBufferManager;
        /// <summary>
        /// The same manager is also handed to the base class; Render takes the result buffer from
        /// it.
        /// </summary>
        private readonly IValueBufferManager<RgbwColor> _rgbwBufferManager;
        private readonly RuntimeProperty<RuntimeContentObject> _intensityEffectProperty;
        private readonly RuntimeProperty<RuntimeContentObject> _colorEffectProperty;
        /// <summary>
        /// Set only by GetEffect. The field is null when the property is empty or holds an object
        /// of another type, and Render then skips that part.
        /// </summary>
        private BlendedEffect<TPositionType, HdrIntensity> _intensityEffect;
        private BlendedEffect<TPositionType, ProPhotoColor> _colorEffect;

        #endregion


        #region Constructor

        /// <summary>
        /// Only resolves the two properties. The sub-effects stay null until the first
        /// DoUpdateTargetPositions or DoUpdateSize, and until then Render returns null.
        /// </summary>
        public ColorAndIntensityAsRgbwEffectImpl(RuntimeContent owner, ContentObjectType type, Guid id,
                                          IValueBufferManager<RgbwColor> rgbwBufferManager,
                                          IValueBufferManager<HdrIntensity> intensityBufferManager,
                                          IValueBufferManager<ProPhotoColor> colorBufferManager,
                                          object designTimeObjectIdentificator) :
            base(owner, type, id, rgbwBufferManager, designTimeObjectIdentificator)
        {
            _intensityBufferManager = intensityBufferManager;
            _colorBufferManager = colorBufferManager;
            _rgbwBufferManager = rgbwBufferManager;
            _intensityEffectProperty =
               (RuntimeProperty<RuntimeContentObject>)FindPropertyByIdentifier(
                  ColorAndIntensityAsRgbwEffect.PropertyIdentifierIntensityEffect);
            _colorEffectProperty =
                (RuntimeProperty<RuntimeContentObject>)FindPropertyByIdentifier(
                   ColorAndIntensityAsRgbwEffect.PropertyIdentifierColorEffect);
        }


        #endregion

        #region Methoden

        /// <summary>
        /// Prepares the base class first, then each sub-effect cached by the last GetEffect, with
        /// the same time and length.
        /// </summary>
        public override void Prepare(long time, long length)
        {
            base.Prepare(time, length);

            _intensityEffect?.Prepare(time, length);

            _colorEffect?.Prepare(time, length);
        }

        /// <summary>
        /// The as cast yields null instead of throwing when the property holds an object of the
        /// wrong type.
        /// </summary>
        private void GetEffect()
        {
            if (_intensityEffectProperty.Value != null)
            {
                _intensityEffect = _intensityEffectProperty.Value as BlendedEffect<TPositionType, HdrIntensity>;
            }
            else
            {
                _intensityEffect = null;
            }

            if (_colorEffectProperty.Value != null)
            {
                _colorEffect = _colorEffectProperty.Value as BlendedEffect<TPositionType, ProPhotoColor>;
            }
            else
            {
                _colorEffect = null;
            }
        }


        /// <summary>
        /// Re-reads the sub-effects before forwarding positions, so a changed property takes effect
        /// at the next update. The base class is updated last.
        /// </summary>
        protected override void DoUpdateTargetPositions(TPositionType[] positions)
        {
            GetEffect();

            _intensityEffect?.UpdateTargetPositions(positions);
            _colorEffect?.UpdateTargetPositions(positions);

            base.DoUpdateTargetPositions(positions);
        }

        /// <summary>
        /// Re-reads the sub-effects before forwarding the size, in the same way as the position
        /// update.
        /// </summary>
        protected override void DoUpdateSize(TPositionType size)
        {
            GetEffect();

            _colorEffect?.UpdateSize(size);

            _intensityEffect?.UpdateSize(size);

            base.DoUpdateSize(size);
        }

        public override IValueBuffer<RgbwColor> Render(long position, long length, int startChannel, int channelCount)
        {
            //  Es gibt kein Verarbeitungssegment!
            if (_intensityEffect == null && _colorEffect == null)
            {
                return null;
            }

            // The result buffer is allocated only when at least one sub-effect exists.
            IValueBuffer<RgbwColor> result = _rgbwBufferManager.AllocateBuffer(channelCount);

            // The intensity part runs first because the colour loop keeps the larger of the alpha
            // already written here and its own. In the reverse order, intensity would overwrite A.
            if (_intensityEffect != null)
            {
                IValueBuffer<HdrIntensity> intensityInput =
                   _intensityBufferManager.AllocateBuffer(channelCount);
                // A pooled buffer keeps the values of its last use, so the blend starts from zero.
                Array.Clear(intensityInput.Data, 0, channelCount);

                // The input is released as soon as Transform returns; only the returned buffer is
                // read afterwards.
                IValueBuffer<HdrIntensity> intensityBuffer = _intensityEffect?.Transform(position, length, startChannel, intensityInput);
                intensityInput.Release();

                //  Datenpuffer holen
                if (intensityBuffer != null)
                {
                    // The loop runs over result.Length, so the returned buffer needs at least that
                    // many entries. It writes W and A and keeps the entry's R, G and B.
                    for (int i = 0; i < result.Length; i++)
                    {
                        HdrIntensity dataIntensity = intensityBuffer.Data[i];
                        RgbwColor data = result.Data[i];
                        data.W = dataIntensity.I;
                        data.A = dataIntensity.A;
                        result.Data[i] = data;
                    }
                    intensityBuffer.Release();
                }
            }
            if (_colorEffect != null)
            {
                IValueBuffer<ProPhotoColor> colorInput =
                   _colorBufferManager.AllocateBuffer(channelCount);
                Array.Clear(colorInput.Data, 0, channelCount);

                IValueBuffer<ProPhotoColor> colorBuffer = _colorEffect?.Transform(position, length, startChannel, colorInput);
                colorInput.Release();

                //  Datenpuffer holen
                if (colorBuffer != null)
                {
                    // Writes R, G and B and keeps W. For example, an alpha of 0.3 from intensity
                    // and 0.7 from colour leaves A at 0.7.
                    for (int i = 0; i < result.Length; i++)
                    {
                        ProPhotoColor dataColor = colorBuffer.Data[i];
                        RgbwColor data = result.Data[i];

                        data.R = dataColor.R;
                        data.G = dataColor.G;
                        data.B = dataColor.B;
                        data.A = Math.Max(data.A, dataColor.A);
                        result.Data[i] = data;
                    }
                    colorBuffer.Release();
                }
            }
            return result;
        }

        #endregion
    }

    #endregion

    #region Helligkeit als RGBW

    /// <summary>
    /// Wraps a nested intensity effect and emits RGBW channels whose colour components are zero and
    /// whose W carries the clamped intensity.
    /// </summary>
    internal class IntensityAsWEffectImpl<TPositionType> : NestedPositionDependentEffectImpl<TPositionType>, IRenderEffect<TPositionType, RgbwColor>
    {
        #region Fields

        private readonly IValueBufferManager<RgbwColor> _rgbwBufferManager;

        #endregion

        #region Constructor

        public IntensityAsWEffectImpl(RuntimeContent owner, ContentObjectType type, Guid id, IValueBufferManager<RgbwColor> rgbwBufferManager, object designTimeObjectIdentificator) : base(owner, type, id, IntensityAsWEffect.PropertyNameEffect, designTimeObjectIdentificator)
        {
            _rgbwBufferManager = rgbwBufferManager;
        }

        #endregion

        #region Methoden

        public IValueBuffer<RgbwColor> Render(long position, long length, int startChannel, int channelCount)
        {
            IValueBuffer<RgbwColor> renderBuffer = null;

            // null passes through, while a prepared effect of another output type makes the
            // explicit cast throw.
            IRenderEffect<TPositionType, HdrIntensity> intensityEffect = (IRenderEffect<TPositionType, HdrIntensity>)PreparedEffect;
            if (intensityEffect != null)
            {

                // Released again and replaced by null if the nested effect renders nothing.
                renderBuffer = _rgbwBufferManager.AllocateBuffer(channelCount);

                IValueBuffer<HdrIntensity> srcBuffer = intensityEffect.Render(position, length, startChannel, channelCount);

                if (srcBuffer == null)
                {
                    renderBuffer.Release();
                    renderBuffer = null;
                }
                else
                {
                    unsafe
                    {
                        fixed (RgbwColor* pDst = renderBuffer.Data)
                        {
                            // The loop relies on both pinned arrays holding at least channelCount
                            // entries.
                            fixed (HdrIntensity* pSrc = srcBuffer.Data)
                            {
                                for (int i = 0; i < channelCount; i++)
                                {
                                    //  Harte Clipping auf Intensität = 0 - 1
                                    float intensity = pSrc[i].I;
                                    // For example, an intensity of -0.2 becomes 0 and 1.4 becomes
                                    // 1.
                                    if (intensity < 0)
                                    {
                                        intensity = 0;
                                    }

                                    if (intensity > 1)
                                    {
                                        intensity = 1;
                                    }

                                    // Three zero components, the clamped intensity and the source
                                    // alpha form the output value.
                                    RgbwColor rgbwIntensity =
                                       new RgbwColor(0, 0, 0, intensity, pSrc[i].A);

                                    pDst[i] = rgbwIntensity;
                                }
                            }
                        }
                    }
                    // Released only after the loop, because the pinned pointer read from it until
                    // then.
                    srcBuffer.Release();
                }
            }

            return renderBuffer;
        }

        ContentObjectType IEffect.Type => base.Type;


        #endregion
    }

    #endregion

    #region einfarbiger Effekt

    /// <summary>
    /// Fills every channel of the result buffer with one RGBW value taken from a property.
    /// </summary>
    internal sealed class SolidRgbwEffectImpl<TPositionType> : RenderEffectImpl<TPositionType, RgbwColor>
    {
        #region Fields

        private readonly RuntimeProperty<RgbwColor> _colorProperty;
        /// <summary>
        /// Copy of the property value taken at Prepare. It keeps its default until Prepare has run.
        /// </summary>
        private RgbwColor _color;

        #endregion

        #region ctors

        public SolidRgbwEffectImpl(RuntimeContent owner, ContentObjectType type, Guid id, IValueBufferManager<RgbwColor> manager, object designTimeObjectIdentificator) : base(owner, type, id, manager, designTimeObjectIdentificator)
        {
            // Found by the identifier from SolidChannelValueEffect; the cast throws if that
            // property is not typed as RgbwColor.
            _colorProperty = (RuntimeProperty<RgbwColor>)FindPropertyByIdentifier(SolidChannelValueEffect.PropertyNameValue);
        }

        #endregion

        #region Methoden


        /// <summary>
        /// Reads the property once per Prepare, so a change made between Prepare calls appears only
        /// at the next Prepare.
        /// </summary>
        public override void Prepare(long time, long length)
        {
            base.Prepare(time, length);

            _color = _colorProperty.Value;
        }


        /// <summary>
        /// Writes over the whole Data array, not just a channel count, ignores position, length and
        /// start, and reports success by returning true.
        /// </summary>
        protected override bool DoRender(long position, long length, int start, IValueBuffer<RgbwColor> resultBuffer)
        {

            RgbwColor[] renderBuffer = resultBuffer.Data;

            for (int i = 0; i < renderBuffer.Length; i++)
            {
                renderBuffer[i] = _color;
            }

            return true;
        }

        #endregion
    }

    #endregion

    #endregion
}
