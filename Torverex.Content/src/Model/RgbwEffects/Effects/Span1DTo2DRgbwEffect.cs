/*
 * Declares one 2D RGBW render-effect class and its type through Span1DTo2DEffect's helpers,
 * passing the 1D RGBW render-effect reference type as input.
 */
using static Torverex.Content.Model.ContentIdentifierPrefixes;
using Torverex.Content.Model.PositionMappedEffects;

namespace Torverex.Content.Model.RgbwEffects.Effects
{
  public static class Span1DTo2DRgbwEffect
  {
    public static readonly ContentClass Class =
      Span1DTo2DEffect.CreateClass(
        BLOCKS_ContentObjectType_ThisAssembly + "Span1DTo2DRgbwEffect",
        Resources.Titles.T_ContentClassIdentifier_Span1DTo2DRgbwEffect,
        DescriptionTag.T_ContentObjectType_Span1DTo2DRgbwEffect,
        RgbwEffectContentClasses.RenderEffect2D,
        RgbwEffectPropertyTypes.RenderEffect1D);

    /// <summary>
    /// Shares the class's identifier string but uses a different title key than the class.
    /// </summary>
    public static readonly ContentObjectType Type =
      Span1DTo2DEffect.CreateType(
        BLOCKS_ContentObjectType_ThisAssembly + "Span1DTo2DRgbwEffect",
        Resources.Titles.T_ContentObjectTypeIdentifier_Span1DTo2DRgbwEffect,
        Class);
  }
}
