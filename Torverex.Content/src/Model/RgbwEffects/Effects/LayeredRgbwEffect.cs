/*
 * Declares layered RGBW effects in 1D, 2D and 3D through LayeredEffect's helpers. Each dimension
 * class is a child of that dimension's RGBW render-effect class. Each holds a collection whose
 * items are RgbwEffectLayer classes of the same dimension, and is also passed the same-dimension
 * render-effect reference type. Reading RgbwEffectLayer's classes here initializes that type
 * first.
 */
using static Torverex.Content.Model.ContentIdentifierPrefixes;
namespace Torverex.Content.Model.RgbwEffects.Effects
{
  public static class LayeredRgbwEffect
  {
    #region Content class

    /// <summary>
    /// The collection type is created inline, named LayersCollection1D, 2D or 3D, with the
    /// RgbwEffectLayer class of that dimension as its item class.
    /// </summary>
    public static readonly ContentClass Class1D = LayeredEffect.CreateClass(
      BLOCKS_ContentObjectType_ThisAssembly + "LayeredRgbw1DEffect",
      Resources.Titles.T_ContentObjectTypeIdentifier_LayeredRgbw1DEffect,
      DescriptionTag.T_ContentObjectType_LayeredRgbw1DEffect,
      RgbwEffectContentClasses.RenderEffect1D,
      new ObjectRefCollectionPropertyType(
        "LayersCollection1D",
        RgbwEffectLayer.Class1D),
      RgbwEffectPropertyTypes.RenderEffect1D);
    public static readonly ContentClass Class2D = LayeredEffect.CreateClass(
      BLOCKS_ContentObjectType_ThisAssembly + "LayeredRgbw2DEffect",
      Resources.Titles.T_ContentObjectTypeIdentifier_LayeredRgbw2DEffect,
      DescriptionTag.T_ContentObjectType_LayeredRgbw2DEffect,
      RgbwEffectContentClasses.RenderEffect2D,
      new ObjectRefCollectionPropertyType(
        "LayersCollection2D",
        RgbwEffectLayer.Class2D),
      RgbwEffectPropertyTypes.RenderEffect2D);
    public static readonly ContentClass Class3D = LayeredEffect.CreateClass(
      BLOCKS_ContentObjectType_ThisAssembly + "LayeredRgbw3DEffect",
      Resources.Titles.T_ContentObjectTypeIdentifier_LayeredRgbw3DEffect,
      DescriptionTag.T_ContentObjectType_LayeredRgbw3DEffect,
      RgbwEffectContentClasses.RenderEffect3D,
      new ObjectRefCollectionPropertyType(
        "LayersCollection3D",
        RgbwEffectLayer.Class3D),
      RgbwEffectPropertyTypes.RenderEffect3D);

    #endregion

    /// <summary>
    /// Built after the classes because each type needs its class instance. Identifier strings match
    /// the classes'.
    /// </summary>
    public static readonly ContentObjectType Type1D = LayeredEffect.CreateType(
      BLOCKS_ContentObjectType_ThisAssembly + "LayeredRgbw1DEffect",
      Resources.Titles.T_ContentObjectTypeIdentifier_LayeredRgbw1DEffect,
      Class1D);

    public static readonly ContentObjectType Type2D = LayeredEffect.CreateType(
      BLOCKS_ContentObjectType_ThisAssembly + "LayeredRgbw2DEffect",
      Resources.Titles.T_ContentObjectTypeIdentifier_LayeredRgbw2DEffect,
      Class2D);

    public static readonly ContentObjectType Type3D = LayeredEffect.CreateType(
      BLOCKS_ContentObjectType_ThisAssembly + "LayeredRgbw3DEffect",
      Resources.Titles.T_ContentObjectTypeIdentifier_LayeredRgbw3DEffect,
      Class3D);
  }
}
