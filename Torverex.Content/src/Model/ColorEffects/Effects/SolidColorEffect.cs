namespace Torverex.Content.Model.ColorEffects.Effects
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;
	using Attributes;
	using Contracts.Content;
	using Contracts.Internal.Content;
	using Scripting.Compatibility;
	using Torverex.Content.Model.PositionMappedEffects;

	/// <summary>
	///   Descriptions of the properties of the Solid Render 1D/2D/3D effect for external use (aka the Content Class Standard Render
	///   1D/2D/3D content object with a solid color effect set up).
	/// </summary>
	public static class SolidColorEffect
	{
		/// <summary>
		///   Compound property descriptor created from the properties of the class <see cref="SolidChannelValueEffect" /> for
		///   <see cref="ProPhotoColor" /> values, based on the 1D, 2D, and 3D render effect content classes respectively.
		/// </summary>
		public static readonly ContentClass Class1D, Class2D, Class3D;


		/// <summary>
		///   Descriptor of the Renderable 1D/2D/3D Color Operation solid color effect content object type.
		/// </summary>
		public static readonly ContentObjectType Type1D, Type2D, Type3D;


		/// <summary>Initializes static members of the <see cref="SolidColorEffect" /> static class.</summary>
		/// <remarks>Sets up the property descriptors and content classes.</remarks>
		static SolidColorEffect()
		{
			// The three classes differ only in their base render class, 1D, 2D or 3D. All three
			// share names and use black as the default colour.
			Class1D = SolidChannelValueEffect.CreateClass<ProPhotoColor>(
				"Solid color effect",
				"Effekt Einfarbig",
				ContentDescriptionHelper.ContentClass,
				ColorEffectContentClasses.RenderEffect1D,
				ProPhotoColorProperty.Type,
				ProPhotoColors.Black);

			Class2D = SolidChannelValueEffect.CreateClass<ProPhotoColor>(
				"Solid color effect",
				"Effekt Einfarbig",
				ContentDescriptionHelper.ContentClass,
				ColorEffectContentClasses.RenderEffect2D,
				ProPhotoColorProperty.Type,
				ProPhotoColors.Black);

			Class3D = SolidChannelValueEffect.CreateClass<ProPhotoColor>(
				"Solid color effect",
				"Effekt Einfarbig",
				ContentDescriptionHelper.ContentClass,
				ColorEffectContentClasses.RenderEffect3D,
				ProPhotoColorProperty.Type,
				ProPhotoColors.Black);

			// Each type wraps the class of the same dimension; pairing a type with the wrong class
			// would change its base. The show reader finds a type by its identifier, so the 2D and
			// 3D types have their own.
			Type1D = SolidChannelValueEffect.CreateType("Solid color effect", "Effekt Einfarbig", Class1D);
			Type2D = SolidChannelValueEffect.CreateType("Solid color effect", "Effekt Einfarbig (2D)", Class2D);
			Type3D = SolidChannelValueEffect.CreateType("Solid color effect", "Effekt Einfarbig (3D)", Class3D);
		}
	}
}
