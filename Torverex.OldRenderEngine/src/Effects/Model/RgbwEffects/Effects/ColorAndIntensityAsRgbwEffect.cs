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
using Torverex.OldRenderEngine.Effects.Model.IntensityEffects;
using Torverex.OldRenderEngine.Node;
using Torverex.OldRenderEngine.Node.Rendering;

namespace Torverex.OldRenderEngine.Effects.Model.RgbwEffects.Effects
{
	/// <summary>
	/// Contains infos about the color and intensity effect which can be used as an rgbw effect.
	/// </summary>
	public static class ColorAndIntensityAsRgbwEffect
	{
		/// <summary>
		/// Name used for the property containing the intensity effect.
		/// </summary>
		public static readonly string PropertyNameIntensityEffect = "IntensityEffect";

		/// <summary>
		/// Name used for the property containing the color effect.
		/// </summary>
		public static readonly string PropertyNameColorEffect = "ColorEffect";

		/// <summary>
		/// Identifier used for the property containing the intensity effect.
		/// </summary>
		public static readonly string PropertyIdentifierIntensityEffect = "IntensityEffect_2B7E151628AED2A6ABF7158809CF4F3C";

		/// <summary>
		/// Identifier used for the property containing the color effect.
		/// </summary>
		public static readonly string PropertyIdentifierColorEffect = "ColorEffect_A17AA6739214AD8076C1B8E0B2062412";

		/// <summary>
		/// ElementType feeds the name formats and ElementTitle feeds the title formats and the
		/// ArgumentException message, so renaming either changes every derived class name, type
		/// name and error text built from them.
		/// </summary>
		private const string ElementType = "ColorAndIntensityAsRgbwEffect", ElementTitle = "Color And Intensity As Rgbw Effect";

		/// <summary>
		/// Content class of this class.
		/// </summary>
		public static readonly ContentClass Class = new ContentClass(
			string.Format( ESystemWideResources.LocalizedContentClassNameFormatRootClass, ElementType ),
			string.Format( ESystemWideResources.LocalizedContentClassTitleFormatRootClass, ElementTitle ),
			Resources.RgbwEffectResources.EffectDescription,
			null,
			null );

		/// <summary>
		/// Content class with dimension appendix of this class.
		/// </summary>
		public static readonly ContentClass Class1D = Create( string.Format( ESystemWideResources.LocalizedContentClassNameFormatSpan1Dim, ElementType ),
		                                                     string.Format( ESystemWideResources.LocalizedContentClassTitleFormatSpan1Dim, ElementTitle ),
		                                                     Resources.RgbwEffectResources.EffectDescription1Dim,
		                                                     RgbwEffectContentClasses.RenderEffect1D,
		                                                     IntensityEffectPropertyTypes.TransformEffect1D,
		                                                     ColorEffectPropertyTypes.TransformEffect1D );

		/// <summary>
		/// Content class with dimension appendix of this class.
		/// </summary>
		public static readonly ContentClass Class2D = Create( string.Format( ESystemWideResources.LocalizedContentClassNameFormatSpan2Dim, ElementType ),
		                                                     string.Format( ESystemWideResources.LocalizedContentClassTitleFormatSpan2Dim, ElementTitle ),
		                                                     Resources.RgbwEffectResources.EffectDescription2Dim,
		                                                     RgbwEffectContentClasses.RenderEffect2D,
		                                                     IntensityEffectPropertyTypes.TransformEffect2D,
		                                                     ColorEffectPropertyTypes.TransformEffect2D );

		/// <summary>
		/// Content class with dimension appendix of this class.
		/// </summary>
		public static readonly ContentClass Class3D = Create( string.Format( ESystemWideResources.LocalizedContentClassNameFormatSpan3Dim, ElementType ),
		                                                     string.Format( ESystemWideResources.LocalizedContentClassTitleFormatSpan3Dim, ElementTitle ),
		                                                     Resources.RgbwEffectResources.EffectDescription3Dim,
		                                                     RgbwEffectContentClasses.RenderEffect3D,
		                                                     IntensityEffectPropertyTypes.TransformEffect3D,
		                                                     ColorEffectPropertyTypes.TransformEffect3D );

		/// <summary>
		/// Content type of a 1D version of this class using the contained properties.
		/// </summary>
		public static readonly ContentObjectType Type1D = Create(
			string.Format( ESystemWideResources.LocalizedContentClassNameFormatSpan1Dim, ElementType ),
			string.Format( ESystemWideResources.LocalizedContentClassTitleFormatSpan1Dim, ElementTitle ),
			Class1D );

		/// <summary>
		/// Content type of a 2D version of this class.
		/// </summary>
		public static readonly ContentObjectType Type2D = Create(
			string.Format( ESystemWideResources.LocalizedContentClassNameFormatSpan2Dim, ElementType ),
			string.Format( ESystemWideResources.LocalizedContentClassTitleFormatSpan2Dim, ElementTitle ),
			Class2D );

		/// <summary>
		/// Content type of a 3D version of this class.
		/// </summary>
		public static readonly ContentObjectType Type3D = Create(
			string.Format( ESystemWideResources.LocalizedContentClassNameFormatSpan3Dim, ElementType ),
			string.Format( ESystemWideResources.LocalizedContentClassTitleFormatSpan3Dim, ElementTitle ),
			Class3D );

		/// <summary>
		/// Creates a content class using the specified parameters.
		/// </summary>
		/// <param name="name">Name of the new class.</param>
		/// <param name="title">Title of the new class.</param>
		/// <param name="description">Description of the new class.</param>
		/// <param name="base">Base class of the new class.</param>
		/// <param name="intensityEffect">Object reference property type to use for the intensity effect property.</param>
		/// <param name="colorEffect">Object reference property type to use for the color effect property.</param>
		/// <returns>The created content class.</returns>
		private static ContentClass Create( string name,
		                                    string title,
		                                    string description,
		                                    ContentClass @base,
		                                    ObjectRefPropertyType intensityEffect,
		                                    ObjectRefPropertyType colorEffect )
		{
			// Each dimensional class gets Class as its first parent and the dimension's render
			// effect class as @base, which is what lets the type check in the other Create
			// overload pass. Both effect properties are inspectable and shown on the timeline; the
			// property type chosen per dimension limits which effects can be referenced.
			return new ContentClass( name, title, description, Class, @base,
			                         new ContentObjectPropertyDescriptor[]
			                         {
				                         new ObjectRefPropertyDescriptor( PropertyNameIntensityEffect,
				                                                          ContentObjectPropertyAccess.All,
				                                                          intensityEffect,
				                                                          ColorResources.IntensityEffectPropertyTitle,
				                                                          null )
					                         .AddAttributes( new ContentObjectPropertyInspectableAttribute(),
					                                         new ContentObjectPropertyTimelineRepresentedAttribute() ),
				                         new ObjectRefPropertyDescriptor( PropertyNameColorEffect,
				                                                          ContentObjectPropertyAccess.All,
				                                                          colorEffect,
				                                                          ColorResources.ColorEffectPropertyTitle,
				                                                          null )
					                         .AddAttributes( new ContentObjectPropertyInspectableAttribute(),
					                                         new ContentObjectPropertyTimelineRepresentedAttribute() )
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
			// Guards against building a type from a class outside this family. Static fields
			// initialize in textual order, so Class and Class1D to Class3D must stay declared
			// above Type1D to Type3D; moved below, this check would run against a null Class or a
			// null @class.
			if ( !@class.IsKindOf( Class ) )
				throw new ArgumentException( string.Format( ESystemWideResources.ExceptionArgumentContentClassNotKindOf, ElementTitle ),
				                             EInternalResources.ParameterNameClass );

			// The type is created as a RuntimeObjectType rather than a plain ContentObjectType.
			return new RuntimeObjectType( name, title, @class );
		}
	}
}
