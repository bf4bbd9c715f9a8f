using Torverex.Content.Model.ColorEffects;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.OldRenderEngine.Rendering.Clipping;
using Torverex.OldRenderEngine.Rendering.Data;
using Torverex.OldRenderEngine.Rendering.Faders;
using Torverex.Scripting.Compatibility;
using Torverex.OldRenderEngine.Engine.Channels.Specification;
using Torverex.OldRenderEngine.Engine.Core;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects
{
  /// <summary>
  /// Viererkanal-Management.
  /// </summary>
  internal sealed class ColorChannelsManager : GenericChannelsManager<ProPhotoColor>
  {
    /// <summary>
    /// Erzeugt ein neues ColorChannelsManager-Objekt.
    /// </summary>
    /// <param name="prefix">Id.</param>
    public ColorChannelsManager(string prefix)
      : base(prefix, RgbFaderFuncSpec.Class)
    {
    }

    /// <summary>
    /// Setzt eine Kanalsammlung auf die entsprechenden Initialwerte.
    /// </summary>
    /// <param name="values">Kanalsammlung.</param>
    protected override void ClearChannelValues(ChannelsValues<ProPhotoColor> values)
    {
      // Cleared channels start as black, the colour value for no output.
      values.Clear(ProPhotoColors.Black);
    }
  }
}
