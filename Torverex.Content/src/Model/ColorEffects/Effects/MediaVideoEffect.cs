namespace Torverex.Content.Model.ColorEffects.Effects
{
	using System;
	using Attributes;
	using Contracts.Content;
	using Contracts.Internal.Content;
	using Torverex.Content.Model.PositionMappedEffects;

	/// <summary>
	///   Descriptions of the properties of the Media Video Render 2D effect for external use (aka the Content Class Media Video
	///   Renderer 2D content object).
	/// </summary>
	public static class MediaVideoEffect
	{
		/// <summary>
		///   Compound property descriptor constructed by <see cref="PropertyVideo" />, <see cref="PropertyRepeat" />,
		///   <see cref="PropertyFps" />, <see cref="PropertyBlackThreshold" />, <see cref="PropertyGammaBlue" />,
		///   <see cref="PropertyGammaGreen" />, and <see cref="PropertyGammaRed" />, as well as all property descriptors
		///   of <see cref="AspectRatioAdaptable.Class" />.
		/// </summary>
		public static readonly ContentClass Class;


		/// <summary>
		///   Descriptor of the Renderable 2D Color Operation media video effect content object type.
		/// </summary>
		public static readonly ContentObjectType Type;


		/// <summary>
		///   Descriptor of the property referencing the media video to render (decorated with
		///   <see cref="ContentObjectPropertyInspectableAttribute" />).
		/// </summary>
		public static readonly MediaVideoPropertyDescriptor PropertyVideo;


		/// <summary>
		///   Descriptor of a property storing a Boolean value that determines whether the video should be repeated after its end has been
		///   reached, also determining a <see cref="BoolPropertyValue" />.
		/// </summary>
		public static readonly BoolPropertyDescriptor PropertyRepeat;


		/// <summary>
		///   Descriptor of a property determining the frame rate with which to render the video, also determining a
		///   <see cref="DoublePropertyValue" />.
		/// </summary>
		public static readonly DoublePropertyDescriptor PropertyFps;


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
		///   Initializes static members of the <see cref="MediaVideoEffect" /> static class.
		/// </summary>
		/// <remarks>Sets up the property descriptors and content classes.</remarks>
		static MediaVideoEffect()
		{
			// The descriptor has no default value, so a new object references no video until one
			// is assigned.
			PropertyVideo = new MediaVideoPropertyDescriptor(
				"Media video render effect",
				ContentObjectPropertyAccess.FullAccess,
				null,
				"Medienvideo",
				null);

			// Repeat defaults to true, so a video loops unless this is switched off.
			PropertyRepeat = new BoolPropertyDescriptor(
				"Repeat",
				ContentObjectPropertyAccess.FullAccess,
				true,
				"Wiederholen",
				null);

			// This overload takes no unit argument, unlike the threshold and gamma descriptors.
			// FPS defaults to 25 and the class below gives it no value range attribute, so zero or
			// negative values are not excluded here.
			PropertyFps = new DoublePropertyDescriptor(
				"FPS",
				ContentObjectPropertyAccess.FullAccess,
				25,
				"FPS",
				null);

			// Black threshold defaults to 0 and is limited to 0 to 100 in the class below.
			PropertyBlackThreshold = new DoublePropertyDescriptor(
				"Black threshold",
				"-",
				ContentObjectPropertyAccess.FullAccess,
				initialValue: 0,
				description: "Schwarzschwelle");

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

			// The class must be created after every descriptor it lists. Repeat and FPS receive
			// only the inspectable attribute. AspectRatioAdaptable.Class adds its descriptors to
			// this class.
			Class = new ContentClass(
				"Media video render effect",
				"Rendereffekt Medienvideo 2D",
				"ContentClass",
				ColorEffectContentClasses.RenderEffect2D,
				AspectRatioAdaptable.Class,
				new ContentObjectPropertyDescriptor[]
				{
					PropertyVideo.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
					PropertyRepeat.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
					PropertyFps.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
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

			// The type shares its names with the class.
			Type = new ContentObjectType("Media video render effect", "Rendereffekt Medienvideo 2D", Class);
		}
	}
}
