namespace Torverex.OldRenderEngine
{
    using System;
    using Base.Utils;
    using Content.Model;
    using Effects.Engine;
    using Scripting.Compatibility;

    /// <summary>
    /// Turns an intensity stream from the prepared source effect into colours by looking each
    /// intensity up in a gradient. The gradient's alpha is multiplied by the source alpha.
    /// </summary>
    internal sealed class HdrIntensityColorizeEffect<TRenderContext> : BasicPreparedEffect<TRenderContext>,
                                                                       IRenderEffect<TRenderContext, ProPhotoColor>
    {
        private readonly ValueBufferManager<ProPhotoColor> bufferManager;
        private ProPhotoGradient gradient;

        public HdrIntensityColorizeEffect(RuntimeContent content, ContentObjectType type, Guid objectId, ValueBufferManager<ProPhotoColor> bufferManager, object objectLocker)
            : base(content, type, objectId, ColorIntensityMapping.ColorizeEffect.PropertyNameEffect, objectLocker)
        {
            this.bufferManager = bufferManager;
        }

        #region IRenderEffect<ProPhotoColor> Member

        /// <summary>
        /// Führt die angewandte Vorschrift aus.
        /// </summary>
        /// <param name="position">Startposition des Renderns relativ zum Start des RenderKontextes.</param>
        /// <param name="length">Länge des Renderns, z.B. bei Umwandlung von VektorGrafiken.</param>
        /// <param name="startChannel">Startkanal (0-basierend) für den zu berechnenden Ausschnitt des Kanalbereichs.</param>
        /// <param name="channelCount">Anzahl der zu berechnenden Kanäle.</param>
        /// <returns>Ausgabe der Daten oder NULL, falls Daten an den vorigen Effekt geliefert werden.</returns>
        public unsafe ValueBuffer<ProPhotoColor> Render(long position, long length, int startChannel, int channelCount)
        {
            ValueBuffer<ProPhotoColor> targetBuffer = null;
            // The prepared effect must produce HdrIntensity; a source of any other type makes this
            // cast throw instead of yielding null.
            IRenderEffect<TRenderContext, HdrIntensity> sourceEffect = (IRenderEffect<TRenderContext, HdrIntensity>)this.PreparedEffect;

            // Without a source or a gradient the method returns null, which tells the caller to
            // pass the data on unchanged.
            if ((sourceEffect != null) && (this.gradient != null))
            {
                // The target is allocated before the source renders, so it has to be released
                // again if the source answers null.
                targetBuffer = this.bufferManager.AllocateBuffer(channelCount);
                ValueBuffer<HdrIntensity> sourceBuffer = sourceEffect.Render(position, length, startChannel, channelCount);

                // Hintere Effekte liefern Daten unverändert
                if (sourceBuffer == null)
                {
                    // Release the unused target so it goes back to the buffer manager and is not
                    // held.
                    targetBuffer.Release();
                    targetBuffer = null;
                }
                else
                {
                    fixed (ProPhotoColor* pTargetStart = targetBuffer.Data)
                    {
                        fixed (HdrIntensity* pSourceStart = sourceBuffer.Data)
                        {
                            for (int i = 0; i < channelCount; i++)
                            {
                                // Intensities may lie outside 0..1 and are clamped before the
                                // gradient lookup; for example, 1.4 reads the colour at 1.0 and
                                // -0.2 reads the colour at 0.0.
                                float intensity = pSourceStart[i].I;

                                if (intensity < 0.0f) intensity = 0.0f;
                                if (intensity > 1.0f) intensity = 1.0f;

                                ProPhotoColor color = this.gradient.GetColor(intensity);
                                // The alpha is multiplied, never replaced. A gradient alpha of 0.5
                                // with a source alpha of 0.8 gives 0.4.
                                color.A = color.A * pSourceStart[i].A;
                                pTargetStart[i] = color;
                            }
                        }
                    }

                    // The source buffer is only read here, so it is released once the loop is
                    // done.
                    sourceBuffer.Release();
                }
            }
            return targetBuffer;
        }

        /// <summary>
        /// Effekterfassung ist ein API-CALL.
        /// </summary>
        ContentObjectType IEffect.Type
        {
            get { return base.Type; }
        }
        #endregion //IRenderEffect<ProPhotoColor> Member

        /// <summary>
        /// Einmalige Vorbereitung aller Daten für die effiziente Ausführung eines Effektes.
        /// </summary>
        /// <param name="position">Startposition des Renderns relativ zum Start des RenderKontextes.</param>
        /// <param name="length">Länge des Renderns, z.B. bei Umwandlung von VektorGrafiken.</param>
        protected override void OnPrepareRenderEffect(long position, long length)
        {
            base.OnPrepareRenderEffect(position, length);
            // The gradient is read once per preparation. Later property changes take effect only
            // after the next preparation.
            this.gradient = ((RuntimeProperty<ProPhotoGradient>)FindPropertyByIdentifier(ColorIntensityMapping.ColorizeEffect.PropertyNameGradient)).Value;
        }
    }
}
