/*
 * Lets an intensity effect work in place on a single channel of an RGBW buffer. Render copies the
 * channel picked during preparation into a temporary intensity buffer with alpha set to 1 and
 * hands that buffer to the source effect. It then writes intensity times alpha of the temporary
 * entries back into the same channel of the color buffer. The buffer passed in is always returned
 * with an extra reference, whether or not a source effect is connected.
 */
namespace Torverex.OldRenderEngine
{
    using System;
    using Base.Utils;
    using Content.Model;
    using Effects.Engine;
    using Scripting.Compatibility;

    internal sealed class HdrIntensityRgbwaMapping<TRenderContext> : BasicPreparedEffect<TRenderContext>, ISimplePreparedEffect<TRenderContext, RgbwColor>
    {
        private readonly ValueBufferManager<HdrIntensity> bufferManager;
        /// <summary>
        /// Set in OnPrepareRenderEffect, so Render relies on preparation having run first.
        /// </summary>
        private RgbwIntensityMapping.RgbwaChannel channel;

        public HdrIntensityRgbwaMapping(RuntimeContent content, ContentObjectType type, Guid objectId, ValueBufferManager<HdrIntensity> bufferManager, object? objectLocker)
            : base(content, type, objectId, RgbwIntensityMapping.RgbwaChannelEffect.PropertyNameEffect, objectLocker)
        {
            this.bufferManager = bufferManager;
        }

        #region ISimplePreparedEffect<RgbwColor> Member

        /// <summary>
        /// Führt die angewandte Vorschrift aus.
        /// </summary>
        /// <param name="position">Startposition des Renderns relativ zum Start des RenderKontextes.</param>
        /// <param name="length">Länge des Renderns, z.B. bei Umwandlung von VektorGrafiken.</param>
        /// <param name="startChannel">Startkanal (0-basierend) für den zu berechnenden Ausschnitt des Kanalbereichs.</param>
        /// <param name="buffer">Puffer mit den Farbdaten, deren gewählter Kanal bearbeitet wird.</param>
        /// <returns>Der bearbeitete Puffer.</returns>
        public ValueBuffer<RgbwColor> Render(long position, long length, int startChannel, ValueBuffer<RgbwColor> buffer)
        {
            // With a null source, the whole mapping is skipped and the buffer comes back
            // unchanged.
            ISimplePreparedEffect<TRenderContext, HdrIntensity>? sourceEffect = (ISimplePreparedEffect<TRenderContext, HdrIntensity>)this.PreparedEffect;
            if (sourceEffect != null)
            {
                int bufferLength = buffer.Length;
                // The temporary buffer has the color buffer's full length, so every entry of the
                // chosen channel is mapped, regardless of startChannel.
                ValueBuffer<HdrIntensity> tmpBuffer = this.bufferManager.AllocateBuffer(bufferLength);
                HdrIntensity[] pTmpBuffer = tmpBuffer.Data;
                RgbwColor[] pColorBuffer = buffer.Data;

                // Only the chosen one of the five channels is copied out; the others stay
                // untouched in the color buffer.
                switch (this.channel)
                {
                    case RgbwIntensityMapping.RgbwaChannel.Alpha:
                        for (int i = 0; i < bufferLength; i++)
                        {
                            pTmpBuffer[i].I = pColorBuffer[i].A;
                        }
                        break;

                    case RgbwIntensityMapping.RgbwaChannel.Red:
                        for (int i = 0; i < bufferLength; i++)
                        {
                            pTmpBuffer[i].I = pColorBuffer[i].R;
                        }
                        break;

                    case RgbwIntensityMapping.RgbwaChannel.Green:
                        for (int i = 0; i < bufferLength; i++)
                        {
                            pTmpBuffer[i].I = pColorBuffer[i].G;
                        }
                        break;

                    case RgbwIntensityMapping.RgbwaChannel.Blue:
                        for (int i = 0; i < bufferLength; i++)
                        {
                            pTmpBuffer[i].I = pColorBuffer[i].B;
                        }
                        break;

                    case RgbwIntensityMapping.RgbwaChannel.White:
                        for (int i = 0; i < bufferLength; i++)
                        {
                            pTmpBuffer[i].I = pColorBuffer[i].W;
                        }
                        break;
                }

                // Alpha 1 means that a source leaving alpha untouched has the intensity written
                // back unscaled.
                for (int i = 0; i < bufferLength; i++)
                {
                    pTmpBuffer[i].A = 1.0f;
                }

                // The temporary buffer is passed to the source; the buffer the source returns is
                // released further below.
                ValueBuffer<HdrIntensity>? intensityBuffer = sourceEffect.Render(position, length, startChannel, tmpBuffer);
                tmpBuffer.Release();

                // Example: an entry with I 0.8 and A 0.5 in the temporary array writes 0.4 into
                // the chosen channel.
                switch (this.channel)
                {
                    case RgbwIntensityMapping.RgbwaChannel.Alpha:
                        for (int i = 0; i < bufferLength; i++)
                        {
                            pColorBuffer[i].A = pTmpBuffer[i].I * pTmpBuffer[i].A;
                        }
                        break;

                    case RgbwIntensityMapping.RgbwaChannel.Red:
                        for (int i = 0; i < bufferLength; i++)
                        {
                            pColorBuffer[i].R = pTmpBuffer[i].I * pTmpBuffer[i].A;
                        }
                        break;

                    case RgbwIntensityMapping.RgbwaChannel.Green:
                        for (int i = 0; i < bufferLength; i++)
                        {
                            pColorBuffer[i].G = pTmpBuffer[i].I * pTmpBuffer[i].A;
                        }
                        break;

                    case RgbwIntensityMapping.RgbwaChannel.Blue:
                        for (int i = 0; i < bufferLength; i++)
                        {
                            pColorBuffer[i].B = pTmpBuffer[i].I * pTmpBuffer[i].A;
                        }
                        break;

                    case RgbwIntensityMapping.RgbwaChannel.White:
                        for (int i = 0; i < bufferLength; i++)
                        {
                            pColorBuffer[i].W = pTmpBuffer[i].I * pTmpBuffer[i].A;
                        }
                        break;
                }

                // Releases the buffer the source returned, just as the temporary buffer was
                // released above.
                intensityBuffer.Release();
            }

            // The caller gets its own reference to the buffer it passed in, on both paths.
            buffer.AddReference();
            return buffer;
        }
        #endregion //ISimplePreparedEffect<RgbwColor> Member

        /// <summary>
        /// Effekterfassung ist ein API-CALL.
        /// </summary>
        ContentObjectType IEffect.Type
        {
            get { return base.Type; }
        }

        /// <summary>
        /// Einmalige Vorbereitung aller Daten für die effiziente Ausführung eines Effektes.
        /// </summary>
        /// <param name="position">Startposition des Renderns relativ zum Start des RenderKontextes.</param>
        /// <param name="length">Länge des Renderns, z.B. bei Umwandlung von VektorGrafiken.</param>
        /// <exception cref="System.InvalidOperationException"> 
        /// Die Parameterwerte des Effekts erfüllen nicht die notwendigen Voraussetzungen. 
        /// Oder: Der Effekte braucht mehr als einen Quelleffekten, ist aber nur mit einem verbunden.
        /// Oder: Der Effekt ist mit keinen Quelleffekten verbunden, braucht aber wenigstens einen.
        /// </exception>
        protected override void OnPrepareRenderEffect(long position, long length)
        {
            base.OnPrepareRenderEffect(position, length);
            // Read after the base preparation and kept for all Render calls until the next
            // preparation.
            this.channel = GetPropertyValue<RgbwIntensityMapping.RgbwaChannel, RgbwIntensityMapping.RgbwaChannel>(RgbwIntensityMapping.RgbwaChannelEffect.PropertyChannel);
        }
    }
}
