/*
 * Describes a two-dimensional Voronoi noise render effect as a content class with three settable,
 * inspectable properties, plus a matching content object type. Two private enum property types
 * come first, then the descriptors that read them, then Class and Type. C# static fields
 * initialize top to bottom, so this order is required.
 */
using System;
using System.Linq;
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;

namespace Torverex.OldRenderEngine.Effects.Model.IntensityEffects.Effects
{
    public static class VoronoiNoiseEffect
    {
        /// <summary>
        /// Both enum types must stay above the descriptors that take them.
        /// </summary>
        private static readonly EnumPropertyType<VoronoiDistanceMetric> _typeVoronoiDistanceMetric = new EnumPropertyType<VoronoiDistanceMetric>("VoronoiDistanceMetric");
        private static readonly EnumPropertyType<VoronoiNoiseKind> _typeVoronoiNoiseKind = new EnumPropertyType<VoronoiNoiseKind>("VoronoiNoiseKind");

        /// <summary>
        /// DistanceFunction passes VoronoiDistanceMetric.Euclidean, Kind passes
        /// VoronoiNoiseKind.First and Balanced passes false.
        /// </summary>
        public static readonly EnumPropertyDescriptor<VoronoiDistanceMetric> PropertyDistanceFunction = new EnumPropertyDescriptor<VoronoiDistanceMetric>("DistanceFunction", ContentObjectPropertyAccess.Set, _typeVoronoiDistanceMetric, VoronoiDistanceMetric.Euclidean, Resources.FileBasedLabels_DistanceFunctionDescription, null);
        public static readonly EnumPropertyDescriptor<VoronoiNoiseKind> PropertyKind = new EnumPropertyDescriptor<VoronoiNoiseKind>("Kind", ContentObjectPropertyAccess.Set, _typeVoronoiNoiseKind, VoronoiNoiseKind.First, Resources.FileBasedLabels_KindDescription, null);
        public static readonly BoolPropertyDescriptor PropertyBalanced = new BoolPropertyDescriptor("Balanced", ContentObjectPropertyAccess.Set, false, Resources.FileBasedLabels_BalancedDescription, null);

        /// <summary>
        /// Lists the three descriptors in declaration order, each with a
        /// ContentObjectPropertyInspectableAttribute.
        /// </summary>
        public static readonly ContentClass Class = new ContentClass(
            "VoronoiNoiseEffect",
            "Voronoi",
            Resources.FileBasedLabels_Voronoi2DDescription,
            IntensityEffectContentClasses.RenderEffect2D,
            new ContentObjectPropertyDescriptor[]
                {
                    PropertyDistanceFunction
                        .AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                    PropertyKind
                        .AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                    PropertyBalanced
                        .AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                },
            null);

        /// <summary>
        /// Built from Class with the same two strings.
        /// </summary>
        public static readonly ContentObjectType Type = new ContentObjectType("VoronoiNoiseEffect", "Voronoi", Class);


    }
}
