namespace Torverex.Content.Model.ColorEffects.Effects
{
	using System;
	using Attributes;
	using Contracts.Content;
	using Contracts.Internal.Content;
	using Torverex.Content.Model.PositionMappedEffects;
	using VideoInput.Contracts.SourcesManagement;

	/// <summary>
	///   Descriptions of the properties of the Media Live Video Stream Render 2D effect for external use (aka the Content Class Media
	///   Live Video Stream Render 2D content object).
	/// </summary>
	public static class MediaLiveVideoStreamEffect
	{
		/// <summary>
		///   Compound property descriptor constructed by <see cref="PropertyVideoSource" />, <see cref="PropertyBlackThreshold" />,
		///   <see cref="PropertyGammaBlue" />, <see cref="PropertyGammaGreen" />, and <see cref="PropertyGammaRed" />, as well as all
		///   property descriptors of <see cref="AspectRatioAdaptable.Class" />.
		/// </summary>
		public static readonly ContentClass Class;


		/// <summary>
		///   Descriptor of the Renderable 2D Color Operation media live video stream effect content object type.
		/// </summary>
		public static readonly ContentObjectType Type;


		/// <summary>
		///   Descriptor of the property referencing the video source to render (decorated with
		///   <see cref="ContentObjectPropertyInspectableAttribute" />).
		/// </summary>
		public static readonly MediaVideoSourcePropertyDescriptor PropertyVideoSource;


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


		/// <summary>Initializes static members of the <see cref="MediaLiveVideoStreamEffect" /> static class.</summary>
		/// <remarks>Sets up the property descriptors and content classes.</remarks>
		static MediaLiveVideoStreamEffect()
		{
			// The descriptor has no default value, so a new object references no video source
			// until one is assigned.
			PropertyVideoSource = new MediaVideoSourcePropertyDescriptor(
				"Media Live Video Stream Render Effect",
				ContentObjectPropertyAccess.FullAccess,
				null,
				"Mediensignal",
				null);

			// Black threshold defaults to 0 and is limited to 0 to 100 in the class below, the
			// same as for the image and video effects.
			PropertyBlackThreshold = new DoublePropertyDescriptor(
				"Black threshold",
				"-",
				ContentObjectPropertyAccess.FullAccess,
				initialValue: 0,
				description: "Schwarzschwelle",
				category: null);

			// Each gamma channel defaults to 1 and is limited to 0 to 15 in the class below.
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

			// The class is built after all descriptors because it takes them as arguments. The
			// gamma properties are listed red, blue, green, and AspectRatioAdaptable.Class adds
			// its descriptors to this class.
			Class = new ContentClass(
				"Media Live Video Stream Render Effect",
				"Rendereffekt Mediensignal 2D",
				"ContentClass",
				ColorEffectContentClasses.RenderEffect2D,
				AspectRatioAdaptable.Class,
				new ContentObjectPropertyDescriptor[]
				{
					PropertyVideoSource.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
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

			// The type reuses the names of the class it is based on.
			Type = new ContentObjectType("Media Live Video Stream Render Effect", "Rendereffekt Mediensignal 2D", Class);
		}
	}
}
