#pragma warning disable SA1402 // File may only contain a single type
#pragma warning disable SA1649 // File name must match first type name

namespace Torverex.OldRenderEngine
{
    using System;
    using Base.Utils;
    using Content.Model;
    using Effects.Engine;
    using Scripting.Compatibility;

    /// <summary>
    /// Converts RGBW to colour by copying RGB and alpha. The W channel is dropped and not folded
    /// back into RGB.
    /// </summary>
    internal sealed class RgbwColorColorMapping<TRenderContext> : BasicPreparedEffect<TRenderContext>,
                                                                  IRenderEffect<TRenderContext, ProPhotoColor>
    {
        private readonly ValueBufferManager<ProPhotoColor> bufferManager;

        public RgbwColorColorMapping(RuntimeContent content, ContentObjectType type, Guid objectId, ValueBufferManager<ProPhotoColor> bufferManager, object? objectLocker)
            : base(content, type, objectId, RgbwColorMapping.RgbwToColorEffect.PropertyNameEffect, objectLocker)
        {
            this.bufferManager = bufferManager;
        }

        #region IRenderEffect<ProPhotoColor> Member

        /// <summary>
        /// Führt die angewandte Vorschrift aus.
        /// </summary>
        /// <param name="position">Startposition des Renderns relativ zum Start des RenderKontextes.</param>
        /// <param name="length">Länge des Renderns, z.B. bei Umwandlung von Vektorgrafiken.</param>
        /// <param name="startChannel">Startkanal (0-basierend) für den zu berechnenden Ausschnitt des Kanalbereichs.</param>
        /// <param name="channelCount">Anzahl der zu berechnenden Kanäle.</param>
        /// <returns>Ausgabe der Daten oder NULL, falls Daten an den vorigen Effekt geliefert werden.</returns>
        public unsafe ValueBuffer<ProPhotoColor>? Render(long position, long length, int startChannel, int channelCount)
        {
            ValueBuffer<ProPhotoColor>? targetBuffer = null;
            // The prepared effect must deliver RgbwColor, otherwise this cast throws.
            IRenderEffect<TRenderContext, RgbwColor>? sourceEffect = (IRenderEffect<TRenderContext, RgbwColor>)this.PreparedEffect;

            if (sourceEffect != null)
            {
                // Allocated before the source renders, so it is released again when the source
                // returns null.
                targetBuffer = this.bufferManager.AllocateBuffer(channelCount);
                ValueBuffer<RgbwColor>? sourceBuffer = sourceEffect.Render(position, length, startChannel, channelCount);

                // Hintere Effekte liefern Daten unverändert
                if (sourceBuffer == null)
                {
                    targetBuffer.Release();
                    targetBuffer = null;
                }
                else
                {
                    fixed (ProPhotoColor* pTargetStart = targetBuffer.Data)
                    {
                        fixed (RgbwColor* pSourceStart = sourceBuffer.Data)
                        {
                            for (int i = 0; i < channelCount; i++)
                            {
                                RgbwColor sourceColor = pSourceStart[i];

                                // Any white that the forward conversion moved out of RGB is lost
                                // here, so the round trip is not exact for the balance modes.
                                ProPhotoColor color = new ProPhotoColor(sourceColor.R, sourceColor.G, sourceColor.B, sourceColor.A);
                                pTargetStart[i] = color;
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
        #endregion //IRenderEffect<ProPhotoColor> Member
    }
}
