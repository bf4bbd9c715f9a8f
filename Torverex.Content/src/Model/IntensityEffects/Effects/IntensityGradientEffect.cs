/*
 * Defines the intensity gradient effect, a 1D render effect with four inspectable settings: the
 * gradient itself, its width, a cycle rate and a direction flag. The four descriptors are static
 * field initializers, which C# runs before the static constructor body. They therefore already
 * exist when the constructor builds Class and then makes Type from it.
 */
using Torverex.Content.Model.Attributes;
using Torverex.Scripting.Compatibility;
using System;

namespace Torverex.Content.Model.IntensityEffects.Effects
{
    public static class IntensityGradientEffect
    {
        public static readonly ContentClass Class;
        public static readonly ContentObjectType Type;

        /// <summary>
        /// The gradient starts from IntensityGradient.BlackAndWhiteGradient, and its display name
        /// and description are the same string.
        /// </summary>
        public static readonly IntensityGradientPropertyDescriptor PropertyGradient =
            new IntensityGradientPropertyDescriptor(
                identifier: "Gradient",
                displayName: Strings.IntensityGradient,
                access: ContentObjectPropertyAccess.FullAccess,
                initialValue: IntensityGradient.BlackAndWhiteGradient,
                description: Strings.IntensityGradient
            );

        /// <summary>
        /// Defaults to 1.0, the upper end of the 0 to 1 range declared on the class below.
        /// </summary>
        public static readonly DoublePropertyDescriptor PropertyGradientWidth =
            new DoublePropertyDescriptor(
                identifier: "GradientWidth",
                displayName: Strings.PropertyGradientWidth,
                access: ContentObjectPropertyAccess.FullAccess,
                initialValue: 1.0,
                description: Strings.PropertyGradientWidthDescr
            );

        /// <summary>
        /// Defaults to 0.25, inside the declared range of 0 to 60, and its description text comes
        /// from Strings.Repetition.
        /// </summary>
        public static readonly DoublePropertyDescriptor PropertyCyclesPerSecond =
            new DoublePropertyDescriptor(
                identifier: "CyclesPerSecond",
                displayName: Strings.PropertyCyclesPerSecond,
                access: ContentObjectPropertyAccess.FullAccess,
                initialValue: 0.25,
                description: Strings.Repetition
            );

        /// <summary>
        /// The direction flag starts off.
        /// </summary>
        public static readonly BoolPropertyDescriptor PropertyInvertDirection =
            new BoolPropertyDescriptor(
                identifier: "InvertDirection",
                displayName: Strings.PropertyInvertDirection,
                access: ContentObjectPropertyAccess.FullAccess,
                initialValue: false,
                description: Strings.PropertyInvertDirectionDescr
            );

        static IntensityGradientEffect()
        {
            // Display text for both the class and the type comes from Strings.IntensityGradient,
            // while the identifier is the fixed string IntensityGradientEffect. Range attributes
            // are attached only to the width and the cycle rate; the gradient and the direction
            // flag get only the inspectable attribute.
            Class = new ContentClass(
                displayName: Strings.IntensityGradient,
                identifier: "IntensityGradientEffect",
                description: ContentClassDescriptions.IntensityGradientEffect,
                parent: IntensityEffectContentClasses.RenderEffect1D,
                properties: new ContentObjectPropertyDescriptor[] 
                {
                    PropertyGradient.AddAttributes(
                        new ContentObjectPropertyInspectableAttribute()
                    ),
                    PropertyGradientWidth.AddAttributes(
                        new ContentObjectPropertyInspectableAttribute(),
                        new ContentObjectPropertyValueRangeAttribute(
                            min: 0.0,
                            max: 1.0
                        )
                    ),
                    PropertyCyclesPerSecond.AddAttributes(
                        new ContentObjectPropertyInspectableAttribute(),
                        new ContentObjectPropertyValueRangeAttribute(
                            min: 0.0,
                            max: 60.0
                        )
                    ),
                    PropertyInvertDirection.AddAttributes(
                        new ContentObjectPropertyInspectableAttribute()
                    )
                }
            );

            // Type is made after Class because it takes the finished class.
            Type = new ContentObjectType(
                name: Strings.IntensityGradient,
                identifier: "IntensityGradientEffect",
                contentClass: Class
            );
        }
    }
}
