/*
 * Describes a one-dimensional trigonometric intensity render effect as a content class with six
 * settable, inspectable properties, plus a matching content object type. A private enum property
 * type feeds the Function descriptor, the descriptors fill Class, and Type wraps Class. Static
 * initializers run in the order written, so each field has to stay below the fields it reads.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;

namespace Torverex.OldRenderEngine.Effects.Model.IntensityEffects.Effects
{
    public static class TrigonometricIntensityEffect
    {
        /// <summary>
        /// This private enum type for MathEffectFunctionKind must stay above PropertyFunction,
        /// which reads it.
        /// </summary>
        private static readonly EnumPropertyType<MathEffectFunctionKind> _typeMathEffectFunctionKind = new EnumPropertyType<MathEffectFunctionKind>("MathEffectFunctionKind");

        /// <summary>
        /// Function passes MathEffectFunctionKind.Sine as its value.
        /// </summary>
        public static readonly EnumPropertyDescriptor<MathEffectFunctionKind> PropertyFunction = new EnumPropertyDescriptor<MathEffectFunctionKind>("Function", ContentObjectPropertyAccess.Set, _typeMathEffectFunctionKind, MathEffectFunctionKind.Sine, Resources.FileBasedLabels_FunctionDescription, null);
        /// <summary>
        /// Amplitude and Offset both pass 0.5, Frequency passes 10.0, Phase 0.0 and Speed 0.25; all
        /// five are doubles.
        /// </summary>
        public static readonly DoublePropertyDescriptor PropertyAmplitude = new DoublePropertyDescriptor("Amplitude", ContentObjectPropertyAccess.Set, 0.5, Resources.FileBasedLabels_AmplitudeDescription2, null);
        public static readonly DoublePropertyDescriptor PropertyOffset = new DoublePropertyDescriptor("Offset", ContentObjectPropertyAccess.Set, 0.5, Resources.FileBasedLabels_OffsetDescription2, null);
        public static readonly DoublePropertyDescriptor PropertyFrequency = new DoublePropertyDescriptor("Frequency", ContentObjectPropertyAccess.Set, 10.0, Resources.FileBasedLabels_OneOfSixTrigonometricFunctionDescription3, null);
        public static readonly DoublePropertyDescriptor PropertyPhase = new DoublePropertyDescriptor("Phase", ContentObjectPropertyAccess.Set, 0.0, Resources.FileBasedLabels_OneOfSixTrigonometricFunctionDescription2, null);
        public static readonly DoublePropertyDescriptor PropertySpeed = new DoublePropertyDescriptor("Speed", ContentObjectPropertyAccess.Set, 0.25, Resources.FileBasedLabels_SpeedDescription2, null);

        /// <summary>
        /// The second string is Trigonemetric, as also given to Type below. The class is filed
        /// under IntensityEffectContentClasses.RenderEffect1D and lists the six descriptors in
        /// declaration order, each with an inspectable attribute.
        /// </summary>
        public static readonly ContentClass Class = new ContentClass(
            "TrigonometricIntensityEffect",
            "Trigonemetric",
            Resources.FileBasedLabels_Trigonemetric1DDescription,
            IntensityEffectContentClasses.RenderEffect1D,
            new ContentObjectPropertyDescriptor[]
                {
                    PropertyFunction
                        .AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                    PropertyAmplitude
                        .AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                    PropertyOffset
                        .AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                    PropertyFrequency
                        .AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                    PropertyPhase
                        .AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                    PropertySpeed
                        .AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                },
            null);

        /// <summary>
        /// Shares both strings with Class and is built from it, so it stays declared after Class.
        /// </summary>
        public static readonly ContentObjectType Type = new ContentObjectType("TrigonometricIntensityEffect", "Trigonemetric", Class);

    }
}
