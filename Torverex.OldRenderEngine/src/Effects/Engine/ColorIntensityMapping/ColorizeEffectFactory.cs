using System;
using Torverex.Content.Model;
using Torverex.Content.Model.ColorIntensityMapping;
using Torverex.Contracts.Internal.Utils;
using Torverex.OldRenderEngine.Engine;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorIntensityMapping
{
  /// <summary>
  /// Farbeffektefabrik für ColorizeEffect-Effekte.
  /// </summary>
  public sealed class ColorizeEffectFactory<TPositionType> : EffectFactory<ProPhotoColor>
  {
    /// <summary>
    /// Erzeugt ein neues ColorizeEffectFactory-Objekt.
    /// </summary>
    /// <param name="type">Typ des Effektes.</param>
    /// <param name="bufferManager">Gelieferter Farbpuffer-Manager.</param>
    public ColorizeEffectFactory(ContentObjectType type, IValueBufferManager<ProPhotoColor> bufferManager)
      : base(type, bufferManager)
    {
    }

    /// <summary>
    /// Erzeugt eine neue ColorizeEffect-Instanz.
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
      // Each instance gets the factory's colour buffer manager, so all colorize effects from one
      // factory allocate from the same pool.
      return new ColorizeEffectImpl<TPositionType>(owner, ManufacturedType, id, BufferManager,
        designTimeObjectIdentificator);
    }
  }
}
