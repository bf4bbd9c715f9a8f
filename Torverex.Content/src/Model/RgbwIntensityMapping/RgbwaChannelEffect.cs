/*
 * Registers the RGBW channel effect in the content model: a parent class, 1D, 2D and 3D
 * subclasses, and one object type for each. Each subclass carries two properties: a shared Channel
 * enum descriptor that defaults to White, and an Effect slot that accepts intensity transform
 * effects of the same dimension. Each subclass is also built on the RGBW transform-effect class of
 * that dimension. The static constructor sets the Channel descriptor, the slot name and Class
 * first, because CreateClassHelper and CreateContentObjectType read them. The types are
 * RgbwaChannelEffectType instances, which format the short description.
 */
using Torverex.Content.Model.Attributes;
using Torverex.Content.Model.IntensityEffects;
using Torverex.Content.Model.RgbwEffects;
using System;


namespace Torverex.Content.Model.RgbwIntensityMapping
{
    public static class RgbwaChannelEffect
    {
		/// <summary>
		/// This one descriptor instance is placed in all three subclasses, and AddAttributes is
		/// called on it once per subclass.
		/// </summary>
		public static readonly EnumPropertyDescriptor<RgbwaChannel> PropertyChannel;
		public static readonly String PropertyNameEffect;

		public static readonly ContentClass Class;
		public static readonly ContentClass Class1D;
		public static readonly ContentClass Class2D;
		public static readonly ContentClass Class3D;

		public static readonly ContentObjectType Type1D;
		public static readonly ContentObjectType Type2D;
		public static readonly ContentObjectType Type3D;

		static RgbwaChannelEffect()
		{
			// Channel values are typed by RgbwaChannelPropertyType.Instance and start at
			// RgbwaChannel.White.
			PropertyChannel = new EnumPropertyDescriptor<RgbwaChannel>("Torverex.RgbwaChannelEffect.Channel", ContentObjectPropertyAccess.FullAccess, RgbwaChannelPropertyType.Instance, RgbwaChannel.White, "RgbwaChannelEffect.Channel");
			PropertyNameEffect = "Effect";

			Class = new ContentClass("RGBW Channel Effect", "Torverex.RgbwaChannelEffect", "RgbwaChannelEffect.Class");
			// Each type created below reuses the identifier string of its class.
			Class1D = CreateClassHelper("RGBW Channel 1D Effect", "Torverex.RgbwaChannelEffect1D", "RgbwaChannelEffect1D.Class", RgbwEffectContentClasses.TransformEffect1D, IntensityEffectPropertyTypes.TransformEffect1D);
			Class2D = CreateClassHelper("RGBW Channel 2D Effect", "Torverex.RgbwChannelEffect2D", "RgbwaChannelEffect2D.Class", RgbwEffectContentClasses.TransformEffect2D, IntensityEffectPropertyTypes.TransformEffect2D);
			Class3D = CreateClassHelper("RGBW Channel 3D Effect", "Torverex.RgbwChannelEffect3D", "RgbwaChannelEffect3D.Class", RgbwEffectContentClasses.TransformEffect3D, IntensityEffectPropertyTypes.TransformEffect3D);

			Type1D = CreateContentObjectType("RGBW Channel 1D Effect", "Torverex.RgbwaChannelEffect1D", Class1D);
			Type2D = CreateContentObjectType("RGBW Channel 2D Effect", "Torverex.RgbwChannelEffect2D", Class2D);
			Type3D = CreateContentObjectType("RGBW Channel 3D Effect", "Torverex.RgbwChannelEffect3D", Class3D);
		}

		/// <summary>
		/// Builds one subclass by passing Class and baseContentClass as parents, with Channel
		/// listed before Effect. Both properties are inspectable, and only Effect is also
		/// represented on the timeline.
		/// </summary>
		private static ContentClass CreateClassHelper(string name, string identifier, string description, ContentClass baseContentClass, ObjectRefPropertyType effectPropertyTypeObject)
		{
		    ContentClass contentClass = new ContentClass(
		        name,
		        identifier,
		        description,
		        Class,
		        baseContentClass,
		        new ContentObjectPropertyDescriptor[]
		        {
                    PropertyChannel.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
		            new ObjectRefPropertyDescriptor(
		                PropertyNameEffect,
		                ContentObjectPropertyAccess.FullAccess,
		                effectPropertyTypeObject,
                        "RgbwaChannelEffect.Effect")
		            .AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyTimelineRepresentedAttribute())
		        });
		    return contentClass;
		}

		/// <summary>
		/// Throws ArgumentException for any class that does not descend from Class; otherwise the
		/// class is wrapped in an RgbwaChannelEffectType.
		/// </summary>
		private static ContentObjectType CreateContentObjectType(string name, string identifier, ContentClass contentClass)
		{
		    if (!contentClass.IsKindOf(Class))
		    {
		        throw new ArgumentException("Content class must be a RGBW Channel Effect class.", "contentClass");
		    }

		    return new RgbwaChannelEffectType(name, identifier, contentClass);
		}
	}
}
