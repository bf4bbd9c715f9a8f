/*
 * Declares an RGBW render effect with one input reference to an intensity render effect, in 1D, 2D
 * and 3D, using the Class, CreateClass, CreateType pattern of ColorAndIntensityAsRgbwEffect. Each
 * dimension class lists the shared Class and that dimension's RGBW render-effect class as parents.
 * Identifiers and titles use IntensityAsRgbw names, while the static class is IntensityAsWEffect.
 */
using static Torverex.Content.Model.ContentIdentifierPrefixes;
using System;
using System.Collections.Generic;
using Torverex.Content.Model.Attributes;

namespace Torverex.Content.Model.RgbwEffects.Effects
{
  public static class IntensityAsWEffect
  {
    /// <summary>
    /// Name of the single input reference. It is the only property CreateClass adds.
    /// </summary>
    public static readonly string PropertyNameEffect = "Effect";

    #region Content classes

    /// <summary>
    /// Shares its description tag with ColorAndIntensityAsRgbwEffect.Class, but the identifier
    /// differs, so the two stay separate classes.
    /// </summary>
    public static readonly ContentClass Class = new ContentClass(
      BLOCKS_ContentClassIdentifier_ThisAssembly + "IntensityAsRgbwEffect",
      Resources.Titles.T_ContentClassIdentifier_IntensityAsRgbwEffect,
      DescriptionTag.T_ContentClassCategoryDescription_IntensityAsRgbwEffect);

    /// <summary>
    /// The input is typed to intensity render effects of the same dimension, not transform effects.
    /// </summary>
    public static readonly ContentClass Class1D = CreateClass(
      BLOCKS_ContentObjectType_ThisAssembly + "IntensityAsRgbw1DEffect",
      Resources.Titles.T_ContentObjectTypeIdentifier_IntensityAsRgbw1DEffect,
      DescriptionTag.T_ContentClassCategoryDescription_IntensityAsRgbwEffect1D,
      RgbwEffectContentClasses.RenderEffect1D,
      IntensityEffectPropertyTypes.RenderEffect1D);

    public static readonly ContentClass Class2D = CreateClass(
      BLOCKS_ContentObjectType_ThisAssembly + "IntensityAsRgbw2DEffect",
      Resources.Titles.T_ContentObjectTypeIdentifier_IntensityAsRgbw2DEffect,
      DescriptionTag.T_ContentClassCategoryDescription_IntensityAsRgbwEffect2D,
      RgbwEffectContentClasses.RenderEffect2D,
      IntensityEffectPropertyTypes.RenderEffect2D);

    public static readonly ContentClass Class3D = CreateClass(
      BLOCKS_ContentObjectType_ThisAssembly + "IntensityAsRgbw3DEffect",
      Resources.Titles.T_ContentObjectTypeIdentifier_IntensityAsRgbw3DEffect,
      DescriptionTag.T_ContentClassCategoryDescription_IntensityAsRgbwEffect3D,
      RgbwEffectContentClasses.RenderEffect3D,
      IntensityEffectPropertyTypes.RenderEffect3D);

    #endregion

    #region Content object types

    public static readonly ContentObjectType Type1D = CreateType(
      BLOCKS_ContentObjectType_ThisAssembly + "IntensityAsRgbw1DEffect",
      Resources.Titles.T_ContentObjectTypeIdentifier_IntensityAsRgbw1DEffect,
      Class1D);

    public static readonly ContentObjectType Type2D = CreateType(
      BLOCKS_ContentObjectType_ThisAssembly + "IntensityAsRgbw2DEffect",
      Resources.Titles.T_ContentObjectTypeIdentifier_IntensityAsRgbw2DEffect,
      Class2D);

    public static readonly ContentObjectType Type3D = CreateType(
      BLOCKS_ContentObjectType_ThisAssembly + "IntensityAsRgbw3DEffect",
      Resources.Titles.T_ContentObjectTypeIdentifier_IntensityAsRgbw3DEffect,
      Class3D);

    /// <summary>
    /// Adds one inspectable, timeline-represented reference named PropertyNameEffect, described
    /// with the intensity-effect tag.
    /// </summary>
    private static ContentClass CreateClass(string identifier, string name, string description, ContentClass parentClass,
      ObjectRefPropertyType effectPropertyType)
    {
      return new ContentClass(
        identifier,
        name,
        description,
        Class,
        parentClass,
        new List<ContentObjectPropertyDescriptor>
        {
          new ObjectRefPropertyDescriptor(PropertyNameEffect,
            ContentObjectPropertyAccess.FullAccess,
            effectPropertyType,
            DescriptionTag.T_ContentObjectPropertyDescription_IntensityEffect)
            .AddAttributes(new ContentObjectPropertyInspectableAttribute(),
              new ContentObjectPropertyTimelineRepresentedAttribute()),
        });
    }

    /// <summary>
    /// Rejects any class that is not a kind of Class with ArgumentException before wrapping it.
    /// </summary>
    private static ContentObjectType CreateType(string identifier, string name, ContentClass contentClass)
    {
      if (!contentClass.IsKindOf(Class))
      {
        throw new ArgumentException(Resources.Exceptions.E_ContentClassNotDerivedFromRequiredClass, nameof(contentClass));
      }

      // Wraps in ColorAndIntensityAsWType, the type shared with ColorAndIntensityAsRgbwEffect,
      // rather than one of its own.
      return new ColorAndIntensityAsWType(identifier, name, contentClass);
    }
    #endregion
  }

}
