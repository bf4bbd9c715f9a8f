/*
 * Defines the RGBW content class hierarchy and the property types that reference it. For each
 * dimension, an RgbwEffect root has two children: a render-effect class that is also under
 * RenderEffect.Class, and a transform-effect class that is also under TransformEffect.Class.
 * BlendMode hangs directly under TransformEffect.Class. RgbwEffectPropertyTypes wraps these
 * classes as single and collection references, and the effect files use them as parents and slot
 * types. Order matters: roots precede their children, and reading the property types first
 * initializes RgbwEffectContentClasses.
 */
using static Torverex.Content.Model.ContentIdentifierPrefixes;
using Torverex.Content.Model.ColorEffects;
using Torverex.Content.Model.RgbwEffects.Effects;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model.RgbwEffects
{
  #region RgbwEffectContentClasses

  /// <summary>
  /// Static fields initialize top to bottom, so each root must stay above the render and transform
  /// classes that name it as parent.
  /// </summary>
  public static class RgbwEffectContentClasses
  {
    #region Rgbw effect

    /// <summary>
    /// Root of the 1D RGBW classes, passed no parent.
    /// </summary>
    public static ContentClass RgbwEffect1D = new ContentClass(
      BLOCKS_ContentClassIdentifier_ThisAssembly + "RgbwEffect1D",
      Resources.Titles.T_ContentClassIdentifier_RgbwEffect1D,
      DescriptionTag.T_ContentClassCategoryDescription_RgbwEffect1D);

    public static ContentClass RgbwEffect2D = new ContentClass(
      BLOCKS_ContentClassIdentifier_ThisAssembly + "RgbwEffect2D",
      Resources.Titles.T_ContentClassIdentifier_RgbwEffect2D,
      DescriptionTag.T_ContentClassCategoryDescription_RgbwEffect2D);

    public static ContentClass RgbwEffect3D = new ContentClass(
      BLOCKS_ContentClassIdentifier_ThisAssembly + "RgbwEffect3D",
      Resources.Titles.T_ContentClassIdentifier_RgbwEffect3D,
      DescriptionTag.T_ContentClassCategoryDescription_RgbwEffect3D);

    #endregion

    #region Render effect

    /// <summary>
    /// Links the 1D root and the shared RenderEffect.Class as parents. Most RGBW effects in these
    /// files take one of these three render classes as parent.
    /// </summary>
    public static ContentClass RenderEffect1D = new ContentClass(
      BLOCKS_ContentClassIdentifier_ThisAssembly + "RenderEffect1D",
      Resources.Titles.T_ContentClassIdentifier_RenderEffect1D,
      DescriptionTag.T_ContentClassCategoryDescription_RenderEffect1D,
      RgbwEffect1D,
      RenderEffect.Class);

    public static ContentClass RenderEffect2D = new ContentClass(
      BLOCKS_ContentClassIdentifier_ThisAssembly + "RenderEffect2D",
      Resources.Titles.T_ContentClassIdentifier_RenderEffect2D,
      DescriptionTag.T_ContentClassCategoryDescription_RenderEffect2D,
      RgbwEffect2D,
      RenderEffect.Class);

    public static ContentClass RenderEffect3D = new ContentClass(
      BLOCKS_ContentClassIdentifier_ThisAssembly + "RenderEffect3D",
      Resources.Titles.T_ContentClassIdentifier_RenderEffect3D,
      DescriptionTag.T_ContentClassCategoryDescription_RenderEffect3D,
      RgbwEffect3D,
      RenderEffect.Class);

    #endregion

    #region Transformation Effect

    /// <summary>
    /// Same pattern for transforms. BlendedRgbwEffect lists these as parents, and RgbwEffectLayer
    /// references them through RgbwEffectPropertyTypes.
    /// </summary>
    public static ContentClass TransformEffect1D = new ContentClass(
      BLOCKS_ContentClassIdentifier_ThisAssembly + "TransformEffect1D",
      Resources.Titles.T_ContentClassIdentifier_TransformEffect1D,
      DescriptionTag.T_ContentClassCategoryDescription_TransformEffect1D,
      RgbwEffect1D,
      TransformEffect.Class);
    public static ContentClass TransformEffect2D = new ContentClass(
      BLOCKS_ContentClassIdentifier_ThisAssembly + "TransformEffect2D",
      Resources.Titles.T_ContentClassIdentifier_TransformEffect2D,
      DescriptionTag.T_ContentClassCategoryDescription_TransformEffect2D,
      RgbwEffect2D,
      TransformEffect.Class);
    public static ContentClass TransformEffect3D = new ContentClass(
      BLOCKS_ContentClassIdentifier_ThisAssembly + "TransformEffect3D",
      Resources.Titles.T_ContentClassIdentifier_TransformEffect3D,
      DescriptionTag.T_ContentClassCategoryDescription_TransformEffect3D,
      RgbwEffect3D,
      TransformEffect.Class);

    #endregion

    /// <summary>
    /// One class, under TransformEffect.Class, for all dimensions. Each of the fifteen blend method
    /// types belongs to it.
    /// </summary>
    public static ContentClass BlendMode = new ContentClass(
      BLOCKS_ContentClassIdentifier_ThisAssembly + "BlendMode",
      Resources.Titles.T_ContentClassBlendMode,
      DescriptionTag.T_ContentClassCategoryDescription_BlendMode,
      TransformEffect.Class);
  }
  #endregion
  

  #region RgbwEffectPropertyTypes

  /// <summary>
  /// Reading any field here first runs RgbwEffectContentClasses initialization, so each class
  /// referenced below already exists.
  /// </summary>
  public static class RgbwEffectPropertyTypes
  {
    /// <summary>
    /// Single references take the class's own Identifier as their type name, so renaming a class
    /// identifier renames the property type too.
    /// </summary>
    public static readonly ObjectRefPropertyType RenderEffect1D =
      new ObjectRefPropertyType(
        RgbwEffectContentClasses.RenderEffect1D.Identifier,
        RgbwEffectContentClasses.RenderEffect1D);
    public static readonly ObjectRefPropertyType RenderEffect2D =
      new ObjectRefPropertyType(
        RgbwEffectContentClasses.RenderEffect2D.Identifier,
        RgbwEffectContentClasses.RenderEffect2D);
    public static readonly ObjectRefPropertyType RenderEffect3D =
      new ObjectRefPropertyType(
        RgbwEffectContentClasses.RenderEffect3D.Identifier,
        RgbwEffectContentClasses.RenderEffect3D);

    public static readonly ObjectRefPropertyType TransformEffect1D =
      new ObjectRefPropertyType(
        RgbwEffectContentClasses.TransformEffect1D.Identifier,
        RgbwEffectContentClasses.TransformEffect1D);
    public static readonly ObjectRefPropertyType TransformEffect2D =
      new ObjectRefPropertyType(
        RgbwEffectContentClasses.TransformEffect2D.Identifier,
        RgbwEffectContentClasses.TransformEffect2D);
    public static readonly ObjectRefPropertyType TransformEffect3D =
      new ObjectRefPropertyType(
        RgbwEffectContentClasses.TransformEffect3D.Identifier,
        RgbwEffectContentClasses.TransformEffect3D);

    /// <summary>
    /// Collection types use fixed names instead, so they keep their names if class identifiers
    /// change.
    /// </summary>
    public static readonly ObjectRefCollectionPropertyType RenderEffect1DCollection =
      new ObjectRefCollectionPropertyType(
        "RenderEffect1DCollection",
        RgbwEffectContentClasses.RenderEffect1D);
    public static readonly ObjectRefCollectionPropertyType RenderEffect2DCollection =
      new ObjectRefCollectionPropertyType(
        "RenderEffect2DCollection",
        RgbwEffectContentClasses.RenderEffect2D);
    public static readonly ObjectRefCollectionPropertyType RenderEffect3DCollection =
      new ObjectRefCollectionPropertyType(
        "RenderEffect3DCollection",
        RgbwEffectContentClasses.RenderEffect3D);

    public static readonly ObjectRefCollectionPropertyType TransformEffect1DCollection =
      new ObjectRefCollectionPropertyType(
        "TransformEffect1DCollection",
        RgbwEffectContentClasses.TransformEffect1D);
    public static readonly ObjectRefCollectionPropertyType TransformEffect2DCollection =
      new ObjectRefCollectionPropertyType(
        "TransformEffect2DCollection",
        RgbwEffectContentClasses.TransformEffect2D);
    public static readonly ObjectRefCollectionPropertyType TransformEffect3DCollection =
      new ObjectRefCollectionPropertyType(
        "TransformEffect3DCollection",
        RgbwEffectContentClasses.TransformEffect3D);

    /// <summary>
    /// The blend mode slot type that BlendedRgbwEffect passes for every dimension, targeting the
    /// BlendMode class.
    /// </summary>
    public static readonly ObjectRefPropertyType BlendMode =
      new ObjectRefPropertyType(
        RgbwEffectContentClasses.BlendMode.Identifier,
        RgbwEffectContentClasses.BlendMode);
  }

  #endregion
}
