/*
 * Declares the aspect-ratio content class: an enum property type for AspectRatioMode, a descriptor
 * built on it that defaults to Stretch, and a class that exposes that one descriptor as
 * inspectable.
 */
using Torverex.Content.Model.Attributes;

namespace Torverex.Content.Model.ColorEffects
{
	public static class AspectRatioAdaptable
	{
		/// <summary>
		/// Static field initializers run in textual order, so this type must stay above
		/// PropertyRatio, which reads it while being constructed.
		/// </summary>
		public static readonly EnumPropertyType<AspectRatioMode> AspectRatioModeType = new EnumPropertyType<AspectRatioMode>("AspectRatioMode");

		public static readonly EnumPropertyDescriptor<AspectRatioMode> PropertyRatio = new EnumPropertyDescriptor<AspectRatioMode>(
			"Aspect Ratio",
			ContentObjectPropertyAccess.FullAccess,
			AspectRatioModeType,
			AspectRatioMode.Stretch);

		public static readonly ContentClass Class =
			new ContentClass(
				"AspectRatioAdaptable",
				"Aspect Ratio",
				ObjectIcons.AspectRatioAdaptable,
				new ContentObjectPropertyDescriptor[] {
					PropertyRatio.AddAttributes(
						new ContentObjectPropertyInspectableAttribute())
				},
				null);
	}
}
