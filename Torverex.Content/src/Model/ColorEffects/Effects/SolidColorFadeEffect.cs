namespace Torverex.Content.Model.ColorEffects.Effects
{
	using System.Diagnostics.CodeAnalysis;
	using Attributes;
	using Contracts.Content;
	using Torverex.Content.Properties;
	using Scripting.Compatibility;

	/// <summary>
	///   Descriptions of the properties of the Solid Fade Render 1D/2D/3D effect for external use (aka the Content Class Standard
	///   Render content object with a solid color fade effect set up).
	/// </summary>
	public static class SolidColorFadeEffect
	{
		/// <summary>
		///   Compound property descriptor constructed by <see cref="PropertyColors" />, and <see cref="PropertyCyclesPerSecond" />,
		///   based on the 1D, 2D, and 3D render effect content classes respectively.
		/// </summary>
		public static readonly ContentClass Class1D, Class2D, Class3D;


		/// <summary>
		///   Descriptor of the Renderable 1D/2D/3D Color Operation solid color fade content object type.
		/// </summary>
		public static readonly ContentObjectType Type1D, Type2D, Type3D;


		/// <summary>
		///   Descriptor of the property 'Colors', also determining a <see cref="GradientPropertyValue{T}" /> of
		///   <see cref="ProPhotoColor" />.
		/// </summary>
		public static readonly ProPhotoGradientPropertyDescriptor PropertyColors;


		/// <summary>
		///   Descriptor of the property 'Cycles per second', also determining a <see cref="DoublePropertyValue" />.
		/// </summary>
		public static readonly DoublePropertyDescriptor PropertyCyclesPerSecond;


		/// <summary>
		///   Initializes static members of the <see cref="SolidColorFadeEffect" /> static class.
		/// </summary>
		/// <remarks>Sets up the property descriptors and content classes.</remarks>
		static SolidColorFadeEffect()
		{
			// The gradient defaults to ProPhotoGradient.RgbGradient, and its name comes from
			// ContentDescriptionHelper.Colors rather than a literal.
			PropertyColors = new ProPhotoGradientPropertyDescriptor(
				ContentDescriptionHelper.Colors,
				ContentObjectPropertyAccess.FullAccess,
				ProPhotoGradient.RgbGradient,
				"Farben",
				null);

			// The fade defaults to 0.25 cycles per second, which is one full gradient cycle every
			// 4 seconds. The class limits it to 0 to 60.
			PropertyCyclesPerSecond = new DoublePropertyDescriptor(
				"Cycles per second",
				ContentObjectPropertyAccess.FullAccess,
				0.25d,
				"Zyklen pro Sekunde",
				null);

			// The descriptors must already exist here, because CreateClass reads the static
			// fields. If they were still null, the classes would be built with null descriptors.
			Class1D = CreateClass(
				"Solid fade color effect",
				"Farbeffekt Einfarbiges Verblassen",
				ContentDescriptionHelper.ContentClass,
				ColorEffectContentClasses.RenderEffect1D);

			Class2D = CreateClass(
				"Solid fade color effect",
				"Farbeffekt Einfarbiges Verblassen",
				ContentDescriptionHelper.ContentClass,
				ColorEffectContentClasses.RenderEffect2D);

			Class3D = CreateClass(
				"Solid fade color effect",
				"Farbeffekt Einfarbiges Verblassen",
				ContentDescriptionHelper.ContentClass,
				ColorEffectContentClasses.RenderEffect3D);

			// Each type wraps the class of its own dimension. The show reader finds a type by its
			// identifier, so the 2D and 3D types have their own.
			Type1D = CreateType("Solid fade color effect", "Farbeffekt Einfarbiges Verblassen", Class1D);
			Type2D = CreateType("Solid fade color effect", "Farbeffekt Einfarbiges Verblassen (2D)", Class2D);
			Type3D = CreateType("Solid fade color effect", "Farbeffekt Einfarbiges Verblassen (3D)", Class3D);
		}


		/// <summary>
		///   Creates the class.
		/// </summary>
		/// <param name="localName">Name of the local.</param>
		/// <param name="displayName">Name of the display.</param>
		/// <param name="identifier">Identifier of the given object.</param>
		/// <param name="baseClass">The ContentClass.</param>
		/// <returns>ContentClass.</returns>
		private static ContentClass CreateClass(string localName, string displayName, string identifier, ContentClass baseClass)
		{
			// The same two descriptor instances are passed to all three classes, and AddAttributes
			// is called once per class on each.
			return new ContentClass(
				localName,
				displayName,
				identifier,
				baseClass,
				new ContentObjectPropertyDescriptor[]
				{
					PropertyColors.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
					PropertyCyclesPerSecond.AddAttributes(
						new ContentObjectPropertyInspectableAttribute(),
						new ContentObjectPropertyValueRangeAttribute(0.0, 60.0))
				},
				null);
		}


		/// <summary>
		///   Creates the type.
		/// </summary>
		/// <param name="localName">Name of the local.</param>
		/// <param name="displayName">Name of the display.</param>
		/// <param name="baseClassDescriptor">The ContentClass.</param>
		/// <returns>ContentObjectType.</returns>
		private static ContentObjectType CreateType(string localName, string displayName, ContentClass baseClassDescriptor)
		{
			// This adds nothing to the ContentObjectType constructor; it only mirrors CreateClass.
			return new ContentObjectType(localName, displayName, baseClassDescriptor);
		}
	}
}
