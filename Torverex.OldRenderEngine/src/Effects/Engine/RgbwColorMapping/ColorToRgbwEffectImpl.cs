/*
 * Converts colour buffers into RGBW buffers and back, and each class wraps one nested effect that
 * it reaches through PreparedEffect. ColorToRgbwEffectImpl renders a nested ProPhotoColor effect
 * and copies R, G, B and A for each channel. It derives W from the white-channel mapping, offset
 * and formula, which it caches from runtime properties whenever they change. RgbwToColorEffectImpl
 * renders a nested RGBW effect and keeps only R, G, B and A. Both take their output buffer from a
 * buffer manager before the source renders, give it back when the source yields nothing, and
 * release the source buffer once it has been copied.
 */
using System;
using Autofac;
using Torverex.Base.Utils;
using Torverex.Content.Model;
using Torverex.Content.Model.RgbwColorMapping;
using Torverex.Contracts.Internal.Utils;
using Torverex.Scripting.Compatibility;
using Math = System.Math;

namespace Torverex.OldRenderEngine.Effects.Engine.RgbwColorMapping
{
    #region Farbe nach RGBW

    /// <summary>
    /// Wraps a nested ProPhotoColor effect and turns each of its channels into an RgbwColor whose W
    /// comes from the cached mapping mode and is clamped to 0..1.
    /// </summary>
    internal sealed class ColorToRgbwEffectImpl<TPositiontype> : NestedPositionDependentEffectImpl<TPositiontype>,
                                                                 IRenderEffect<TPositiontype, RgbwColor>
    {
        #region Fields

        /// <summary>
        /// Buffer manager that supplies the RGBW buffer Render hands back.
        /// </summary>
        private readonly IValueBufferManager<RgbwColor> _bufferManager;
        /// <summary>
        /// Looked up once in the constructor. The properties are read only in
        /// OnHandlePropertyChanged, so Render works from the cached fields alone.
        /// </summary>
        private readonly RuntimeProperty<WhiteChannelMapping> _whiteChannelMappingProperty;
        private readonly RuntimeProperty<String> _formulaProperty;
        private readonly RuntimeProperty<float> _offsetProperty;
        /// <summary>
        /// Holds the compiled formula and the R, G, B parameters. Render overwrites these
        /// parameters for every channel before it evaluates.
        /// </summary>
        private readonly RgbMathExpressionCalculator _expressionCalculator;
        /// <summary>
        /// Offset property divided by 100, so a property value of 25 adds 0.25 to W.
        /// </summary>
        private float _offset;
        private WhiteChannelMapping _whiteChannelMapping;

        #endregion

        #region Constructor

        /// <summary>
        /// Resolves the three properties by identifier. The explicit casts throw
        /// InvalidCastException if a found property has another type. It then replays
        /// OnHandlePropertyChanged for each property so that the mapping, offset and compiled
        /// formula are current before the first Render.
        /// </summary>
        public ColorToRgbwEffectImpl(RuntimeContent owner, ContentObjectType type, Guid id,
                                     IValueBufferManager<RgbwColor> bufferManager, object designTimeObjectIdentificator) :
            base(owner, type, id, ColorToRgbwEffect.PropertyNameEffect, designTimeObjectIdentificator)
        {
            _bufferManager = bufferManager;
            _whiteChannelMappingProperty =
               (RuntimeProperty<WhiteChannelMapping>)FindPropertyByIdentifier(
                  ColorToRgbwEffect.PropertyWhiteChannelMapping.Identifier);
            _formulaProperty = (RuntimeProperty<String>)FindPropertyByIdentifier(
                ColorToRgbwEffect.PropertyFormula.Identifier);
            _offsetProperty =
               (RuntimeProperty<float>)FindPropertyByIdentifier(ColorToRgbwEffect.PropertyOffset.Identifier);
            // Has to exist before the replay below, because handling the formula property compiles
            // into this calculator.
            _expressionCalculator = new RgbMathExpressionCalculator();
            // Eigenschaften initial übernehmen
            OnHandlePropertyChanged(_whiteChannelMappingProperty);
            OnHandlePropertyChanged(_offsetProperty);
            OnHandlePropertyChanged(_formulaProperty);
        }

        #endregion

        #region Methods

        #region Effect

        /// <summary>
        /// Returns null when no nested effect is prepared or when it renders nothing. Otherwise it
        /// returns a buffer whose first channelCount entries are filled.
        /// </summary>
        public IValueBuffer<RgbwColor> Render(long position, long length, int startChannel, int channelCount)
        {
            IValueBuffer<RgbwColor> renderBuffer = null;

            // An explicit cast keeps null as null but throws if the prepared effect has another
            // output type.
            IRenderEffect<TPositiontype, ProPhotoColor> colorEffect = (IRenderEffect<TPositiontype, ProPhotoColor>)PreparedEffect;
            if (colorEffect != null)
            {
                // Allocated before the source renders. If the source returns null, this buffer
                // goes back to its manager at once instead of being handed out unfilled.
                renderBuffer = _bufferManager.AllocateBuffer(channelCount);

                IValueBuffer<ProPhotoColor> srcBuffer = colorEffect.Render(position, length, startChannel, channelCount);

                if (srcBuffer == null)
                {
                    renderBuffer.Release();
                    renderBuffer = null;
                }
                else
                {
                    unsafe
                    {
                        // Both arrays are pinned for pointer access, which has no bounds check.
                        // The loop therefore relies on both arrays holding at least channelCount
                        // entries.
                        fixed (RgbwColor* pDst = renderBuffer.Data)
                        {
                            fixed (ProPhotoColor* pSrc = srcBuffer.Data)
                            {
                                // One struct is reused for every channel. R, G, B and A are
                                // overwritten at the start of each iteration and W in the switch.
                                RgbwColor rgbwOut = new RgbwColor();
                                for (int i = 0; i < channelCount; i++)
                                {
                                    ProPhotoColor srcColor = pSrc[i];

                                    rgbwOut.R = srcColor.R;
                                    rgbwOut.G = srcColor.G;
                                    rgbwOut.B = srcColor.B;
                                    rgbwOut.A = srcColor.A;
                                    // Example with R=0.9, G=0.3, B=0.0 and an offset of 0.1:
                                    // Average gives 0.4+0.1=0.5, Min gives 0.0+0.1=0.1, and Max
                                    // gives 0.9+0.1=1.0.
                                    switch (_whiteChannelMapping)
                                    {
                                       case WhiteChannelMapping.Average:
                                          rgbwOut.W = ((srcColor.R + srcColor.G + srcColor.B) / 3.0f) + _offset;
                                          break;
                                       case WhiteChannelMapping.Min:
                                          rgbwOut.W =
                                             Math.Min(srcColor.R, Math.Min(srcColor.G, srcColor.B)) + _offset;
                                          break;
                                       case WhiteChannelMapping.Max:
                                          rgbwOut.W =
                                             Math.Max(srcColor.R, Math.Max(srcColor.G, srcColor.B)) + _offset;
                                          break;
                                       case WhiteChannelMapping.Disabled:
                                          rgbwOut.W = 0;
                                          break;
                                       case WhiteChannelMapping.Constant:
                                          rgbwOut.W = _offset;
                                          break;
                                       // The compiled expression is evaluated with this channel's
                                       // R, G and B. The result plus the offset is narrowed to
                                       // float.
                                       case WhiteChannelMapping.Formula:
                                          _expressionCalculator.ParamR = srcColor.R;
                                          _expressionCalculator.ParamG = srcColor.G;
                                          _expressionCalculator.ParamB = srcColor.B;
                                          rgbwOut.W = (float)(_expressionCalculator.EvaluateExpression()+_offset);
                                          break;
                                       // The convert modes also replace R, G and B and ignore the
                                       // offset. A keeps the source alpha copied above.
                                       case WhiteChannelMapping.ConvertA33:
                                          ConvertProPhotoToRgbw(srcColor, ref rgbwOut, 0.33333334f);
                                          break;
                                       case WhiteChannelMapping.ConvertA100:
                                          ConvertProPhotoToRgbw(srcColor, ref rgbwOut, 1.0f);
                                          break;

                                    }

                                    // The clamp applies to every mode. For example, Average of
                                    // 0.9, 0.9, 0.9 with an offset of 0.2 gives 1.1, which is
                                    // stored as 1. R, G and B are not clamped here.
                                    if (rgbwOut.W < 0)
                                    {
                                       rgbwOut.W = 0;
                                    } else if (rgbwOut.W >1)
                                    {
                                       rgbwOut.W = 1;
                                    }

                                    pDst[i] = rgbwOut;
                                }
                            }
                        }
                    }

                    // Released only after the loop, because the pinned pointer reads its data
                    // until then.
                    srcBuffer.Release();
                }
            }

            return renderBuffer;
        }

        /// <summary>
        /// Premultiplies R, G and B by alpha and stores the smallest of 1 and those three values as
        /// W. It then subtracts factor times W from each colour. For example, R=0.8, G=0.6, B=0.4,
        /// A=0.5 premultiplies to 0.4, 0.3, 0.2, so W=0.2. With factor 1 the colours become 0.2,
        /// 0.1 and 0.0. With factor 0.33333334 they become about 0.333, 0.233 and 0.133.
        /// </summary>
        private static void ConvertProPhotoToRgbw(ProPhotoColor color, ref RgbwColor rgbwColor, float factor)
        {
            float alpha = color.A;
            float adjustedR = color.R * alpha;
            float adjustedG = color.G * alpha;
            float adjustedB = color.B * alpha;

            //  Helligkeit des weissen Impulses holen
            float white = 1.0f;
            // Starting from 1.0 caps W at 1 even when all three premultiplied components are above
            // 1.
            white = white < adjustedR ? white : adjustedR;
            white = white < adjustedG ? white : adjustedG;
            white = white < adjustedB ? white : adjustedB;

            //  W setzen
            rgbwColor.W = white;

            // Only the share subtracted from the colour channels is scaled; W keeps the full
            // minimum.
            white *= factor;

            //  Kanäle entsprechend ihrer absoluten
            //  Helligkeit setzen
            rgbwColor.R = adjustedR - white;
            rgbwColor.G = adjustedG - white;
            rgbwColor.B = adjustedB - white;
        }

        #endregion

        /// <summary>
        /// Updates only the cache whose property matches by reference, then passes the property on
        /// to the base class. A null property returns early and never reaches the base.
        /// </summary>
        protected override void OnHandlePropertyChanged(RuntimeProperty property)
        {
            if (property == null)
            {
                return;
            }

            if (property == _whiteChannelMappingProperty)
            {
                _whiteChannelMapping = _whiteChannelMappingProperty.Value;
            }
            else if (property == _offsetProperty)
            {
                _offset = _offsetProperty.Value / 100;
            }
            else if (property == _formulaProperty)
            {
                String formula = _formulaProperty.Value;
                // The formula is compiled on each change, so Render only evaluates it.
                _expressionCalculator.CompileExpression(formula);
            }

            base.OnHandlePropertyChanged(property);
        }

        /// <summary>
        /// The explicit IEffect.Type implementation returns the inherited Type.
        /// </summary>
        ContentObjectType IEffect.Type => base.Type;
        #endregion
    }

    #endregion

    #region RGBW Farbmischung

    /// <summary>
    /// Wraps a nested RGBW effect and turns each channel into a ProPhotoColor. For example, R=0.2,
    /// G=0.4, B=0.6, W=0.8, A=1 becomes (0.2, 0.4, 0.6, 1).
    /// </summary>
    internal sealed class RgbwToColorEffectImpl<TPositiontype> : NestedPositionDependentEffectImpl<TPositiontype>,
                                                                 IRenderEffect<TPositiontype, ProPhotoColor>
    {
        #region Fields

        private readonly IValueBufferManager<ProPhotoColor> _bufferManager;

        #endregion

        #region ctor

        public RgbwToColorEffectImpl(RuntimeContent owner, ContentObjectType type, Guid id, IValueBufferManager<ProPhotoColor> bufferManager, object designTimeObjectIdentificator) : base(owner, type, id, RgbwToColorEffect.PropertyNameEffect, designTimeObjectIdentificator)
        {
            _bufferManager = bufferManager;
        }

        #endregion


        #region Methoden

        #region Effekt

        public IValueBuffer<ProPhotoColor> Render(long position, long length, int startChannel, int channelCount)
        {
            IValueBuffer<ProPhotoColor> renderBuffer = null;

            // null stays null here, while a prepared effect of another output type makes the cast
            // throw.
            IRenderEffect<TPositiontype, RgbwColor> rgbwEffect = (IRenderEffect<TPositiontype, RgbwColor>)PreparedEffect;
            if (rgbwEffect != null)
            {
                // If the source renders nothing, this buffer is released and null is returned.
                renderBuffer = _bufferManager.AllocateBuffer(channelCount);

                IValueBuffer<RgbwColor> srcBuffer = rgbwEffect.Render(position, length, startChannel, channelCount);

                if (srcBuffer == null)
                {
                    renderBuffer.Release();
                    renderBuffer = null;
                }
                else
                {
                    unsafe
                    {
                        fixed (ProPhotoColor* pDst = renderBuffer.Data)
                        {
                            // As above, the loop relies on both arrays holding at least
                            // channelCount entries.
                            fixed (RgbwColor* pSrc = srcBuffer.Data)
                            {
                                for (int i = 0; i < channelCount; i++)
                                {
                                    RgbwColor value = pSrc[i];

                                    //  Pro-Photo-Datum erzeugen
                                    ProPhotoColor data = new ProPhotoColor(value.R, value.G, value.B, value.A);

                                    // W is dropped; none of it is folded back into R, G or B.
                                    pDst[i] = data;
                                }
                            }
                        }
                    }

                    // Released after the copy, because the pinned pointer read from it until then.
                    srcBuffer.Release();
                }
            }

            return renderBuffer;
        }

        #endregion

        /// <summary>
        /// Returns the inherited Type for the IEffect interface.
        /// </summary>
        ContentObjectType IEffect.Type => base.Type;

        #endregion
    }

    #endregion
}
