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
	/// Contains infos about the intensity effect which can be used as a white-color-only rgbw effect.
	/// </summary>
	public static class IntensityAsWEffect
	{
		/// <summary>
		/// Name used for the property containing the intensity effect.
		/// </summary>
		public static readonly string PropertyNameEffect = ESystemWideResources.IdentifierIntensityEffectProperty;

		/// <summary>
		/// ElementType feeds the name formats and ElementTitle feeds the title formats and the
		/// error message; changing either renames every derived class and type.
		/// </summary>
		private const string ElementType = "IntensityAsWEffect", ElementTitle = "Intensity As W Effect";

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
		                                                     Resources.RgbwEffectResources.IntensityAsWEffectDescription1Dim,
		                                                     RgbwEffectContentClasses.RenderEffect1D,
		                                                     IntensityEffectPropertyTypes.RenderEffect1D );

		/// <summary>
		/// Content class with dimension appendix of this class.
		/// </summary>
		public static readonly ContentClass Class2D = Create( string.Format( ESystemWideResources.LocalizedContentClassNameFormatSpan2Dim, ElementType ),
		                                                     string.Format( ESystemWideResources.LocalizedContentClassTitleFormatSpan2Dim, ElementTitle ),
		                                                     Resources.RgbwEffectResources.IntensityAsWEffectDescription2Dim,
		                                                     RgbwEffectContentClasses.RenderEffect2D,
		                                                     IntensityEffectPropertyTypes.RenderEffect2D );

		/// <summary>
		/// Content class with dimension appendix of this class.
		/// </summary>
		public static readonly ContentClass Class3D = Create( string.Format( ESystemWideResources.LocalizedContentClassNameFormatSpan3Dim, ElementType ),
		                                                     string.Format( ESystemWideResources.LocalizedContentClassTitleFormatSpan3Dim, ElementTitle ),
		                                                     Resources.RgbwEffectResources.IntensityAsWEffectDescription3Dim,
		                                                     RgbwEffectContentClasses.RenderEffect3D,
		                                                     IntensityEffectPropertyTypes.RenderEffect3D );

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
		/// <param name="effect">Object reference property type to use for the effect property.</param>
		/// <returns>The created content class.</returns>
		private static ContentClass Create( string name,
		                                    string title,
		                                    string description,
		                                    ContentClass @base,
		                                    ObjectRefPropertyType effect )
		{
			// Unlike the color-and-intensity variant, the single property here takes render
			// effects instead of transform effects, and its name comes from a system-wide
			// resource, so it is shared with other places that use that identifier.
			return new ContentClass( name, title, description, Class, @base,
			                         new ContentObjectPropertyDescriptor[]
			                         {
				                         new ObjectRefPropertyDescriptor( PropertyNameEffect,
				                                                          ContentObjectPropertyAccess.All,
				                                                          effect,
				                                                          ColorResources.WhiteEffectPropertyTitle,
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
			// Static fields initialize in textual order: Class and the dimensional classes must
			// stay declared above the types, or this check runs against null.
			if ( !@class.IsKindOf( Class ) )
				throw new ArgumentException( string.Format( ESystemWideResources.ExceptionArgumentContentClassNotKindOf, ElementTitle ),
				                             EInternalResources.ParameterNameClass );

			// Types are RuntimeObjectType instances, as in the color-and-intensity effect.
			return new RuntimeObjectType( name, title, @class );
		}
	}
}
