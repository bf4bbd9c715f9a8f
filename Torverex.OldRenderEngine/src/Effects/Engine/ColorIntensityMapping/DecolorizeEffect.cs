using System;
using Torverex.Content.Model;
using Torverex.Content.Model.ColorIntensityMapping;
using Torverex.Contracts.Internal.Utils;
using Torverex.OldRenderEngine.Engine.Core;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorIntensityMapping
{
  /// <summary>
  /// Effekt, der Farbwerte entfärbt.
  /// </summary>
  internal sealed class DecolorizeEffect<TPositiontype>
    : EffectInstanceImpl<TPositiontype>, IRenderEffect<TPositiontype, HdrIntensity>, IEffect
  {
    /// <summary>
    /// Verwaltungsinstanz für Intensitätswerte-Puffer.
    /// </summary>
    private readonly IValueBufferManager<HdrIntensity> intensityBufferManager;

    /// <summary>
    /// Erzeugt eine neue DecolorizeEffect-Instanz.
    /// </summary>
    /// <param name="owner">Besitzer.</param>
    /// <param name="type">Inhaltsobjekttyp der Instanz.</param>
    /// <param name="id">Id der Instanz.</param>
    /// <param name="intensityBufferManager">Verwaltungsinstanz für Intensitätswerte-Puffer.</param>
    /// <param name="designTimeObjectIdentificator">Bezeichner im DesignTime-Inhalt.</param>
    public DecolorizeEffect(RuntimeContent owner, ContentObjectType type, Guid id,
      IValueBufferManager<HdrIntensity> intensityBufferManager, object designTimeObjectIdentificator)
      : base(owner, type, id, DecolorizeEffect.PropertyNameEffect, designTimeObjectIdentificator)
    {
      this.intensityBufferManager = intensityBufferManager;
    }

    #region IRenderEffect<TPositionType,HdrIntensity> members

    /// <summary>
    /// Ruft in den angegebenen Intensitätswerten-Puffer Intensitätswerte für die angegebene Sequenz ab.
    /// </summary>
    /// <param name="position">Startposition der Sequenz.</param>
    /// <param name="length">Länge der Sequenz.</param>
    /// <param name="startChannel">Startkanal.</param>
    /// <param name="channelCount">Anzahl Kanäle.</param>
    /// <returns>
    /// Puffer mit gewünschten Intensitätswerten.
    /// </returns>
    public unsafe IValueBuffer<HdrIntensity> Render(long position, long length, int startChannel, int channelCount)
    {
      IValueBuffer<HdrIntensity> resultBuffer = null;

      // Nur, wenn ein Effekt vorhanden ist ...
      IRenderEffect<TPositiontype, ProPhotoColor> preparedEffect =
        (IRenderEffect<TPositiontype, ProPhotoColor>) PreparedEffect;

      // Without an inner effect nothing is rendered and null is returned.
      if (preparedEffect != null)
      {
        // Puffer anfordern
        resultBuffer = intensityBufferManager.AllocateBuffer(channelCount);

        // vom Effekt gelieferte Farbwerte abfragen
        IValueBuffer<ProPhotoColor> effectResult = preparedEffect.Render(position, length, startChannel, channelCount);

        // The inner effect may return null; the buffer already taken must be released then.
        if (effectResult == null)
        {
          // Nichts zum Rendern vorhanden -> Ergebnis freigeben
          resultBuffer.Release();
          resultBuffer = null;
        }
        else
        {
          // Abgefragten Farbwerte zu Intensitätswerten entfärben.
          fixed (HdrIntensity* pResultBase = resultBuffer.Data)
          {
            fixed (ProPhotoColor* pSourceBase = effectResult.Data)
            {
              for (int i = 0; i < channelCount; ++i)
              {
                // Quellfarbwert entfärben
                ProPhotoColor color = pSourceBase[i];
                // Weighted luminance of the colour; pure green 1.0 gives 0.59, white gives 1.0.
                float intensity = 0.3f * color.R + 0.59f * color.G + 0.11f * color.B;

                // Intensiätswert abklippen
                if (intensity < 0.0f)
                  intensity = 0.0f;
                // Clipped to 0..1 so out-of-range colour components do not produce HDR
                // intensities.
                if (intensity > 1.0f)
                  intensity = 1.0f;

                // Entfärbung übernehmen
                pResultBase[i] = new HdrIntensity(intensity) {A = color.A};
              }
            }
          }

          // Abgefragte Farbwerte freigeben
          effectResult.Release();
        }
      }

      return resultBuffer;
    }

    #endregion

    #region IEffect members

    /// <summary>
    /// Liefert den Inhaltsobjekttyp des Effektes.
    /// </summary>
    ContentObjectType IEffect.Type
    {
      get { return base.Type; }
    }

    #endregion
  }
}
