/*
 * Describes a two-dimensional running-text render effect as a content class with seven settable,
 * inspectable properties, plus a matching content object type. The descriptors are created first,
 * then collected into Class, and Type is built last from Class. C# runs these static initializers
 * in the order they appear, so each field must stay below the fields it reads, or it would see
 * null.
 */
using System;
using System.Linq;
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;

namespace Torverex.OldRenderEngine.Effects.Model.IntensityEffects.Effects
{
    public static class RunningTextEffect
    {
        /// <summary>
        /// PropertyRenderMode takes this private enum property type, so it must stay above that
        /// descriptor.
        /// </summary>
        private static readonly EnumPropertyType<RunningTextRenderModes> _typeRunningTextRenderMode = new EnumPropertyType<RunningTextRenderModes>("RunningTextRenderMode");

        public static readonly DoublePropertyDescriptor PropertyVelocity = new DoublePropertyDescriptor("Velocity", ContentObjectPropertyAccess.Set, 1.0, Resources.FileBasedLabels_PropertyVelocityDescription, null);
        /// <summary>
        /// Like Velocity and Size, this passes 1.0 as its value; Resolution below is the only
        /// integer property, with 72, and Font the only font-family string, with Calibri.
        /// </summary>
        public static readonly DoublePropertyDescriptor PropertyChainPaddingFactor = new DoublePropertyDescriptor("ChainPaddingFactor", ContentObjectPropertyAccess.Set, 1.0, Resources.FileBasedLabels_ChainPaddingFactorDescription, null);
        public static readonly StringPropertyDescriptor PropertyText = new StringPropertyDescriptor("Text", ContentObjectPropertyAccess.Set, "Text", Resources.FileBasedLabels_PropertyTextDescription, null);
        public static readonly FontFamilyStringPropertyDescriptor PropertyFont = new FontFamilyStringPropertyDescriptor("Font", ContentObjectPropertyAccess.Set, "Calibri", Resources.FileBasedLabels_PropertyFontDescription, null);
        public static readonly IntPropertyDescriptor PropertyResolution = new IntPropertyDescriptor("Resolution", ContentObjectPropertyAccess.Set, 72, Resources.FileBasedLabels_PropertyResolutionDescription, null);
        /// <summary>
        /// Uses the enum type declared above, with RunningTextRenderModes.Single as its value.
        /// </summary>
        public static readonly EnumPropertyDescriptor<RunningTextRenderModes> PropertyRenderMode = new EnumPropertyDescriptor<RunningTextRenderModes>("RenderMode", ContentObjectPropertyAccess.Set, _typeRunningTextRenderMode, RunningTextRenderModes.Single, Resources.FileBasedLabels_PropertyRenderModeDescription, null);
        public static readonly DoublePropertyDescriptor PropertySize = new DoublePropertyDescriptor("Size", ContentObjectPropertyAccess.Set, 1.0, Resources.FileBasedLabels_PropertySizeDescription, null);

        /// <summary>
        /// Files the class under IntensityEffectContentClasses.RenderEffect2D and lists the seven
        /// descriptors in declaration order, each given a ContentObjectPropertyInspectableAttribute
        /// through AddAttributes.
        /// </summary>
        public static readonly ContentClass Class = new ContentClass(
            "RunningTextEffect",
            "RunningText",
            Resources.FileBasedLabels_RunningText2DDescription,
            IntensityEffectContentClasses.RenderEffect2D,
            new ContentObjectPropertyDescriptor[]
            {
                PropertyVelocity
                    .AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyChainPaddingFactor
                    .AddAttributes(new ContentObjectPropertyInspectableAttribute()),
 
                PropertyText
                    .AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyFont
                    .AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyResolution
                    .AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyRenderMode
                    .AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertySize
                    .AddAttributes(new ContentObjectPropertyInspectableAttribute()),
            },
            null);

        /// <summary>
        /// Reuses the two strings given to Class and must stay below it, so Class is already built
        /// when this runs.
        /// </summary>
        public static readonly ContentObjectType Type = new ContentObjectType("RunningTextEffect", "RunningText", Class);
    }
}
