/*
 * Declares the RGBW effect layer classes and types that serve as the items of LayeredRgbwEffect's
 * layer collections. They are built by EffectLayer's helpers. Each layer class gets the
 * same-dimension RGBW transform-effect property type, while LayeredRgbwEffect passes render-effect
 * types for its own reference.
 */
using static Torverex.Content.Model.ContentIdentifierPrefixes;
namespace Torverex.Content.Model.RgbwEffects.Effects
{
  public static class RgbwEffectLayer
  {
    #region Content class

    /// <summary>
    /// No RGBW parent class is passed here. The class comes entirely from EffectLayer.CreateClass
    /// with the 1D transform-effect type.
    /// </summary>
    public static readonly ContentClass Class1D =
      EffectLayer.CreateClass(
        BLOCKS_ContentObjectType_ThisAssembly + "Rgbw1DEffectLayer",
        Resources.Titles.T_ContentObjectTypeIdentifier_Rgbw1DEffectLayer,
        DescriptionTag.T_ContentObjectType_Rgbw1DEffectLayer,
        RgbwEffectPropertyTypes.TransformEffect1D);

    public static readonly ContentClass Class2D =
      EffectLayer.CreateClass(
        BLOCKS_ContentObjectType_ThisAssembly + "Rgbw2DEffectLayer",
        Resources.Titles.T_ContentObjectTypeIdentifier_Rgbw2DEffectLayer,
        DescriptionTag.T_ContentObjectType_Rgbw2DEffectLayer,
        RgbwEffectPropertyTypes.TransformEffect2D);

    public static readonly ContentClass Class3D =
      EffectLayer.CreateClass(
        BLOCKS_ContentObjectType_ThisAssembly + "Rgbw3DEffectLayer",
        Resources.Titles.T_ContentObjectTypeIdentifier_Rgbw3DEffectLayer,
        DescriptionTag.T_ContentObjectType_Rgbw3DEffectLayer,
        RgbwEffectPropertyTypes.TransformEffect3D);

    #endregion

    /// <summary>
    /// Declared after the three classes, since each type is built from its class.
    /// </summary>
    public static readonly ContentObjectType Type1D =
      EffectLayer.CreateType(
        BLOCKS_ContentObjectType_ThisAssembly + "Rgbw1DEffectLayer",
        Resources.Titles.T_ContentObjectTypeIdentifier_Rgbw1DEffectLayer,
        Class1D);

    public static readonly ContentObjectType Type2D =
      EffectLayer.CreateType(
        BLOCKS_ContentObjectType_ThisAssembly + "Rgbw2DEffectLayer",
        Resources.Titles.T_ContentObjectTypeIdentifier_Rgbw2DEffectLayer,
        Class2D);

    public static readonly ContentObjectType Type3D =
      EffectLayer.CreateType(
        BLOCKS_ContentObjectType_ThisAssembly + "Rgbw3DEffectLayer",
        Resources.Titles.T_ContentObjectTypeIdentifier_Rgbw3DEffectLayer,
        Class3D);
  }
}
