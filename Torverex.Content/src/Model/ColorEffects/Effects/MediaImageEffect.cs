namespace Torverex.Content.Model.ColorEffects.Effects
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.Drawing;
	using Attributes;
	using Contracts.Content;
	using Contracts.Internal.Content;
	using Torverex.Content.Model.PositionMappedEffects;
	using Scripting.Compatibility;

	/// <summary>
	///   Descriptions of the properties of the Media Image Render 2D effect for external use (aka the Contentclass Media Image Render 2D
	///   content object).
	/// </summary>
	public static class MediaImageEffect
	{
		/// <summary>
		///   Compound property descriptor constructed by <see cref="PropertyImage" />, <see cref="PropertyBlackThreshold" />,
		///   <see cref="PropertyGammaBlue" />, <see cref="PropertyGammaGreen" />, and <see cref="PropertyGammaRed" />, as well as all
		///   property descriptors of <see cref="AspectRatioAdaptable.Class" />.
		/// </summary>
		public static readonly ContentClass Class;


		/// <summary>
		///   Descriptor of the Renderable 2D Color Operation media image effect content object type.
		/// </summary>
		public static readonly ContentObjectType Type;


		/// <summary>
		///   Descriptor of the property referencing the media image to render (decorated with
		///   <see cref="ContentObjectPropertyInspectableAttribute" />).
		/// </summary>
		public static readonly MediaImagePropertyDescriptor PropertyImage;


		/// <summary>
		///   Descriptor of the property 'Black threshold', also determining a <see cref="DoublePropertyValue" />.
		/// </summary>
		public static readonly DoublePropertyDescriptor PropertyBlackThreshold;


		/// <summary>
		///   Descriptor of the property 'Gamma red', also determining a <see cref="DoublePropertyValue" />.
		/// </summary>
		public static readonly DoublePropertyDescriptor PropertyGammaRed;


		/// <summary>
		///   Descriptor of the property 'Gamma green', also determining a <see cref="DoublePropertyValue" />.
		/// </summary>
		public static readonly DoublePropertyDescriptor PropertyGammaGreen;


		/// <summary>
		///   Descriptor of the property 'Gamma blue', also determining a <see cref="DoublePropertyValue" />.
		/// </summary>
		public static readonly DoublePropertyDescriptor PropertyGammaBlue;


		/// <summary>
		///   Initializes static members of the <see cref="MediaImageEffect" /> static class.
		/// </summary>
		/// <remarks>Sets up the property descriptors and content classes.</remarks>
		static MediaImageEffect()
		{
			// The descriptor has no default value, so a new object references no image until one
			// is assigned.
			PropertyImage = new MediaImagePropertyDescriptor(
				"Media image render effect",
				ContentObjectPropertyAccess.FullAccess,
				null,
				"Mediabild",
				null);

			// Black threshold defaults to 0 and is limited to 0 to 100 in the class below; the "-"
			// argument is its unit text.
			PropertyBlackThreshold = new DoublePropertyDescriptor(
				"Black threshold",
				"-",
				ContentObjectPropertyAccess.FullAccess,
				initialValue: 0,
				description: "Schwarzschwelle");

			// The three gamma descriptors default to 1 and are each limited to 0 to 15 in the
			// class below.
			PropertyGammaRed = new DoublePropertyDescriptor(
				"Gamma red",
				"-",
				ContentObjectPropertyAccess.FullAccess,
				1,
				"Gamma Rot",
				null);

			PropertyGammaGreen = new DoublePropertyDescriptor(
				"Gamma green",
				"-",
				ContentObjectPropertyAccess.FullAccess,
				1,
				"Gamma Grün",
				null);

			PropertyGammaBlue = new DoublePropertyDescriptor(
				"Gamma blue",
				"-",
				ContentObjectPropertyAccess.FullAccess,
				1,
				"Gamma Blau",
				null);

			// Class and Type are assigned last because they take the descriptors created above;
			// built any earlier, they would receive null fields. Properties are listed in the
			// order red, blue, green, which differs from the field order; inspectable properties
			// may be presented in this list order. AspectRatioAdaptable.Class adds its own
			// descriptors to this class.
			Class = new ContentClass(
				"Media image render effect",
				"Rendereffekt Mediabild 2D",
				"ContentClass",
				ColorEffectContentClasses.RenderEffect2D,
				AspectRatioAdaptable.Class,
				new ContentObjectPropertyDescriptor[]
				{
					PropertyImage.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
					PropertyBlackThreshold.AddAttributes(
						new ContentObjectPropertyInspectableAttribute(),
						new ContentObjectPropertyValueRangeAttribute(0.0, 100.0)),
					PropertyGammaRed.AddAttributes(
						new ContentObjectPropertyInspectableAttribute(),
						new ContentObjectPropertyValueRangeAttribute(0.0, 15.0)),
					PropertyGammaBlue.AddAttributes(
						new ContentObjectPropertyInspectableAttribute(),
						new ContentObjectPropertyValueRangeAttribute(0.0, 15.0)),
					PropertyGammaGreen.AddAttributes(
						new ContentObjectPropertyInspectableAttribute(),
						new ContentObjectPropertyValueRangeAttribute(0.0, 15.0))
				},
				null);

			// The type uses the same local and display names as the class it wraps.
			Type = new ContentObjectType("Media image render effect", "Rendereffekt Mediabild 2D", Class);
		}
	}
}
