/*
 * Defines color intensity mapping: a base class plus 1D, 2D and 3D classes that each pick an RGBA
 * channel and hold one inspectable, timeline-shown effect slot, each with its own content object
 * type. The class-building Create passes the shared base and a transform class of the matching
 * dimension. The type-building Create rejects classes that are not a kind of that base. Everything
 * is built by static field initializers, so declaration order is build order.
 */
using System;

using Torverex.Content.Model.Attributes;

namespace Torverex.Content.Model.ColorIntensityMapping
{
	public static class RgbaChannelEffect
	{
		/// <summary>
		/// RgbaChannelEffectTypes.Channel lives in another class, so reading it here runs that
		/// class's initializer first, whatever the field order in this file.
		/// </summary>
		public static readonly EnumPropertyDescriptor<RgbaChannel> PropertyChannel = new EnumPropertyDescriptor<RgbaChannel>(
			"Channel",
			ContentObjectPropertyAccess.FullAccess,
			RgbaChannelEffectTypes.Channel,
			initialValue: RgbaChannel.Alpha);

		/// <summary>
		/// This one name both labels the effect slot in Create and locates that slot in
		/// DescribeShort, so the two uses must stay identical.
		/// </summary>
		public static readonly string PropertyNameEffect = "Effect";

		public static readonly ContentClass Class =
			new ContentClass(
				"ColorIntensityMapping",
				"Color Intensity Mapping",
				ObjectIcons.RgbaChannelEffect);
		/// <summary>
		/// Class must stay declared above these lines because Create passes it as a base. Declared
		/// later, it would still be null here.
		/// </summary>
		public static readonly ContentClass Class1D = RgbaChannelEffect.Create("ColorIntensityMapping1D", "Color Intensity Mapping (1D)", ObjectIcons.RgbaChannelEffect1D, Torverex.Content.Model.ColorEffects.ColorEffectContentClasses.TransformEffect1D, IntensityEffectPropertyTypes.TransformEffect1D);
		public static readonly ContentClass Class2D = RgbaChannelEffect.Create("ColorIntensityMapping2D", "Color Intensity Mapping (2D)", ObjectIcons.RgbaChannelEffect2D, Torverex.Content.Model.ColorEffects.ColorEffectContentClasses.TransformEffect2D, IntensityEffectPropertyTypes.TransformEffect2D);
		public static readonly ContentClass Class3D = RgbaChannelEffect.Create("ColorIntensityMapping3D", "Color Intensity Mapping (3D)", ObjectIcons.RgbaChannelEffect3D, Torverex.Content.Model.ColorEffects.ColorEffectContentClasses.TransformEffect3D, IntensityEffectPropertyTypes.TransformEffect3D);

		/// <summary>
		/// With three arguments, overload resolution picks the type-building Create, which
		/// validates the class before wrapping it.
		/// </summary>
		public static readonly ContentObjectType Type1D = RgbaChannelEffect.Create("ColorIntensityMapping1D", "Color Intensity Mapping (1D)", RgbaChannelEffect.Class1D);
		public static readonly ContentObjectType Type2D = RgbaChannelEffect.Create("ColorIntensityMapping2D", "Color Intensity Mapping (2D)", RgbaChannelEffect.Class2D);
		public static readonly ContentObjectType Type3D = RgbaChannelEffect.Create("ColorIntensityMapping3D", "Color Intensity Mapping (3D)", RgbaChannelEffect.Class3D);

		static ContentClass Create(string identifier, string displayName, string objectIcon, ContentClass renderEffectBase, ObjectRefPropertyType renderEffect)
		{
			var contentClass =
				new ContentClass(
					identifier,
					displayName,
					objectIcon,
					Class,
					renderEffectBase,
					new ContentObjectPropertyDescriptor[] {
						PropertyChannel.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
						new ObjectRefPropertyDescriptor(
							PropertyNameEffect,
							ContentObjectPropertyAccess.FullAccess,
							renderEffect)
						.AddAttributes(
							new ContentObjectPropertyInspectableAttribute(),
							new ContentObjectPropertyTimelineRepresentedAttribute())
					});

			return contentClass;
		}

		static ContentObjectType Create(string identifier, string displayName, ContentClass contentClass)
		{
			// Class1D, Class2D and Class3D all receive Class from the class-building Create, which
			// is what this check expects. Any other class is refused.
			if (!contentClass.IsKindOf(RgbaChannelEffect.Class)) {
				throw new ArgumentException("Content class must be valid parameter for color intensity mapping effect", "contentClass");
			}

			return new RgbaChannelEffectContentObjectType(identifier, displayName, contentClass);
		}

		sealed class RgbaChannelEffectContentObjectType : ContentObjectType
		{
			public RgbaChannelEffectContentObjectType(string identifier, string displayName, ContentClass contentClass)
				: base(identifier, displayName, contentClass)
			{
			}

			public override string DescribeShort(DesignTimeContentObject spec)
			{
				// Only objects whose type is this exact instance get the custom text, such as
				// "Color Intensity Mapping: Alpha, " followed by the slot summary. Every other
				// object falls back to the base description.
				if (spec.Type == this) {
					return string.Format(
						"Color Intensity Mapping: {0}, {1}",
						spec.GetPropertyValue(RgbaChannelEffect.PropertyChannel),
						ContentObjectType.DescribeSlotShort(spec.FindPropertyByIdentifier(RgbaChannelEffect.PropertyNameEffect)));
				}

				return base.DescribeShort(spec);
			}
		}
	}

	static class RgbaChannelEffectTypes
	{
		public static readonly EnumPropertyType<RgbaChannel> Channel = new EnumPropertyType<RgbaChannel>("RgbaChannel");
	}
}
