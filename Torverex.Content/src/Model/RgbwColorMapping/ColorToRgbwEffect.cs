/*
 * Declares the content classes and types for an RGBW render effect that takes a color effect as
 * input, in 1D, 2D and 3D. Class is the shared root. CreateClass builds each dimension class with
 * an input reference plus white-channel, formula and offset properties. CreateType wraps each
 * dimension class in a ColorToRgbwEffectType. Static fields initialize in text order, so Class
 * must stay above the dimension classes, and those above the types.
 */
using static Torverex.Content.Model.ContentIdentifierPrefixes;
using System;
using System.Collections.Generic;
using Torverex.Base.Utils;
using Torverex.Content.Model.Attributes;
using Torverex.Content.Model.ColorEffects;
using Torverex.Content.Model.RgbwColorMapping;
using Torverex.Content.Model.RgbwEffects;
using Torverex.Content.Model.RgbwEffects.Effects;

namespace Torverex.Content.Model.RgbwColorMapping
{
  public static class ColorToRgbwEffect
  {
    /// <summary>
    /// Traces to ColorAndIntensityAsRgbwEffect.PropertyNameColorEffect, so the value is
    /// "ColorEffect". Reading it here runs that class's static initialization first.
    /// </summary>
    public static readonly string PropertyNameEffect = ColorAndIntensityAsRgbwEffect.PropertyIdentifierColorEffect;
    /// <summary>
    /// Must stay above the descriptor that uses it, since a static field declared later would still
    /// be null when that descriptor is built.
    /// </summary>
    private static readonly EnumPropertyType<WhiteChannelMapping> EnumPropertyTypeWhiteChannelMapping = new EnumPropertyType<WhiteChannelMapping>("WhiteChannelMapping");
    /// <summary>
    /// Defaults to ColorConversion. This descriptor, PropertyFormula and PropertyOffset are single
    /// static instances that CreateClass reuses for every dimension.
    /// </summary>
    public static readonly EnumPropertyDescriptor<WhiteChannelMapping> PropertyWhiteChannelMapping = new EnumPropertyDescriptor<WhiteChannelMapping>(
        "WhiteChannelMapping",
        ContentObjectPropertyAccess.FullAccess,
          EnumPropertyTypeWhiteChannelMapping,
          WhiteChannelMapping.ColorConversion,
          DescriptionTag.T_ContentObjectPropertyDescription_WhiteChannelMethod);
    /// <summary>
    /// Defaults to Min(R, G, B). CreateClass attaches a validator that checks each new value with
    /// RgbMathExpressionCalculator.ValidateExpression.
    /// </summary>
    public static readonly StringPropertyDescriptor PropertyFormula = new StringPropertyDescriptor(
      "FormulaProp",
      ContentObjectPropertyAccess.FullAccess,
      "Min(R, G, B)",
      DescriptionTag.T_ContentObjectPropertyDescription_Formulade);
    /// <summary>
    /// Defaults to 0. CreateClass limits it to the range -100 to 100.
    /// </summary>
    public static readonly FloatPropertyDescriptor PropertyOffset = new FloatPropertyDescriptor(
      "OffsetProp",
      ContentObjectPropertyAccess.FullAccess,
      0.0f,
      DescriptionTag.T_ContentObjectPropertyDescription_Offset);

    #region Content classes

    public static readonly ContentClass Class = new ContentClass(
      BLOCKS_ContentClassIdentifier_ThisAssembly + "ColorToRgbwEffectClass",
      Resources.Titles.T_ColorToRgbwEffectClass,
      DescriptionTag.T_ColorToRgbwEffectClass);

    /// <summary>
    /// Each dimension pairs its RGBW render-effect parent with the color-effect property type of
    /// the same dimension.
    /// </summary>
    public static readonly ContentClass Class1D = CreateClass(
        BLOCKS_ContentObjectType_ThisAssembly + "ColorToRgbwEffect1D",
        Resources.Titles.T_RgbwColorMappingEffect1D,
        DescriptionTag.T_ColorToRgbwEffect1D,
        RgbwEffectContentClasses.RenderEffect1D,
        ColorEffectPropertyTypes.RenderEffect1D);
    public static readonly ContentClass Class2D = CreateClass(
        BLOCKS_ContentObjectType_ThisAssembly + "ColorToRgbwEffect2D",
        Resources.Titles.T_RgbwColorMappingEffect2D,
        DescriptionTag.T_ColorToRgbwEffect2D,
        RgbwEffectContentClasses.RenderEffect2D,
        ColorEffectPropertyTypes.RenderEffect2D);
    public static readonly ContentClass Class3D = CreateClass(
        BLOCKS_ContentObjectType_ThisAssembly + "ColorToRgbwEffect3D",
        Resources.Titles.T_RgbwColorMappingEffect3D,
        DescriptionTag.T_ColorToRgbwEffect3D,
        RgbwEffectContentClasses.RenderEffect3D,
        ColorEffectPropertyTypes.RenderEffect3D);

    #endregion

    #region Content Types
    /// <summary>
    /// Must follow Class1D because CreateType checks that instance. The type shares its class's
    /// identifier string, so renaming one alone makes them differ.
    /// </summary>
    public static readonly ContentObjectType Type1D = CreateType(
      BLOCKS_ContentObjectType_ThisAssembly + "ColorToRgbwEffect1D",
      Resources.Titles.T_RgbwColorMappingEffect1D,
      Class1D);

    public static readonly ContentObjectType Type2D = CreateType(
      BLOCKS_ContentObjectType_ThisAssembly + "ColorToRgbwEffect2D",
      Resources.Titles.T_RgbwColorMappingEffect2D,
      Class2D);

    public static readonly ContentObjectType Type3D = CreateType(
      BLOCKS_ContentObjectType_ThisAssembly + "ColorToRgbwEffect3D",
      Resources.Titles.T_RgbwColorMappingEffect3D,
      Class3D);
    #endregion

    /// <summary>
    /// Passes both Class and the given render-effect class as parents. The input reference
    /// descriptor is created on each call so it carries that dimension's property type. Both
    /// arguments it receives are "ColorEffect".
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
        new List<ContentObjectPropertyDescriptor>()
        {
          new ObjectRefPropertyDescriptor(PropertyNameEffect,
            "ColorEffect",
            ContentObjectPropertyAccess.FullAccess,
            effectPropertyType,
            DescriptionTag.T_ContentObjectPropertyDescription_InputEffect)
          .AddAttributes(new ContentObjectPropertyInspectableAttribute(),
                         new ContentObjectPropertyTimelineRepresentedAttribute()),
          PropertyWhiteChannelMapping.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
          PropertyFormula.AddAttributes(new ContentObjectPropertyInspectableAttribute(),
                                        new ContentObjectPropertyValueValidationAttribute(
                                          (object value, out string failureReason) =>
                                          {
                                            // A non-string value reaches ValidateExpression as
                                            // null through the as cast. The result and the failure
                                            // reason come straight from that call.
                                            return RgbMathExpressionCalculator.ValidateExpression(value as string, out failureReason);
                                          }, "Überprüfen Sie Ihre Werte.")),
         PropertyOffset.AddAttributes(new ContentObjectPropertyInspectableAttribute(),
                                            new ContentObjectPropertyValueRangeAttribute(-100f, 100f)),
        });
    }

    /// <summary>
    /// Any class that is not a kind of Class throws ArgumentException. Thrown during static
    /// initialization, this surfaces as a TypeInitializationException.
    /// </summary>
    private static ContentObjectType CreateType(string identifier, string name, ContentClass contentClass)
    {
      if (!contentClass.IsKindOf(Class))
      {
        throw new ArgumentException(Resources.Exceptions.E_ContentClassNotDerivedFromRequiredClass, nameof(contentClass));
      }

      return new ColorToRgbwEffectType(identifier, name, contentClass);
    }
  }

  /// <summary>
  /// Content object type whose short description is a text prefix plus the short description of the
  /// input effect slot.
  /// </summary>
  internal sealed class ColorToRgbwEffectType : ContentObjectType
  {
    public ColorToRgbwEffectType(string identifier, string name, ContentClass contentClass)
      : base(identifier, name, contentClass)
    {
    }

    public override string DescribeShort(DesignTimeContentObject spec)
    {
      // A reference comparison. Specs of any other type fall back to the
      // base description.
      if (spec.Type == this)
      {
        // Looks the slot up by PropertyNameEffect, the same name CreateClass gives the input
        // reference, so the two must stay in step.
        return Resources.Texts.T_EffectTypeNameRGBW_ShortDescriptionPrefix + ContentObjectType.DescribeSlotShort(spec.FindPropertyByIdentifier(ColorToRgbwEffect.PropertyNameEffect));
      }
      else
      {
        return base.DescribeShort(spec);
      }
    }
  }
}
