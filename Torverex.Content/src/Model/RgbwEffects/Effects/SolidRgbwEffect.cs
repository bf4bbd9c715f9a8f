/*
 * Declares solid-value RGBW render effects in 1D, 2D and 3D using SolidChannelValueEffect's
 * helpers. Each dimension class is a child of that dimension's RGBW render-effect class. Each uses
 * RgbwColorProperty.Type as its value type, with RgbwColors.Black as the default. The types are
 * then created from those classes, reusing their identifiers.
 */
using static Torverex.Content.Model.ContentIdentifierPrefixes;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model.RgbwEffects.Effects
{
  public static class SolidRgbwEffect
  {
    /// <summary>
    /// The three dimensions share value type and default. Only identifier, title, description and
    /// parent class change.
    /// </summary>
    public static readonly ContentClass Class1D =
        SolidChannelValueEffect.CreateClass(
          BLOCKS_ContentObjectType_ThisAssembly + "SolidRgbw1DEffect",
          Resources.Titles.T_ContentObjectTypeIdentifier_SolidRgbw1DEffect,
          DescriptionTag.T_ContentObjectType_SolidRgbw1DEffect,
          RgbwEffectContentClasses.RenderEffect1D,
          RgbwColorProperty.Type,
          RgbwColors.Black);
    public static readonly ContentClass Class2D =
        SolidChannelValueEffect.CreateClass(
          BLOCKS_ContentObjectType_ThisAssembly + "SolidRgbw2DEffect",
          Resources.Titles.T_ContentObjectTypeIdentifier_SolidRgbw2DEffect,
          DescriptionTag.T_ContentObjectType_SolidRgbw2DEffect,
          RgbwEffectContentClasses.RenderEffect2D,
          RgbwColorProperty.Type,
          RgbwColors.Black);
    public static readonly ContentClass Class3D =
      SolidChannelValueEffect.CreateClass(
        BLOCKS_ContentObjectType_ThisAssembly + "SolidRgbw3DEffect",
        Resources.Titles.T_ContentObjectTypeIdentifier_SolidRgbw3DEffect,
        DescriptionTag.T_ContentObjectType_SolidRgbw3DEffect,
        RgbwEffectContentClasses.RenderEffect3D,
        RgbwColorProperty.Type,
        RgbwColors.Black);

    /// <summary>
    /// Receives the class built above. The 1D type and class share the SolidRgbw1DEffect
    /// identifier.
    /// </summary>
    public static readonly ContentObjectType Type1D =
      SolidChannelValueEffect.CreateType(
        BLOCKS_ContentObjectType_ThisAssembly + "SolidRgbw1DEffect",
        Resources.Titles.T_ContentObjectTypeIdentifier_SolidRgbw1DEffect,
        Class1D);
    public static readonly ContentObjectType Type2D =
      SolidChannelValueEffect.CreateType(
        BLOCKS_ContentObjectType_ThisAssembly + "SolidRgbw2DEffect",
        Resources.Titles.T_ContentObjectTypeIdentifier_SolidRgbw2DEffect,
        Class2D);
    public static readonly ContentObjectType Type3D =
      SolidChannelValueEffect.CreateType(
        BLOCKS_ContentObjectType_ThisAssembly + "SolidRgbw3DEffect",
        Resources.Titles.T_ContentObjectTypeIdentifier_SolidRgbw3DEffect,
        Class3D);
  }
}
