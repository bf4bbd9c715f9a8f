/*
 * Converts the color stream of a preceding effect into RGBW. Each entry's red, green, blue and
 * alpha are carried over, and a white channel is derived by the mode chosen in the effect's
 * properties. The constructor looks up three properties and feeds each through OnPropertyChanged,
 * which caches the mode, the scaled offset and a compiled formula in fields. Render then only
 * reads these cached values for each entry. Two luminance modes instead hand each entry to
 * AutomaticWhiteBalance, which also rewrites the color channels.
 */
namespace Torverex.OldRenderEngine
{
    using System;
    using Base.Utils;
    using Content.Model;
    using Effects.Engine;
    using Scripting.Compatibility;

    internal sealed class ColorRgbwColorMapping<TRenderContext> : BasicPreparedEffect<TRenderContext>,
                                                                  IRenderEffect<TRenderContext, RgbwColor>
    {
        /// <summary>
        /// Supplies the output buffers; each buffer Render allocates is either handed to the caller
        /// or released again when the source yields nothing.
        /// </summary>
        private readonly ValueBufferManager<RgbwColor> bufferManager;
        private readonly RuntimeProperty<string> formulaProperty;
        private readonly RuntimeProperty<float> offsetProperty;
        private readonly RuntimeProperty<RgbwColorMapping.WhiteChannelMapping> whiteChannelProperty;
        /// <summary>
        /// Holds one compiled expression and, during rendering, the current entry's R, G and B; the
        /// same instance is reused for every entry and every call.
        /// </summary>
        private readonly RgbMathExpressionCalculator whiteMathFormula;

        /// <summary>
        /// The offset property divided by 100, e.g. a property value of 10 becomes 0.1 added to the
        /// white channel.
        /// </summary>
        private float offsetFactor;
        private RgbwColorMapping.WhiteChannelMapping whiteMode;

#region Constructors
        public ColorRgbwColorMapping(RuntimeContent content, ContentObjectType type, Guid objectId, ValueBufferManager<RgbwColor> bufferManager, object? objectLocker)
        : base(content, type, objectId, RgbwColorMapping.ColorToRgbwEffect.PropertyNameEffect, objectLocker)
        {
            this.bufferManager = bufferManager;
            this.whiteChannelProperty = (RuntimeProperty<RgbwColorMapping.WhiteChannelMapping>)FindPropertyByIdentifier(RgbwColorMapping.ColorToRgbwEffect.PropertyWhiteChannelMapping.Identifier);
            this.formulaProperty = (RuntimeProperty<string>)FindPropertyByIdentifier(RgbwColorMapping.ColorToRgbwEffect.PropertyFormula.Identifier);
            this.offsetProperty = (RuntimeProperty<float>)FindPropertyByIdentifier(RgbwColorMapping.ColorToRgbwEffect.PropertyOffset.Identifier);
            this.whiteMathFormula = new RgbMathExpressionCalculator();

            // Running each property through the change handler here fills whiteMode, offsetFactor
            // and the compiled formula before the first Render; without it they would keep their
            // default values until a property changes.
            this.OnPropertyChanged(this.whiteChannelProperty);
            this.OnPropertyChanged(this.offsetProperty);
            this.OnPropertyChanged(this.formulaProperty);
        }
#endregion //Constructors

        /// <summary>
        /// Effekterfassung ist ein API-CALL.
        /// </summary>
        ContentObjectType IEffect.Type
        {
            get { return base.Type; }
        }

#region IRenderEffect Member
        /// <summary>
        /// Führt die angewandte Vorschrift aus.
        /// </summary>
        /// <param name="position">Startposition des Renderns relativ zum Start des RenderKontextes.</param>
        /// <param name="length">Länge des Renderns, z.B. bei Umwandlung von VektorGrafiken.</param>
        /// <param name="startChannel">Startkanal (0-basierend) für den zu berechnenden Ausschnitt des Kanalbereichs.</param>
        /// <param name="channelCount">Anzahl der zu berechnenden Kanäle.</param>
        /// <returns>Ausgabe der Daten oder NULL, falls Daten an den vorigen Effekt geliefert werden.</returns>
        public ValueBuffer<RgbwColor>? Render(long position, long length, int startChannel, int channelCount)
        {
            ValueBuffer<RgbwColor>? targetBuffer = null;
            // An explicit cast: a null PreparedEffect stays null and leads to a null result, while
            // an effect of another element type throws InvalidCastException.
            IRenderEffect<TRenderContext, ProPhotoColor>? sourceEffect = (IRenderEffect<TRenderContext, ProPhotoColor>)this.PreparedEffect;

            if (sourceEffect != null)
            {
                targetBuffer = this.bufferManager.AllocateBuffer(channelCount);
                // The target buffer is allocated before the source renders, so on the null path
                // below it has to be released again.
                ValueBuffer<ProPhotoColor>? sourceBuffer = sourceEffect.Render(position, length, startChannel, channelCount);

                // Hintere Effekte liefern Daten unverändert
                if (sourceBuffer == null)
                {
                    targetBuffer.Release();
                    targetBuffer = null;
                }
                else
                {
                    unsafe
                    {
                        // Both arrays are pinned for pointer access; the loop reads and writes
                        // channelCount entries, so both buffers must hold at least that many.
                        fixed (RgbwColor* pTargetStart = targetBuffer.Data)
                        {
                            fixed (ProPhotoColor* pSourceStart = sourceBuffer.Data)
                            {
                                // One struct is reused across the loop; R, G, B and A are
                                // overwritten on each pass before it is stored.
                                RgbwColor targetColor = default(RgbwColor);

                                for (int i = 0; i < channelCount; i++)
                                {
                                    ProPhotoColor sourceColor = pSourceStart[i];

                                    targetColor.R = sourceColor.R;
                                    targetColor.G = sourceColor.G;
                                    targetColor.B = sourceColor.B;
                                    targetColor.A = sourceColor.A;

                                    switch (this.whiteMode)
                                    {
                                        case RgbwColorMapping.WhiteChannelMapping.MeanValue:
                                            // Example: R 0.6, G 0.3, B 0.0 with offsetFactor 0.1
                                            // gives W = 0.3 + 0.1 = 0.4.
                                            targetColor.W = ((sourceColor.R + sourceColor.G + sourceColor.B) / 3.0f) + this.offsetFactor;
                                            break;

                                        case RgbwColorMapping.WhiteChannelMapping.MinimumValue:
                                            targetColor.W = Math.Min(sourceColor.R, Math.Min(sourceColor.G, sourceColor.B)) + this.offsetFactor;
                                            break;

                                        case RgbwColorMapping.WhiteChannelMapping.MaximumValue:
                                            targetColor.W = Math.Max(sourceColor.R, Math.Max(sourceColor.G, sourceColor.B)) + this.offsetFactor;
                                            break;

                                        case RgbwColorMapping.WhiteChannelMapping.UndefinedValue:
                                            targetColor.W = 0.0f;
                                            break;

                                        case RgbwColorMapping.WhiteChannelMapping.OffsetValue:
                                            targetColor.W = this.offsetFactor;
                                            break;

                                        case RgbwColorMapping.WhiteChannelMapping.FormulaValue:
                                            // The parameters must be set before
                                            // EvaluateExpression, since the calculator takes the
                                            // current entry from its own fields; the result plus
                                            // offset is cast to float.
                                            this.whiteMathFormula.ParamR = sourceColor.R;
                                            this.whiteMathFormula.ParamG = sourceColor.G;
                                            this.whiteMathFormula.ParamB = sourceColor.B;
                                            targetColor.W = (float)(this.whiteMathFormula.EvaluateExpression() + this.offsetFactor);
                                            break;

                                        case RgbwColorMapping.WhiteChannelMapping.ConstantLuminance:
                                            // Subtracts only a third of the extracted white from
                                            // the color channels, where MaximumLuminance below
                                            // subtracts all of it.
                                            AutomaticWhiteBalance(sourceColor, ref targetColor, (1.0f / 3.0f));
                                            break;

                                        case RgbwColorMapping.WhiteChannelMapping.MaximumLuminance:
                                            AutomaticWhiteBalance(sourceColor, ref targetColor, 1.0f);
                                            break;
                                    }

                                    // White values from every mode end up in 0 to 1 here,
                                    // including offsets that push them out of range, e.g. 0.95 +
                                    // 0.1 becomes 1.0; R, G and B are not clamped.
                                    if (targetColor.W < 0.0f)
                                    {
                                        targetColor.W = 0.0f;
                                    }
                                    else if (targetColor.W > 1.0f)
                                    {
                                        targetColor.W = 1.0f;
                                    }

                                    pTargetStart[i] = targetColor;
                                }
                            }
                        }
                    }

                    // Only the source buffer is released; the filled target buffer goes to the
                    // caller.
                    sourceBuffer.Release();
                }
            }

            return targetBuffer;
        }
#endregion //IRenderEffect<RgbwColor> Member

        /// <summary>
        /// Autobalance
        /// </summary>
        private static void AutomaticWhiteBalance(in ProPhotoColor source, ref RgbwColor target, float relativeWhite)
        {
            // Scales the color channels by alpha before extracting white, so the written R, G, B
            // are alpha-weighted while A keeps the source alpha set in Render. Example: R 0.8, G
            // 0.5, B 0.4, A 0.5 gives 0.4, 0.25, 0.2; white is 0.2; with relativeWhite 1 the
            // result is R 0.2, G 0.05, B 0 and W 0.2.
            float sourceAlphaValue = source.A;

            float red = source.R * sourceAlphaValue;
            float green = source.G * sourceAlphaValue;
            float blue = source.B * sourceAlphaValue;

            // Starting at 1.0 caps the white value at 1 before taking the minimum of the three
            // channels.
            float white = 1.0f;
            white = (white < red) ? white : red;
            white = (white < green) ? white : green;
            white = (white < blue) ? white : blue;

            target.W = white;

            // Only the subtracted amount is scaled, as W already holds the full minimum; with
            // relativeWhite one third and white 0.2, about 0.0667 is subtracted from each channel.
            white = white * relativeWhite;
            target.R = red - white;
            target.G = green - white;
            target.B = blue - white;
        }

        /// <summary>
        /// Überschreibt Eigenschaft setzen, um Wert zu prüfen.
        /// </summary>
        /// <param name="property">Die Eigenschaft.</param>
        protected override void OnPropertyChanged(RuntimeProperty? property)
        {
            // A null property returns before the base handler runs.
            if (property == null)
            {
                return;
            }

            // Properties are matched by reference against the instances looked up in the
            // constructor; any other property only reaches the base handler.
            if (property == this.whiteChannelProperty)
            {
                this.whiteMode = this.whiteChannelProperty.Value;
            }
            else if (property == this.offsetProperty)
            {
                this.offsetFactor = this.offsetProperty.Value / 100.0f;
            }
            else if (property == this.formulaProperty)
            {
                string? expression = this.formulaProperty.Value;
                // Compiled once per change, so Render only sets parameters and evaluates.
                this.whiteMathFormula.CompileExpression(expression);
            }

            base.OnPropertyChanged(property);
        }
    }
}
