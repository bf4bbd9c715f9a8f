using System;
using Torverex.Content.Model;
using Torverex.Content.Model.ColorIntensityMapping;
using Torverex.Contracts.Internal.Utils;
using Torverex.OldRenderEngine.Engine;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorIntensityMapping
{
  /// <summary>
  /// Farbeffektefabrik für DecolorizeEffect-Effekte.
  /// </summary>
  public sealed class DecolorizeEffectFactory<TPositiontype> : EffectFactory<HdrIntensity>
  {
    /// <summary>
    /// Erzeugt ein neues DecolorizeEffectFactory-Objekt.
    /// </summary>
    /// <param name="type">Typ des Effektes.</param>
    /// <param name="bufferManager">Gelieferter Farbpuffer-Manager.</param>
    public DecolorizeEffectFactory(ContentObjectType type, IValueBufferManager<HdrIntensity> bufferManager)
      : base(type, bufferManager)
    {
    }

    /// <summary>
    /// Erzeugt ein neue DecolorizeEffect-Instanz.
    /// </summary>
    /// <param name="owner">Besitzer.</param>
    /// <param name="id">Id des Objektes.</param>
    /// <param name="designTimeObjectIdentificator">Bezeichner im DesignTime-Inhalt.</param>
    /// <returns>
    /// Neu erzeugte und zurückgelieferte Instanz.
    /// </returns>
    public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id,
      object designTimeObjectIdentificator)
    {
      // Each instance gets the factory's intensity buffer manager, so all decolorize effects from
      // one factory allocate from the same pool.
      return new DecolorizeEffectImpl<TPositiontype>(owner, ManufacturedType, id, BufferManager,
        designTimeObjectIdentificator);
    }
  }
}
