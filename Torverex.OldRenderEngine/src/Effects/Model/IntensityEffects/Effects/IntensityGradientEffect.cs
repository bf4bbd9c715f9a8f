/*
 * Describes a one-dimensional intensity gradient effect. Its class is built on the 1D
 * render-effect class and carries four inspectable, disk-stored properties: the gradient itself,
 * its width, a cycle rate and a direction flag. All fields are assigned in the static constructor,
 * with the descriptors first, because the class array reads the descriptors and the type reads the
 * class.
 */
using Torverex.Scripting.Compatibility;
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;

namespace Torverex.OldRenderEngine.Effects.Model.IntensityEffects.Effects
{
    public static class IntensityGradientEffect
    {
        public static readonly ContentClass Class;
        public static readonly ContentObjectType Type;

        public static readonly IntensityGradientPropertyDescriptor PropertyGradient;
        public static readonly DoublePropertyDescriptor PropertyGradientWidth;
        public static readonly DoublePropertyDescriptor PropertyCyclesPerSecond;
        public static readonly BoolPropertyDescriptor PropertyInvertDirection;

        static IntensityGradientEffect()
        {
            // The default gradient is IntensityGradient.BlackAndWhiteGradient; the identifier,
            // display name and description here are literal strings rather than resource entries.
            PropertyGradient = new IntensityGradientPropertyDescriptor(
                "Gradient",
                "Gradient",
                ContentObjectPropertyAccess.ReadWriteDisk,
                IntensityGradient.BlackAndWhiteGradient,
                "Gradient");

            PropertyGradientWidth = new DoublePropertyDescriptor(
                "GradientWidth",
                "Gradient Width",
                ContentObjectPropertyAccess.ReadWriteDisk,
                1.0d,
                "Gradient Width",
                null);

            PropertyCyclesPerSecond = new DoublePropertyDescriptor(
                "CyclesPerSecond",
                "Cycles per second",
                ContentObjectPropertyAccess.ReadWriteDisk,
                0.25,
                "Cycles per second");

            PropertyInvertDirection = new BoolPropertyDescriptor(
                "InvertDirection",
                "Invert direction",
                ContentObjectPropertyAccess.ReadWriteDisk,
                false,
                "Invert direction");

            Class = new ContentClass(
                ContentClassNames.IntensityGradientEffect,
                 ContentClassDisplayNames.IntensityGradientEffect,
                ResBinder.cls_IntensityGradientEffect,
                IntensityEffectContentClasses.RenderEffect1D,
                new ContentObjectPropertyDescriptor[]
                        {
                            PropertyGradient.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                            PropertyGradientWidth.AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyValueRangeAttribute(0.0, 1.0)),
                            PropertyCyclesPerSecond.AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyValueRangeAttribute(0.0, 60.0)), 
                            PropertyInvertDirection.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                        },
                null);

            // Built last, after Class is assigned, so the ContentObjectType constructor receives a
            // non-null class.
            Type = new ContentObjectType(
                ContentClassNames.IntensityGradientEffect,
                ContentClassDisplayNames.IntensityGradientEffect,
                Class);
        }
    }
}
