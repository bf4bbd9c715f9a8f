using System;
using System.Linq;
using Torverex.Content.Attributes;
using Torverex.Content.Attributes.Decorators;
using Torverex.Content.Data;
using Torverex.Content.Data.Attributes;
using Torverex.Content.Data.Attributes.Decorators;
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;
using Torverex.OldRenderEngine.Effects.Model.ColorEffects;
using Torverex.OldRenderEngine.Effects.Model.RgbwEffects;
using Torverex.OldRenderEngine.Node;
using Torverex.OldRenderEngine.Node.Rendering;

namespace Torverex.OldRenderEngine.Effects.Model.RgbwColorMapping
{
	/// <summary>
	/// Contains infos about the color to Rgbw effect.
	/// </summary>
	public static class ColorToRgbwEffect
	{
		/// <summary>
		/// Name used for the property containing the color effect.
		/// </summary>
		public static readonly string PropertyNameEffect = "ColorEffect";

		/// <summary>
		/// This enum property type backs the white channel mapping descriptor declared below, so it
		/// must stay declared above it; static fields initialize in textual order and a later
		/// declaration would hand the descriptor a null type. Average is the default mapping.
		/// </summary>
		private static readonly EnumPropertyType< WhiteChannelMapping > EffectPropertyType = new EnumPropertyType< WhiteChannelMapping >( "WhiteChannelMappingType" );

		/// <summary>
		/// Content property of this class.
		/// </summary>
		public static readonly EnumPropertyDescriptor< WhiteChannelMapping > PropertyWhiteChannelMapping = new EnumPropertyDescriptor< WhiteChannelMapping >(
			"WhiteChannelMappingType",
			ContentObjectPropertyAccess.All,
			EffectPropertyType,
			WhiteChannelMapping.Average,
			ColorResources.PropertyTitleWhiteChannelMappingType,
			null );

		/// <summary>
		/// Content string of this class.
		/// </summary>
		public static readonly StringPropertyDescriptor PropertyFormula = new StringPropertyDescriptor(
			"Formula",
			ContentObjectPropertyAccess.All,
			"(alpha*(red + green + blue))-beta",
			ColorResources.PropertyTitleFormulaType,
			null );

		/// <summary>
		/// Content property of this class.
		/// </summary>
		public static readonly FloatPropertyDescriptor PropertyOffset = new FloatPropertyDescriptor(
			"W_Offset",
			ContentObjectPropertyAccess.All,
			0f,
			ColorResources.PropertyTitleWOffsetType,
			null );

		/// <summary>
		/// Content class of this class.
		/// </summary>
		public static readonly ContentClass Class = new ContentClass(
			"RgbwEffectColorMapping",
			"Color Mapping To Rgbw Effect",
			Resources.RgbwEffectResources.ColorMappingEffectDescription,
			null,
			null );

		/// <summary>
		/// Content class with dimension appendix of this class.
		/// </summary>
		public static readonly ContentClass Class1D = Create( "RgbwEffectColorMapping1D",
		                                                     "Color Mapping To Rgbw Effect 1D",
		                                                     Resources.RgbwEffectResources.ColorMappingEffectDescription1Dim,
		                                                     RgbwEffectContentClasses.RenderEffect1D,
		                                                     ColorEffectPropertyTypes.RenderEffect1D );

		/// <summary>
		/// Content class with dimension appendix of this class.
		/// </summary>
		public static readonly ContentClass Class2D = Create( "RgbwEffectColorMapping2D",
		                                                     "Color Mapping To Rgbw Effect 2D",
		                                                     Resources.RgbwEffectResources.ColorMappingEffectDescription2Dim,
		                                                     RgbwEffectContentClasses.RenderEffect2D,
		                                                     ColorEffectPropertyTypes.RenderEffect2D );

		/// <summary>
		/// Content class with dimension appendix of this class.
		/// </summary>
		public static readonly ContentClass Class3D = Create( "RgbwEffectColorMapping3D",
		                                                     "Color Mapping To Rgbw Effect 3D",
		                                                     Resources.RgbwEffectResources.ColorMappingEffectDescription3Dim,
		                                                     RgbwEffectContentClasses.RenderEffect3D,
		                                                     ColorEffectPropertyTypes.RenderEffect3D);

		/// <summary>
		/// Content type of a 1D version of this class using the contained properties.
		/// </summary>
		public static readonly ContentObjectType Type1D = Create(
			"RgbwEffectColorMapping1D", "Color Mapping To Rgbw Effect 1D", Class1D );

		/// <summary>
		/// Content type of a 2D version of this class.
		/// </summary>
		public static readonly ContentObjectType Type2D = Create(
			"RgbwEffectColorMapping2D", "Color Mapping To Rgbw Effect 2D", Class2D );

		/// <summary>
		/// Content type of a 3D version of this class.
		/// </summary>
		public static readonly ContentObjectType Type3D = Create(
			"RgbwEffectColorMapping3D", "Color Mapping To Rgbw Effect 3D", Class3D );

		/// <summary>
		/// Creates a content class using the specified parameters.
		/// </summary>
		/// <param name="name">Name of the new class.</param>
		/// <param name="title">Title of the new class.</param>
		/// <param name="description">Description of the new class.</param>
		/// <param name="base">Base class of the new class.</param>
		/// <param name="effect">Object reference property type to use for the effect property.</param>
		/// <returns>The created content class.</returns>
		private static ContentClass Create( string name,
		                                    string title,
		                                    string description,
		                                    ContentClass @base,
		                                    ObjectRefPropertyType effect )
		{
			// The three shared descriptors are static, so every dimensional class gets the very
			// same instances, and AddAttributes is called on them once for each Create call.
			// W_Offset is limited to the range -100 to 100 with a default of 0; the formula's
			// default text combines the red, green and blue channels with alpha and beta.
			return new ContentClass( name, title, description, Class, @base,
			                         new ContentObjectPropertyDescriptor[]
			                         {
				                         new ObjectRefPropertyDescriptor( PropertyNameEffect,
				                                                          "ColorEffect",
				                                                          ContentObjectPropertyAccess.All,
				                                                          effect,
				                                                          ColorResources.PropertyTitleColor,
				                                                          null )
					                         .AddAttributes( new ContentObjectPropertyInspectableAttribute(),
					                                         new ContentObjectPropertyTimelineRepresentedAttribute() ),
				                         PropertyWhiteChannelMapping.AddAttributes( new ContentObjectPropertyInspectableAttribute() ),
				                         PropertyFormula.AddAttributes( new ContentObjectPropertyInspectableAttribute() ),
				                         PropertyOffset.AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyValueRangeAttribute(-100f, 100f))
			                         },
			                         null );
		}

		/// <summary>
		/// Creates a content object type using the specified parameters.
		/// </summary>
		/// <param name="name">Name of the new type.</param>
		/// <param name="title">Title of the new type.</param>
		/// <param name="class">Class of the new type.</param>
		/// <exception cref="ArgumentException"><paramref name="class"/> is not kind of <see cref="Class"/>.</exception>
		/// <returns>The created content object type.</returns>
		private static ContentObjectType Create( string name, string title, ContentClass @class )
		{
			// Static fields initialize in textual order, so Class and the dimensional classes must
			// stay declared above the types, or this check runs against null.
			if ( !@class.IsKindOf( Class ) )
				throw new ArgumentException( "Class is not kind of the color mapping to rgbw effect class.",
				                             EInternalResources.ParameterNameClass );

			// Unlike the other effects, these types are ColorMappingObjectType instances.
			return new ColorMappingObjectType( name, title, @class );
		}
	}
}
