/*
 * Describes a two-dimensional simplex noise render effect as a content class with seven settable,
 * inspectable properties, plus a matching content object type. The descriptors are built first,
 * Class gathers them, and Type wraps Class. Static initializers run top to bottom, so this order
 * has to hold.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;

namespace Torverex.OldRenderEngine.Effects.Model.IntensityEffects.Effects
{
    public static class SimplexNoiseEffect
    {
        /// <summary>
        /// Frequency passes 0.007 as its value, far below Speed's 1.0; both are doubles, as are
        /// Amplitude, Persistence and Lacunarity.
        /// </summary>
        public static readonly DoublePropertyDescriptor PropertyFrequency = new DoublePropertyDescriptor("Frequency", ContentObjectPropertyAccess.Set, 0.007, Resources.FileBasedLabels_OneOfOneChannelNoiseFunctions, null);
        public static readonly DoublePropertyDescriptor PropertyAmplitude = new DoublePropertyDescriptor("Amplitude", ContentObjectPropertyAccess.Set, 0.2, Resources.FileBasedLabels_AmplitudeDescription, null);
        public static readonly DoublePropertyDescriptor PropertyPersistence = new DoublePropertyDescriptor("Persistence", ContentObjectPropertyAccess.Set, 0.7, Resources.FileBasedLabels_PersistenceDescription, null);
        /// <summary>
        /// Octaves is the only integer property here, with 6 as its value.
        /// </summary>
        public static readonly IntPropertyDescriptor PropertyOctaves = new IntPropertyDescriptor("Octaves", ContentObjectPropertyAccess.Set, 6, Resources.FileBasedLabels_OctaveDescription, null);
        public static readonly DoublePropertyDescriptor PropertyLacunarity = new DoublePropertyDescriptor("Lacunarity", ContentObjectPropertyAccess.Set, 2.0, Resources.FileBasedLabels_LacunarityDescription, null);
        /// <summary>
        /// Offset is the only float descriptor in this class, so 0.5f is written as a float
        /// literal, because C# does not turn a double such as 0.5 into a float implicitly.
        /// </summary>
        public static readonly FloatPropertyDescriptor PropertyOffset = new FloatPropertyDescriptor("Offset", ContentObjectPropertyAccess.Set, 0.5f, Resources.FileBasedLabels_OffsetDescription, null);
        public static readonly DoublePropertyDescriptor PropertySpeed = new DoublePropertyDescriptor("Speed", ContentObjectPropertyAccess.Set, 1.0, Resources.FileBasedLabels_SpeedDescription, null);

        /// <summary>
        /// Files the class under IntensityEffectContentClasses.RenderEffect2D and lists the seven
        /// descriptors in declaration order, each given a
        /// ContentObjectPropertyInspectableAttribute.
        /// </summary>
        public static readonly ContentClass Class = new ContentClass(
            "SimplexNoiseEffect",
            "SimplexNoise",
            Resources.FileBasedLabels_SimplexNoise2DDescription,
            IntensityEffectContentClasses.RenderEffect2D,
            new ContentObjectPropertyDescriptor[]
                {
                    PropertyFrequency
                        .AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                    PropertyAmplitude
                        .AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                    PropertyPersistence
                        .AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                    PropertyOctaves
                        .AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                    PropertyLacunarity
                        .AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                    PropertyOffset
                        .AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                    PropertySpeed
                        .AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                },
            null);

        /// <summary>
        /// Built from Class with the same two strings, so it must stay declared after Class.
        /// </summary>
        public static readonly ContentObjectType Type = new ContentObjectType("SimplexNoiseEffect", "SimplexNoise", Class);
    }
}
