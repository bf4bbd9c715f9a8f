/*
 * Declares an RGBW render effect with two inputs, an intensity effect and a color effect, in 1D,
 * 2D and 3D. CreateClass gives each dimension class two inspectable, timeline-represented
 * references typed to transform effects of that dimension. CreateType checks the class is a kind
 * of Class before wrapping it in ColorAndIntensityAsWType. ColorToRgbwEffect reads
 * PropertyIdentifierColorEffect from here, so renaming it changes that effect's property name as
 * well.
 */
using static Torverex.Content.Model.ContentIdentifierPrefixes;
using System;
using System.Collections.Generic;
using Torverex.Content.Model.Attributes;
using Torverex.Content.Model.ColorEffects;

namespace Torverex.Content.Model.RgbwEffects.Effects
{
  public static class ColorAndIntensityAsRgbwEffect
  {
    /// <summary>
    /// Serve as the descriptor names in CreateClass and feed the identifier aliases below.
    /// </summary>
    public static readonly string PropertyNameIntensityEffect = "IntensityEffect";
    public static readonly string PropertyNameColorEffect = "ColorEffect";

    /// <summary>
    /// These copy the name fields during initialization, so they must stay below them; placed
    /// above, they would read null.
    /// </summary>
    public static readonly string PropertyIdentifierIntensityEffect = PropertyNameIntensityEffect;
    public static readonly string PropertyIdentifierColorEffect = PropertyNameColorEffect;

    #region Content classes

    /// <summary>
    /// Shared root, with no parent passed. It uses the same description tag as
    /// IntensityAsWEffect.Class but a different identifier.
    /// </summary>
    public static readonly ContentClass Class = new ContentClass(
      BLOCKS_ContentClassIdentifier_ThisAssembly + "ColorAndIntensityAsRgbwEffect",
      Resources.Titles.T_ContentClassIdentifier_ColorAndIntensityAsRgbwEffect,
      DescriptionTag.T_ContentClassCategoryDescription_IntensityAsRgbwEffect);

    /// <summary>
    /// Both inputs are transform-effect property types of the same dimension, whereas
    /// IntensityAsWEffect types its single input to intensity render effects.
    /// </summary>
    public static readonly ContentClass Class1D = CreateClass(
      BLOCKS_ContentObjectType_ThisAssembly + "ColorAndIntensityAsRgbw1DEffect",
      Resources.Titles.T_ContentObjectTypeIdentifier_ColorAndIntensityAsRgbw1DEffect,
      DescriptionTag.T_ContentClassCategoryDescription_ColorAndIntensityAsRgbwEffect1D,
      RgbwEffectContentClasses.RenderEffect1D,
      IntensityEffectPropertyTypes.TransformEffect1D,
      ColorEffectPropertyTypes.TransformEffect1D);

    public static readonly ContentClass Class2D = CreateClass(
      BLOCKS_ContentObjectType_ThisAssembly + "ColorAndIntensityAsRgbw2DEffect",
      Resources.Titles.T_ContentObjectTypeIdentifier_ColorAndIntensityAsRgbw2DEffect,
      DescriptionTag.T_ContentClassCategoryDescription_ColorAndIntensityAsRgbwEffect2D,
      RgbwEffectContentClasses.RenderEffect2D,
      IntensityEffectPropertyTypes.TransformEffect2D,
      ColorEffectPropertyTypes.TransformEffect2D);

    public static readonly ContentClass Class3D = CreateClass(
      BLOCKS_ContentObjectType_ThisAssembly + "ColorAndIntensityAsRgbw3DEffect",
      Resources.Titles.T_ContentObjectTypeIdentifier_ColorAndIntensityAsRgbw3DEffect,
      DescriptionTag.T_ContentClassCategoryDescription_ColorAndIntensityAsRgbwEffect3D,
      RgbwEffectContentClasses.RenderEffect3D,
      IntensityEffectPropertyTypes.TransformEffect3D,
      ColorEffectPropertyTypes.TransformEffect3D);

    #endregion

    #region Content object types

    public static readonly ContentObjectType Type1D = CreateType(
      BLOCKS_ContentObjectType_ThisAssembly + "ColorAndIntensityAsRgbw1DEffect",
      Resources.Titles.T_ContentObjectTypeIdentifier_ColorAndIntensityAsRgbw1DEffect,
      Class1D);

    public static readonly ContentObjectType Type2D = CreateType(
      BLOCKS_ContentObjectType_ThisAssembly + "ColorAndIntensityAsRgbw2DEffect",
      Resources.Titles.T_ContentObjectTypeIdentifier_ColorAndIntensityAsRgbw2DEffect,
      Class2D);

    public static readonly ContentObjectType Type3D = CreateType(
      BLOCKS_ContentObjectType_ThisAssembly + "ColorAndIntensityAsRgbw3DEffect",
      Resources.Titles.T_ContentObjectTypeIdentifier_ColorAndIntensityAsRgbw3DEffect,
      Class3D);

    /// <summary>
    /// Builds a fresh pair of descriptors on each call, so each dimension class gets references of
    /// its own two property types alongside the shared Class parent.
    /// </summary>
    private static ContentClass CreateClass(string identifier, string name, string description, ContentClass parentClass,
      ObjectRefPropertyType intensityEffectPropertyType,
      ObjectRefPropertyType colorEffectPropertyType)
    {
      return new ContentClass(
        identifier,
        name,
        description,
        Class,
        parentClass,
        new List<ContentObjectPropertyDescriptor>
        {
          new ObjectRefPropertyDescriptor(PropertyNameIntensityEffect,
            ContentObjectPropertyAccess.FullAccess,
            intensityEffectPropertyType,
            DescriptionTag.T_ContentObjectPropertyDescription_IntensityEffect)
            .AddAttributes(new ContentObjectPropertyInspectableAttribute(),
              new ContentObjectPropertyTimelineRepresentedAttribute()),

          new ObjectRefPropertyDescriptor(PropertyNameColorEffect,
            ContentObjectPropertyAccess.FullAccess,
            colorEffectPropertyType,
            DescriptionTag.T_ContentObjectPropertyDescription_ColorEffect)
            .AddAttributes(new ContentObjectPropertyInspectableAttribute(),
              new ContentObjectPropertyTimelineRepresentedAttribute()),
        });
    }

    /// <summary>
    /// A class that is not a kind of Class throws ArgumentException, which during static
    /// initialization aborts initialization of this whole type.
    /// </summary>
    private static ContentObjectType CreateType(string identifier, string name, ContentClass contentClass)
    {
      if (!contentClass.IsKindOf(Class))
      {
        throw new ArgumentException(Resources.Exceptions.E_ContentClassNotDerivedFromRequiredClass, nameof(contentClass));
      }

      // The same wrapper type that IntensityAsWEffect.CreateType returns.
      return new ColorAndIntensityAsWType(identifier, name, contentClass);
    }
    #endregion
  }
}
