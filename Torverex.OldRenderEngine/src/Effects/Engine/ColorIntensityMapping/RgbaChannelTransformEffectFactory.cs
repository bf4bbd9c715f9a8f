using System;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Utils;
using Torverex.OldRenderEngine.Engine.Core;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorIntensityMapping
{
  /// <summary>
  /// Farbeffekte-Fabrik für RgbaChannelTransformEffectFactory-Effekte.
  /// </summary>
  public sealed class RgbaChannelTransformEffectFactory<TPositionType> : EffectFactory<ProPhotoColor>
  {
    /// <summary>
    /// Manager für Intensitätswert-Puffer.
    /// </summary>
    private readonly IValueBufferManager<HdrIntensity> intensityBufferManager;

    /// <summary>
    /// Erzeugt ein neues RgbaChannelTransformEffectFactory-Objekt.
    /// </summary>
    /// <param name="manufacturedType">Typ des Effektes.</param>
    /// <param name="colorBufferManager">Verwaltungsinstanz für Farbwerte-Puffer.</param>
    /// <param name="intensityBufferManager">Verwaltungsinstanz für Intensitätswerte-Puffer.</param>
    public RgbaChannelTransformEffectFactory(ContentObjectType manufacturedType,
      IValueBufferManager<ProPhotoColor> colorBufferManager, IValueBufferManager<HdrIntensity> intensityBufferManager)
      : base(manufacturedType, colorBufferManager)
    {
      // Kept for the created effects, which move one colour channel through an intensity buffer;
      // the colour manager goes to the base factory.
      this.intensityBufferManager = intensityBufferManager;
    }

    /// <summary>
    /// Erzeugt eine neue RgbaChannelTransformEffect-Instanz.
    /// </summary>
    /// <param name="owner">Besitzer.</param>
    /// <param name="id">Id.</param>
    /// <param name="designTimeObjectIdentificator">Bezeichner im DesignTime-Inhalt.</param>
    /// <returns>
    /// Neu erzeugte und zurückgelieferte Instanz.
    /// </returns>
    public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id,
      object designTimeObjectIdentificator)
    {
      // The effect works in place on the caller's colour buffer, so it is given only the intensity
      // manager.
      return new RgbaChannelTransformEffectImpl<TPositionType>(owner, ManufacturedType, id, intensityBufferManager,
        designTimeObjectIdentificator);
    }
  }
}
