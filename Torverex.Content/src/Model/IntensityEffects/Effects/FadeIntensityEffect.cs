/*
 * Declares the fade intensity effect. It has a base FadeEffect class carrying start and stop
 * intensities, three dimension-specific classes that also derive from the matching RenderEffect
 * class, and one object type for each. Everything is set by static field initializers, which C#
 * runs in textual order, so each field must stay below the fields it reads. For example, moving
 * Class above the two property descriptors would build it with null entries, and moving a type
 * above its class would pass null to CreateType.
 */
using Torverex.Content.Model.Attributes;
using Torverex.Scripting.Compatibility;
using System;

namespace Torverex.Content.Model.IntensityEffects.Effects
{
    public static class FadeIntensityEffect
    {
        /// <summary>
        /// Start intensity defaults to an HdrIntensity of 0 and stop intensity to 1, so a new
        /// fade's two values begin at 0 and 1.
        /// </summary>
        public static readonly HdrIntensityPropertyDescriptor PropertyStartintensity = new HdrIntensityPropertyDescriptor(
            name: Strings.PropertyNameStartintensity,
            access: ContentObjectPropertyAccess.FullAccess,
            initialValue: new HdrIntensity(0f),
            description: PropertyDescriptions.StartIntensity
        );

        public static readonly HdrIntensityPropertyDescriptor PropertyStopintensity = new HdrIntensityPropertyDescriptor(
            name: Strings.PropertyNameStopintensity,
            access: ContentObjectPropertyAccess.FullAccess,
            initialValue: new HdrIntensity(1f),
            description: PropertyDescriptions.StopIntensity
        );


        /// <summary>
        /// The base class has no parent and carries both intensity properties, each marked
        /// inspectable.
        /// </summary>
        public static readonly ContentClass Class = new ContentClass(
            displayName: "FadeEffect",
            identifier: "FadeEffect",
            description: ContentClassDescriptions.FadeEffect,
            properties: new ContentObjectPropertyDescriptor[]
            {
                PropertyStartintensity.AddAttributes(
                    new ContentObjectPropertyInspectableAttribute()
                ),
                PropertyStopintensity.AddAttributes(
                    new ContentObjectPropertyInspectableAttribute()
                )
            }
        );

        /// <summary>
        /// Each dimension class has two parents: Class and the RenderEffect class of its own
        /// dimension.
        /// </summary>
        public static readonly ContentClass Class1D = new ContentClass(
            displayName: "FadeEffect1D",
            identifier: "FadeEffect1D",
            description: ContentClassDescriptions.FadeEffect1D,
            parentA: Class,
            parentB: IntensityEffectContentClasses.RenderEffect1D
        );
        public static readonly ContentClass Class2D = new ContentClass(
            displayName: "FadeEffect2D",
            identifier: "FadeEffect2D",
            description: ContentClassDescriptions.FadeEffect2D,
            parentA: Class,
            parentB: IntensityEffectContentClasses.RenderEffect2D
        );
        public static readonly ContentClass Class3D = new ContentClass(
            displayName: "FadeEffect3D",
            identifier: "FadeEffect3D",
            description: ContentClassDescriptions.FadeEffect3D,
            parentA: Class,
            parentB: IntensityEffectContentClasses.RenderEffect3D
        );

        public static readonly ContentObjectType Type1D = CreateType(
            name: "FadeEffect1D",
            identifier: "FadeEffect1D",
            contentClass: Class1D
        );

        public static readonly ContentObjectType Type2D = CreateType(
            name: "FadeEffect2D",
            identifier: "FadeEffect2D",
            contentClass: Class2D
        );

        public static readonly ContentObjectType Type3D = CreateType(
            name: "FadeEffect3D",
            identifier: "FadeEffect3D",
            contentClass: Class3D
        );

        /// <summary>
        /// Any class that is not a kind of Class is rejected with an ArgumentException naming
        /// contentClass. The three classes above each list Class as a parent and are passed here
        /// during field initialization, so a failed check would surface when the type first loads.
        /// </summary>
        private static ContentObjectType CreateType (
			string name, 
			string identifier, 
			ContentClass contentClass
		)
        {
            if (!contentClass.IsKindOf(FadeIntensityEffect.Class))
                throw new ArgumentException("The content class has to be of type FadeIntensityEffect.Class.", "contentClass");
            return new ContentObjectType(
    			name: name,
    			identifier: identifier,
    			contentClass: contentClass
    		);
        }
    }
}
