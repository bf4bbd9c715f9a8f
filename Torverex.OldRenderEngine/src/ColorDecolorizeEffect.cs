namespace Torverex.OldRenderEngine
{
    using System;
    using Base.Utils;
    using Content.Model;
    using Effects.Engine;
    using Scripting.Compatibility;

    /// <summary>
    /// Turns colours into intensities using a weighted RGB sum and keeps the source alpha
    /// unchanged.
    /// </summary>
    internal sealed class ColorDecolorizeEffect<TRenderContext> : BasicPreparedEffect<TRenderContext>,
                                                                  IRenderEffect<TRenderContext, HdrIntensity>
    {
        private readonly ValueBufferManager<HdrIntensity> bufferManager;

        public ColorDecolorizeEffect(RuntimeContent content, ContentObjectType type, Guid objectId, ValueBufferManager<HdrIntensity> bufferManager, object objectLocker)
            : base(content, type, objectId, ColorIntensityMapping.DecolorizeEffect.PropertyNameEffect, objectLocker)
        {
            this.bufferManager = bufferManager;
        }

        #region IRenderEffect<HdrIntensity> Member

        /// <summary>
        /// Führt die angewandte Vorschrift aus.
        /// </summary>
        /// <param name="position">Startposition des Renderns relativ zum Start des RenderKontextes.</param>
        /// <param name="length">Länge des Renderns, z.B. bei Umwandlung von VektorGrafiken.</param>
        /// <param name="startChannel">Startkanal (0-basierend) für den zu berechnenden Ausschnitt des Kanalbereichs.</param>
        /// <param name="channelCount">Anzahl der zu berechnenden Kanäle.</param>
        /// <returns>Ausgabe der Daten oder NULL, falls Daten an den vorigen Effekt geliefert werden.</returns>
        public unsafe ValueBuffer<HdrIntensity> Render(long position, long length, int startChannel, int channelCount)
        {
            ValueBuffer<HdrIntensity> targetBuffer = null;
            // The prepared effect must deliver ProPhotoColor, otherwise this cast throws.
            IRenderEffect<TRenderContext, ProPhotoColor> sourceEffect = (IRenderEffect<TRenderContext, ProPhotoColor>)this.PreparedEffect;

            if (sourceEffect != null)
            {
                // Allocated before the source renders, so it is released again when the source
                // returns null.
                targetBuffer = this.bufferManager.AllocateBuffer(channelCount);
                ValueBuffer<ProPhotoColor> sourceBuffer = sourceEffect.Render(position, length, startChannel, channelCount);

                // Hintere Effekte liefern Daten unverändert
                if (sourceBuffer == null)
                {
                    targetBuffer.Release();
                    targetBuffer = null;
                }
                else
                {
                    fixed (HdrIntensity* pTargetStart = targetBuffer.Data)
                    {
                        fixed (ProPhotoColor* pSourceStart = sourceBuffer.Data)
                        {
                            for (int i = 0; i < channelCount; i++)
                            {
                                ProPhotoColor color = pSourceStart[i];

                                // The weights add up to 1.0, so grey maps to its own value. For
                                // example, R=1, G=0, B=0 gives 0.3, and R=G=B=0.5 gives 0.5.
                                float intensity = 0.3f * color.R + 0.59f * color.G + 0.11f * color.B;
                                // Inputs outside 0..1 can push the sum out of range, so the result
                                // is clamped to 0..1.
                                if (intensity < 0.0f) intensity = 0.0f;
                                if (intensity > 1.0f) intensity = 1.0f;
                                HdrIntensity newIntensity = new HdrIntensity(intensity) {A = color.A};
                                pTargetStart[i] = newIntensity;
                            }
                        }
                    }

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
        #endregion //IRenderEffect<HdrIntensity> Member
    }
}
