using Torverex.OldRenderEngine.Effects.Engine.ColorEffects.Effects;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects
{
  /// <summary>
  /// The aspect-ratio adjustment under its other name: see
  /// <see cref="RatioMappingExtension.GetRatioDependentSize"/>.
  /// </summary>
  internal static class AspectRatioHelper
  {
    /// <summary>
    /// Adjusts width and height to the effect's aspect-ratio mode for the given target ratio.
    /// </summary>
    public static void Adjust(RenderEffectImpl<Vector2D, ProPhotoColor> effect, double ratio, ref double width, ref double height)
    {
      effect.GetRatioDependentSize(ratio, ref width, ref height);
    }
  }
}
