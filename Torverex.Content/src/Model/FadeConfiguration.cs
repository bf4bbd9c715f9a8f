/*
 * Declares the content class for fade effects and its three property descriptors: Length (2000000
 * by default, range 0 to long.MaxValue), a design-time-only interpolation enum (Linear by default)
 * and IsEnabled (true by default). Static field initializers run in text order, so
 * InterpolationType is set before PropertyInterpolation uses it, the descriptors exist before
 * Class bundles them, and Class exists before Type is built from it. Moving a field above one it
 * reads would pass null into a constructor. Type reuses the class's name and identifier strings.
 * FadeTimeValidator watches PropertyLength and sets it whenever an item's fade lengths no longer
 * fit inside the item.
 */
using System;

using Torverex.Base.Collections;
using Torverex.Content.Model.Attributes;

namespace Torverex.Content.Model
{
    /// <summary>
    /// Defines the <see cref="ContentClass"/> for fade effects.
    /// </summary>
    public static class FadeConfiguration
    {
        /// <summary>
        /// Gets the <see cref="EnumPropertyType{T}"/> for the interpolation type.
        /// </summary>
        public static readonly EnumPropertyType<InterpolationType> InterpolationType =
            new EnumPropertyType<InterpolationType>("A23_InterpolationType");

        // Property descriptions

        /// <summary>
        /// Gets the <see cref="TimePropertyDescriptor"/> for the length.
        /// </summary>
        public static readonly TimePropertyDescriptor PropertyLength =
            new TimePropertyDescriptor(
                "Length",
                "Length",
                ContentObjectPropertyAccess.FullAccess,
                2000000L,
                "A25_Length");

        /// <summary>
        /// Gets the <see cref="EnumPropertyDescriptor{T}"/> for the interpolation.
        /// </summary>
        public static readonly EnumPropertyDescriptor<InterpolationType> PropertyInterpolation =
            new EnumPropertyDescriptor<InterpolationType>(
                "A23_InterpolationType",
                "A23_InterpolationType",
                ContentObjectPropertyAccess.DesignTimeOnly,
                InterpolationType, 
                Model.InterpolationType.Linear,
                "A28_Interpolation");

        /// <summary>
        /// Gets the <see cref="BoolPropertyDescriptor"/> for the is enabled property.
        /// </summary>
        public static readonly BoolPropertyDescriptor PropertyIsEnabled =
            new BoolPropertyDescriptor(
                "IsEnabled",
                "Is Enabled",
                ContentObjectPropertyAccess.FullAccess,
                true,
                "A2034_IsEnabledDescription");

        /// <summary>
        /// Gets the class for a fade configuration.
        /// </summary>
        public static readonly ContentClass Class =
            new ContentClass("A2511_FadeConfigurationClassrName",
                             "4d90907c-accb-4102-b9d8-63534083a734",
                             "A24_FadeConfigurationClassDescription",
                             BaseContentClass.Instance,
                             new ContentObjectPropertyDescriptor[]
                             {
                                 PropertyLength.AddAttributes(
                                    new ContentObjectPropertyInspectableAttribute(),
                                    new ContentObjectPropertyTimelineRepresentedAttribute(),
                                    new ContentObjectPropertyValueRangeAttribute(0L, long.MaxValue)),

                                 PropertyInterpolation.AddAttributes(
                                    new ContentObjectPropertyInspectableAttribute()),

                                 PropertyIsEnabled.AddAttributes(
                                    new ContentObjectPropertyInspectableAttribute(),
                                    new ContentObjectPropertyTimelineRepresentedAttribute())
                             });

        /// <summary>
        /// The content object type for editing.
        /// </summary>
        public static readonly ContentObjectType Type = new ContentObjectType(
            "A2511_FadeConfigurationClassrName",
            "4d90907c-accb-4102-b9d8-63534083a734",
            Class);
    }

    /// <summary>
    /// Object-reference property type tied to FadeConfiguration.Class, for properties that point at
    /// a fade configuration object.
    /// </summary>
    internal static class FadeConfigurationReference
    {
        /// <summary>
        /// Reading FadeConfiguration.Class here makes the runtime initialize FadeConfiguration's
        /// static fields first, so Class is never null when this field is set.
        /// </summary>
        public static readonly ObjectRefPropertyType Type =
            new ObjectRefPropertyType("FadeConfigurationRefPropertyType", FadeConfiguration.Class);
    }
}
