namespace Torverex.OldRenderEngine
{
    using System;
    using Base.Utils;
    using Content.Model;
    using Effects.Engine;
    using Scripting.Compatibility;

    /// <summary>
    /// Sends one chosen RGBA channel of the colour buffer through an intensity effect and writes
    /// the result back into that channel in place.
    /// </summary>
    internal sealed class ColorIntensityMapping<TRenderContext> : BasicPreparedEffect<TRenderContext>,
                                                                  ISimplePreparedEffect<TRenderContext, ProPhotoColor>
    {
        private readonly ValueBufferManager<HdrIntensity> bufferManager;
        private ColorIntensityMapping.RgbaChannel channel;

        public ColorIntensityMapping(RuntimeContent content, ContentObjectType type, Guid objectId, ValueBufferManager<HdrIntensity> bufferManager, object objectLocker)
            : base(content, type, objectId, ColorIntensityMapping.RgbaChannelEffect.PropertyNameEffect, objectLocker)
        {
            this.bufferManager = bufferManager;
        }

        #region ISimplePreparedEffect<ProPhotoColor> Member

        /// <summary>
        /// Führt die angewandte Vorschrift aus.
        /// </summary>
        /// <param name="position">Startposition des Renderns relativ zum Start des RenderKontextes.</param>
        /// <param name="length">Länge des Renderns, z.B. bei Umwandlung von VektorGrafiken.</param>
        /// <param name="startChannel">Startkanal (0-basierend) für den zu berechnenden Ausschnitt des Kanalbereichs.</param>
        /// <param name="buffer">Puffer mit den Farbdaten, deren gewählter Kanal bearbeitet wird.</param>
        /// <returns>Der bearbeitete Puffer.</returns>
        public ValueBuffer<ProPhotoColor> Render(long position, long length, int startChannel, ValueBuffer<ProPhotoColor> buffer)
        {
            // With no source effect the buffer passes through unchanged, but it still gains a
            // reference below.
            ISimplePreparedEffect<TRenderContext, HdrIntensity> sourceEffect = (ISimplePreparedEffect<TRenderContext, HdrIntensity>)this.PreparedEffect;
            if (sourceEffect != null)
            {
                {
                    int bufferLength = buffer.Length;
                    // The temporary buffer is the same length as the colour buffer, because both
                    // are indexed over the same range.
                    ValueBuffer<HdrIntensity> tmpBuffer = this.bufferManager.AllocateBuffer(bufferLength);
                    HdrIntensity[] pTmpBuffer = tmpBuffer.Data;
                    ProPhotoColor[] pColorBuffer = buffer.Data;

                    // A channel value not listed leaves the temporary intensities as allocated and
                    // also skips the write-back switch.
                    switch (this.channel)
                    {
                        case ColorIntensityMapping.RgbaChannel.Alpha:
                            for (int i = 0; i < bufferLength; i++) pTmpBuffer[i].I = pColorBuffer[i].A;
                            break;

                        case ColorIntensityMapping.RgbaChannel.Red:
                            for (int i = 0; i < bufferLength; i++) pTmpBuffer[i].I = pColorBuffer[i].R;
                            break;

                        case ColorIntensityMapping.RgbaChannel.Green:
                            for (int i = 0; i < bufferLength; i++) pTmpBuffer[i].I = pColorBuffer[i].G;
                            break;

                        case ColorIntensityMapping.RgbaChannel.Blue:
                            for (int i = 0; i < bufferLength; i++) pTmpBuffer[i].I = pColorBuffer[i].B;
                            break;
                    }

                    // Alpha is set to 1 so the intensity effect starts from full opacity. Any
                    // alpha it produces then scales the written channel.
                    for (int i = 0; i < bufferLength; i++) pTmpBuffer[i].A = 1.0f;
                    // The result comes back through pTmpBuffer, not intensityBuffer, so the
                    // intensity effect is expected to change tmpBuffer's data in place.
                    ValueBuffer<HdrIntensity> intensityBuffer = sourceEffect.Render(position, length, startChannel, tmpBuffer);
                    // tmpBuffer is released here, yet pTmpBuffer is still read afterwards. This
                    // relies on intensityBuffer holding a reference to the same storage.
                    tmpBuffer.Release();

                    switch (this.channel)
                    {
                        case ColorIntensityMapping.RgbaChannel.Alpha:
                            // The result is intensity times alpha. I=0.8 with A=0.5 writes 0.4.
                            for (int i = 0; i < bufferLength; i++) pColorBuffer[i].A = pTmpBuffer[i].I * pTmpBuffer[i].A;
                            break;

                        case ColorIntensityMapping.RgbaChannel.Red:
                            for (int i = 0; i < bufferLength; i++) pColorBuffer[i].R = pTmpBuffer[i].I * pTmpBuffer[i].A;
                            break;

                        case ColorIntensityMapping.RgbaChannel.Green:
                            for (int i = 0; i < bufferLength; i++) pColorBuffer[i].G = pTmpBuffer[i].I * pTmpBuffer[i].A;
                            break;

                        case ColorIntensityMapping.RgbaChannel.Blue:
                            for (int i = 0; i < bufferLength; i++) pColorBuffer[i].B = pTmpBuffer[i].I * pTmpBuffer[i].A;
                            break;
                    }

                    // intensityBuffer is released without a null check, so the source must always
                    // return a buffer.
                    intensityBuffer.Release();
                }
            }

            // The caller receives its own buffer back with one extra reference, which it has to
            // release.
            buffer.AddReference();
            return buffer;
        }
        #endregion //ISimplePreparedEffect<ProPhotoColor> Member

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
            // The channel is fixed at preparation time, so changes take effect only after
            // re-preparation.
            this.channel = GetPropertyValue<ColorIntensityMapping.RgbaChannel, ColorIntensityMapping.RgbaChannel>(ColorIntensityMapping.RgbaChannelEffect.PropertyChannel);
        }
    }
}
