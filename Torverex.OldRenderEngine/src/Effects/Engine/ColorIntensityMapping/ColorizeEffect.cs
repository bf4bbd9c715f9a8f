using System;
using Torverex.Content.Model;
using Torverex.Content.Model.ColorIntensityMapping;
using Torverex.Contracts.Internal.Utils;
using Torverex.OldRenderEngine.Engine.Core;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorIntensityMapping
{
  /// <summary>
  /// Effekt, der Mischpartikel einfärbt.
  /// </summary>
  internal sealed class ColorizeEffect<TPositionType> : EffectInstanceImpl<TPositionType>,
    IRenderEffect<TPositionType, ProPhotoColor>, IEffect
  {
    /// <summary>
    /// Verwaltungsinstanz für Farbwerte-Puffer.
    /// </summary>
    private readonly IValueBufferManager<ProPhotoColor> colorBufferManager;

    /// <summary>
    /// Farbverlauf.
    /// </summary>
    private ProPhotoGradient gradient;

    /// <summary>
    /// Erzeugt eine neue ColorizeEffect-Instanz.
    /// </summary>
    /// <param name="owner">Besitzer.</param>
    /// <param name="type">Inhaltsobjekttyp der Instanz.</param>
    /// <param name="id">Id der Instanz.</param>
    /// <param name="colorBufferManager">Verwaltungsinstanz für Farbwerte-Puffer.</param>
    /// <param name="designTimeObjectIdentificator">Bezeichner im DesignTime-Inhalt.</param>
    public ColorizeEffect(RuntimeContent owner, ContentObjectType type, Guid id,
      IValueBufferManager<ProPhotoColor> colorBufferManager, object designTimeObjectIdentificator)
      : base(owner, type, id, ColorizeEffect.PropertyNameEffect, designTimeObjectIdentificator)
    {
      this.colorBufferManager = colorBufferManager;
    }

    #region IRenderEffect<TPositionType,ProPhotoColor> members

    /// <summary>
    /// Ruft in den angegebenen Farbwerten-Puffer Farbwerte für die angegebene Sequenz ab.
    /// </summary>
    /// <param name="position">Startposition der Sequenz.</param>
    /// <param name="length">Länge der Sequenz.</param>
    /// <param name="startChannel">Startkanal.</param>
    /// <param name="channelCount">Anzahl Kanäle.</param>
    /// <returns>
    /// Puffer mit gewünschten Farbwerten.
    /// </returns>
    public unsafe IValueBuffer<ProPhotoColor> Render(long position, long length, int startChannel, int channelCount)
    {
      IValueBuffer<ProPhotoColor> resultBuffer = null;

      // Nur, wenn Effekt vorhanden ...
      IRenderEffect<TPositionType, HdrIntensity> preparedEffect =
        (IRenderEffect<TPositionType, HdrIntensity>) PreparedEffect;

      // Without both an inner effect and a gradient nothing is rendered and null is returned;
      // callers must handle a null buffer.
      if (preparedEffect != null && gradient != null)
      {
        // Puffer anfordern
        resultBuffer = colorBufferManager.AllocateBuffer(channelCount);

        // vom Effekt gelieferte Intensitätswerte abfragen
        IValueBuffer<HdrIntensity> effectResult = preparedEffect.Render(position, length, startChannel, channelCount);

        // The inner effect may return null; the buffer already taken must then be released so it
        // is not lost from the pool.
        if (effectResult == null)
        {
          // Nichts zum Rendern vorhanden -> Ergebnis freigeben
          resultBuffer.Release();
          resultBuffer = null;
        }
        else
        {
          // Abgefragte Intensitätswerte zu Farbwerten finalisieren
          fixed (ProPhotoColor* pResultBase = resultBuffer.Data)
          {
            fixed (HdrIntensity* pSourceBase = effectResult.Data)
            {
              // Reads channelCount elements from the inner result, so the inner effect must return
              // at least channelCount values.
              for (int i = 0; i < channelCount; ++i)
              {
                // Quellintensität klippen
                float intensity = pSourceBase[i].I;
                // The gradient is looked up only in the range 0 to 1; HDR values above 1 all map
                // to the colour at 1.
                if (intensity < 0f)
                  intensity = 0f;
                if (intensity > 1f)
                  intensity = 1f;

                // Farbwert in Quellintensitätswert einfärben.
                ProPhotoColor color = gradient.GetColor(intensity);
                // The gradient colour's own alpha is scaled by the intensity alpha, so a
                // transparent intensity yields a transparent colour.
                color.A *= pSourceBase[i].A;

                // Einfärbung übernehmen
                pResultBase[i] = color;
              }
            }
          }

          // Abgefragte Intensitätswerte freigeben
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

    #region ContentObject members

    /// <summary>
    /// Fügt der Laufzeit-Ressourcensammlung Ressourcen hinzu, bzw. setzt diese in Verwendung.
    /// </summary>
    /// <param name="position">Warteschlangenposition des Aufrufs.</param>
    /// <param name="length">Gesamtzahl Elemente im Inhalt.</param>
    protected override void AddUsedResources(long position, long length)
    {
      base.AddUsedResources(position, length);

      // The gradient is read once when resources are taken into use, not per render; a cast
      // failure here throws if the property has another type.
      gradient =
        ((RuntimeProperty<ProPhotoGradient>) FindPropertyByIdentifier(ColorizeEffect.PropertyNameGradient)).Value;
    }

    #endregion
  }
}
