/*
 * Declares one 3D RGBW render-effect class and its type through Span2DTo3DEffect's helpers,
 * passing the 2D RGBW render-effect reference type as input.
 */
using static Torverex.Content.Model.ContentIdentifierPrefixes;
using Torverex.Content.Model.PositionMappedEffects;

namespace Torverex.Content.Model.RgbwEffects.Effects
{
  public static class Span2DTo3DRgbwEffect
  {
    public static readonly ContentClass Class =
      Span2DTo3DEffect.CreateClass(
        BLOCKS_ContentObjectType_ThisAssembly + "Span2DTo3DRgbwEffect",
        Resources.Titles.T_ContentClassIdentifier_Span2DTo3DRgbwEffect,
        DescriptionTag.T_ContentObjectType_Span2DTo3DRgbwEffect,
        RgbwEffectContentClasses.RenderEffect3D,
        RgbwEffectPropertyTypes.RenderEffect2D);

    /// <summary>
    /// Shares the class's identifier string but uses a different title key than the class.
    /// </summary>
    public static readonly ContentObjectType Type =
      Span2DTo3DEffect.CreateType(
        BLOCKS_ContentObjectType_ThisAssembly + "Span2DTo3DRgbwEffect",
        Resources.Titles.T_ContentObjectTypeIdentifier_Span2DTo3DRgbwEffect,
        Class);
  }
}
