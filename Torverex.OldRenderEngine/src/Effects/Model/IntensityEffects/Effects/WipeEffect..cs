/*
 * Describes a one-dimensional wipe intensity render effect as a content class with three settable,
 * inspectable properties, plus a matching content object type. The descriptors are declared first,
 * Class collects them and Type wraps Class, in the order C# static initializers run.
 */
using System;
using Torverex.Scripting.Compatibility;
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;

namespace Torverex.OldRenderEngine.Effects.Model.IntensityEffects.Effects
{
    public static class WipeEffect
    {
        /// <summary>
        /// OldIntensity passes HdrIntensity(0f) and NewIntensity passes HdrIntensity(1f), so the
        /// pair's values span 0 to 1.
        /// </summary>
        public static readonly HdrIntensityPropertyDescriptor PropertyOldIntensity = new HdrIntensityPropertyDescriptor("OldIntensity", ContentObjectPropertyAccess.Set, new HdrIntensity(0f), Resources.FileBasedLabels_WipeEffectIntensity, null);
        public static readonly HdrIntensityPropertyDescriptor PropertyNewIntensity = new HdrIntensityPropertyDescriptor("NewIntensity", ContentObjectPropertyAccess.Set, new HdrIntensity(1f), Resources.FileBasedLabels_NewIntensityDescription2, null);
        /// <summary>
        /// EdgeWidth passes 0.1 as its value, a double.
        /// </summary>
        public static readonly DoublePropertyDescriptor PropertyEdgeWidth = new DoublePropertyDescriptor("EdgeWidth", ContentObjectPropertyAccess.Set, 0.1, Resources.FileBasedLabels_EdgeWidthDescription, null);

        /// <summary>
        /// Lists the three descriptors in declaration order, each with an inspectable attribute,
        /// under IntensityEffectContentClasses.RenderEffect1D.
        /// </summary>
        public static readonly ContentClass Class = new ContentClass(
            "WipeEffect",
            "Wipe",
            Resources.FileBasedLabels_Wipe1DDescription,
            IntensityEffectContentClasses.RenderEffect1D,
            new ContentObjectPropertyDescriptor[]
            {
                PropertyOldIntensity
                    .AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyNewIntensity
                    .AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyEdgeWidth
                    .AddAttributes(new ContentObjectPropertyInspectableAttribute()),
            },
            null);

        public static readonly ContentObjectType Type = new ContentObjectType("WipeEffect", "Wipe", Class);
    }
}
