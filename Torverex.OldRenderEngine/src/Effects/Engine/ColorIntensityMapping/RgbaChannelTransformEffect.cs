using System;
using Torverex.Content.Model;
using Torverex.Content.Model.ColorIntensityMapping;
using Torverex.Contracts.Internal.Utils;
using Torverex.OldRenderEngine.Engine.Core;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorIntensityMapping
{
  /// <summary>
  /// Effekt, der Kanäle im 3D-Farbwert-Vektorraum transformiert.
  /// </summary>
  internal sealed class RgbaChannelTransformEffect<TPositionType>
    : EffectInstanceImpl<TPositionType>, IInPlaceRenderEffect<TPositionType, ProPhotoColor>, IEffect
  {
    /// <summary>
    /// Manager für Intensitätswerte-Puffer.
    /// </summary>
    private readonly IValueBufferManager<HdrIntensity> intensityBufferManager;

    /// <summary>
    /// Kanal.
    /// </summary>
    private RgbaChannel channel;

    /// <summary>
    /// Erzeugt eine neue RgbaChannelTransformEffect-Instanz.
    /// </summary>
    /// <param name="owner">Besitzer.</param>
    /// <param name="type">Inhaltsobjekt-Typ der Instanz.</param>
    /// <param name="id">Id der Instanz.</param>
    /// <param name="intensityBufferManager">Verwaltungsinstanz für Intensitätswerte-Puffer.</param>
    /// <param name="designTimeObjectIdentificator">Bezeichner im DesignTime-Inhalt.</param>
    public RgbaChannelTransformEffect(RuntimeContent owner, ContentObjectType type, Guid id,
      IValueBufferManager<HdrIntensity> intensityBufferManager, object designTimeObjectIdentificator)
      : base(owner, type, id, RgbaChannelEffect.PropertyNameEffect, designTimeObjectIdentificator)
    {
      this.intensityBufferManager = intensityBufferManager;
    }

    #region IInPlaceRenderEffect<TPositionType,ProPhotoColor> Members

    /// <summary>
    /// Ruft in den angegebenen Farbwerten-Puffer Farbwerte für die angegebene Sequenz ab.
    /// </summary>
    /// <param name="position">Startposition der Sequenz.</param>
    /// <param name="length">Länge der Sequenz.</param>
    /// <param name="startChannel">Startkanal.</param>
    /// <param name="resultBuffer">Puffer mit gewünschten Farbwerten.</param>
    public IValueBuffer<ProPhotoColor> Render(long position, long length, int startChannel,
      IValueBuffer<ProPhotoColor> resultBuffer)
    {
      // Replaces one RGBA channel of the given colour buffer with the result of an intensity
      // effect applied to that channel.
      IInPlaceRenderEffect<TPositionType, HdrIntensity> preparedEffect =
        (IInPlaceRenderEffect<TPositionType, HdrIntensity>) PreparedEffect;

      if (preparedEffect != null)
      {
        int channelCount = resultBuffer.Length;
        // Temporary buffer sized to the colour buffer, one intensity per colour channel.
        IValueBuffer<HdrIntensity> intensityBuffer = intensityBufferManager.AllocateBuffer(channelCount);
        HdrIntensity[] intensities = intensityBuffer.Data;
        ProPhotoColor[] colors = resultBuffer.Data;

        // Kanal fremziehen
        switch (channel)
        {
          case RgbaChannel.Alpha:
            for (int i = 0; i < channelCount; ++i)
              intensities[i].I = colors[i].A;
            break;

          case RgbaChannel.Red:
            for (int i = 0; i < channelCount; ++i)
              intensities[i].I = colors[i].R;
            break;

          case RgbaChannel.Green:
            for (int i = 0; i < channelCount; ++i)
              intensities[i].I = colors[i].G;
            break;

          case RgbaChannel.Blue:
            for (int i = 0; i < channelCount; ++i)
              intensities[i].I = colors[i].B;
            break;
        }

        // araus folgt: Alphawerte auf 1.0 initialisieren; d.h., evtl. alpha von Faderkanal wird ignoriert!
        for (int i = 0; i < channelCount; ++i)
          intensities[i].A = 1.0f;

        // dann vorhandenen Effekt ausführen
        IValueBuffer<HdrIntensity> effectResult = preparedEffect.Render(position, length, startChannel, intensityBuffer);

        // Released before use of intensities below; the loops that follow read the array through
        // the local reference.
        intensityBuffer.Release();

        // und Kanal reinschreiben
        switch (channel)
        {
          // The written value is I*A, so an inner effect that lowers alpha scales the channel
          // down; I 0.8 with A 0.5 gives 0.4.
          case RgbaChannel.Alpha:
            for (int i = 0; i < channelCount; ++i)
              colors[i].A = intensities[i].I*intensities[i].A;
            break;

          case RgbaChannel.Red:
            for (int i = 0; i < channelCount; ++i)
              colors[i].R = intensities[i].I*intensities[i].A;
            break;

          case RgbaChannel.Green:
            for (int i = 0; i < channelCount; ++i)
              colors[i].G = intensities[i].I*intensities[i].A;
            break;

          case RgbaChannel.Blue:
            for (int i = 0; i < channelCount; ++i)
              colors[i].B = intensities[i].I*intensities[i].A;
            break;
        }

        // Ergebnis freigeben
        effectResult.Release();
      }

      // Sachbearbeitung für acquire/release gemäß Vertrag
      resultBuffer.AddReference();

      // A reference is added even when no inner effect exists, so the caller always owns one
      // reference to the returned buffer.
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
      // The channel is read once here and stays fixed for all renders until resources are taken
      // again.
      base.AddUsedResources(position, length);

      // Eigenschaft ermitteln - nicht chronomorph
      channel =
        GetPropertyValue<RgbaChannel, RgbaChannel>(
          (ContentObjectPropertyDescriptor<RgbaChannel, RgbaChannel>) RgbaChannelEffect.PropertyChannel);
    }

    #endregion
  }
}
