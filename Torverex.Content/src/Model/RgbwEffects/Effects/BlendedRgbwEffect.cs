/*
 * Declares the blended RGBW effect: a common Class under BlendedEffect.Class, plus three dimension
 * classes and types built by BlendedEffect's helpers. Each dimension class lists Class and that
 * dimension's RGBW transform-effect class as parents. Each is also handed the same-dimension
 * render-effect reference type and the shared BlendMode reference type. Class must stay above the
 * dimension classes because they list it.
 */
using static Torverex.Content.Model.ContentIdentifierPrefixes;
using System.Collections.Generic;

namespace Torverex.Content.Model.RgbwEffects.Effects
{
  public static class BlendedRgbwEffect
  {
    /// <summary>
    /// Child of BlendedEffect.Class. This class is the first entry in each dimension class's parent
    /// list below.
    /// </summary>
    public static readonly ContentClass Class = new ContentClass(
      BLOCKS_ContentClassIdentifier_ThisAssembly + "BlendedRgbwEffect",
      Resources.Titles.T_ContentClassIdentifier_BlendedRgbwEffect,
      DescriptionTag.T_ContentClassCategoryDescription_BlendedRgbwEffect,
      BlendedEffect.Class);

    /// <summary>
    /// Every dimension gets RgbwEffectPropertyTypes.BlendMode. Its target is
    /// RgbwEffectContentClasses.BlendMode, the class of each of the fifteen blend method types.
    /// </summary>
    public static readonly ContentClass Class1D = BlendedEffect.CreateClass(
      BLOCKS_ContentObjectType_ThisAssembly + "BlendedRgbw1DEffect",
      Resources.Titles.T_ContentObjectTypeIdentifier_BlendedRgbw1DEffect,
      DescriptionTag.T_ContentObjectType_BlendedRgbw1DEffect,
      new List<ContentClass> { Class, RgbwEffectContentClasses.TransformEffect1D },
      RgbwEffectPropertyTypes.RenderEffect1D,
      RgbwEffectPropertyTypes.BlendMode);

    public static readonly ContentClass Class2D = BlendedEffect.CreateClass(
      BLOCKS_ContentObjectType_ThisAssembly + "BlendedRgbw2DEffect",
      Resources.Titles.T_ContentObjectTypeIdentifier_BlendedRgbw2DEffect,
      DescriptionTag.T_ContentObjectType_BlendedRgbw2DEffect,
      new List<ContentClass> { Class, RgbwEffectContentClasses.TransformEffect2D },
      RgbwEffectPropertyTypes.RenderEffect2D,
      RgbwEffectPropertyTypes.BlendMode);

    public static readonly ContentClass Class3D = BlendedEffect.CreateClass(
      BLOCKS_ContentObjectType_ThisAssembly + "BlendedRgbw3DEffect",
      Resources.Titles.T_ContentObjectTypeIdentifier_BlendedRgbw3DEffect,
      DescriptionTag.T_ContentObjectType_BlendedRgbw3DEffect,
      new List<ContentClass> { Class, RgbwEffectContentClasses.TransformEffect3D },
      RgbwEffectPropertyTypes.RenderEffect3D,
      RgbwEffectPropertyTypes.BlendMode);

    /// <summary>
    /// Created after the classes, since BlendedEffect.CreateType receives the class instance. Each
    /// type reuses its class's identifier string.
    /// </summary>
    public static readonly ContentObjectType Type1D = BlendedEffect.CreateType(
      BLOCKS_ContentObjectType_ThisAssembly + "BlendedRgbw1DEffect",
      Resources.Titles.T_ContentObjectTypeIdentifier_BlendedRgbw1DEffect,
      Class1D);

    public static readonly ContentObjectType Type2D = BlendedEffect.CreateType(
      BLOCKS_ContentObjectType_ThisAssembly + "BlendedRgbw2DEffect",
      Resources.Titles.T_ContentObjectTypeIdentifier_BlendedRgbw2DEffect,
      Class2D);

    public static readonly ContentObjectType Type3D = BlendedEffect.CreateType(
      BLOCKS_ContentObjectType_ThisAssembly + "BlendedRgbw3DEffect",
      Resources.Titles.T_ContentObjectTypeIdentifier_BlendedRgbw3DEffect,
      Class3D);
  }
}
