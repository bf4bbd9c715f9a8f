/*
 * Registers the Decolorize RGBW effect in the content model: one parent class, then a 1D, 2D and
 * 3D subclass that each expose a single Effect property, then one object type per subclass. Each
 * subclass passes both Class and the intensity render-effect class of its own dimension to the
 * ContentClass constructor. Its Effect slot is typed for RGBW render effects of that same
 * dimension. The object types are DecolorizeEffectType instances, so their short descriptions come
 * from that class.
 */
using Torverex.Content.Model.Attributes;
using Torverex.Content.Model.IntensityEffects;
using Torverex.Content.Model.RgbwEffects;
using System;


namespace Torverex.Content.Model.RgbwIntensityMapping
{
    public static class DecolorizeRgbwEffect
    {
		/// <summary>
		/// Identifier of the Effect slot. DecolorizeEffectType looks the slot up by this same
		/// value, so the two must stay in step.
		/// </summary>
		public static readonly String PropertyNameEffect;

		/// <summary>
		/// Common parent of the three dimensional classes. CreateContentObjectType rejects any
		/// class that is not a kind of it.
		/// </summary>
		public static readonly ContentClass Class;
		public static readonly ContentClass Class1D;
		public static readonly ContentClass Class2D;
		public static readonly ContentClass Class3D;

		public static readonly ContentObjectType Type1D;
		public static readonly ContentObjectType Type2D;
		public static readonly ContentObjectType Type3D;

		/// <summary>
		/// Statement order matters. CreateClassHelper reads PropertyNameEffect and Class, and
		/// CreateContentObjectType checks each dimensional class against Class, so those fields
		/// must be assigned before they are used.
		/// </summary>
		static DecolorizeRgbwEffect()
		{
		    PropertyNameEffect = "Effect";

		    Class = new ContentClass
		    (
		        "Decolorize RGBW Effect",
		        "Torverex.DecolorizeRgbwEffect",
		        "DecolorizeRgbwEffect.Class"
		    );
		    // The 1D class pairs the intensity 1D render-effect class with an Effect slot typed
		    // for RGBW 1D render effects; the 2D and 3D classes follow the same pattern with their
		    // own dimension.
		    Class1D = CreateClassHelper
		    (
		        "Decolorize RGBW 1D Effect",
		        "Torverex.DecolorizeRgbwEffect1D",
		        "DecolorizeRgbwEffect1D.Class",
		        IntensityEffectContentClasses.RenderEffect1D,
		        RgbwEffectPropertyTypes.RenderEffect1D
		    );
		    Class2D = CreateClassHelper
		    (
		        "Decolorize RGBW 2D Effect",
		        "Torverex.DecolorizeRgbwEffect2D",
		        "DecolorizeRgbwEffect2D.Class",
		        IntensityEffectContentClasses.RenderEffect2D,
		        RgbwEffectPropertyTypes.RenderEffect2D
		    );
		    Class3D = CreateClassHelper
		    (
		        "Decolorize RGBW 3D Effect",
		        "Torverex.DecolorizeRgbwEffect3D",
		        "DecolorizeRgbwEffect3D.Class",
		        IntensityEffectContentClasses.RenderEffect3D,
		        RgbwEffectPropertyTypes.RenderEffect3D
		    );

		    // Each type repeats the name and identifier of the class it wraps.
		    Type1D = CreateContentObjectType
		    (
		        "Decolorize RGBW 1D Effect",
		        "Torverex.DecolorizeRgbwEffect1D",
		        Class1D
		    );
		    Type2D = CreateContentObjectType
		    (
		        "Decolorize RGBW 2D Effect",
		        "Torverex.DecolorizeRgbwEffect2D",
		        Class2D
		    );
		    Type3D = CreateContentObjectType
		    (
		        "Decolorize RGBW 3D Effect",
		        "Torverex.DecolorizeRgbwEffect3D",
		        Class3D
		    );
		}

		/// <summary>
		/// Builds one dimensional subclass by passing Class and baseContentClass to the
		/// constructor, with one Effect object-reference property that accepts
		/// effectPropertyTypeObject. The property has full access and is marked both inspectable
		/// and represented on the timeline.
		/// </summary>
		private static ContentClass CreateClassHelper(string name, string identifier, string description, ContentClass baseContentClass, ObjectRefPropertyType effectPropertyTypeObject)
		{
		    ContentClass contentClass = new ContentClass
		    (
		        name,
		        identifier,
		        description,
		        Class,
		        baseContentClass,
		        new ContentObjectPropertyDescriptor[]
		        {
		            new ObjectRefPropertyDescriptor
		            (
		                PropertyNameEffect,
		                ContentObjectPropertyAccess.FullAccess,
		                effectPropertyTypeObject,
		                "DecolorizeRgbwEffect.Effect"
		            )
		            .AddAttributes
		            (
		                new ContentObjectPropertyInspectableAttribute(),
		                new ContentObjectPropertyTimelineRepresentedAttribute()
		            )
		        }
		    );

		    return contentClass;
		}

		/// <summary>
		/// Throws ArgumentException for any class without Class among its ancestors; otherwise the
		/// class is wrapped in a DecolorizeEffectType.
		/// </summary>
		private static ContentObjectType CreateContentObjectType(string name, string identifier, ContentClass contentClass)
		{
		    if (!contentClass.IsKindOf(Class))
		    {
		        throw new ArgumentException("Content class must be a Decolorize RGBW Effect class.", "contentClass");
		    }

		    return new DecolorizeEffectType(name, identifier, contentClass);
		}
	}
}
