/*
 * Builds the content classes and object types for blended intensity effects once, in the static
 * constructor, which C# runs before any of these static fields is first read. A shared Class sits
 * under BlendedEffect.Class. Each of the 1D, 2D and 3D classes derives from both that Class and
 * the matching TransformEffect class, and holds a render-effect reference of the same dimension
 * plus a blend mode. Each type is then made from its finished class through
 * BlendedEffect.CreateType.
 */
using System.Collections.Generic;

namespace Torverex.Content.Model.IntensityEffects.Effects
{
    public static class BlendedIntensityEffect
    {
        public static readonly ContentObjectType Type1D;
        public static readonly ContentObjectType Type2D;
        public static readonly ContentObjectType Type3D;

        public static readonly ContentClass Class;
        public static readonly ContentClass Class1D;
        public static readonly ContentClass Class2D;
        public static readonly ContentClass Class3D;

        static BlendedIntensityEffect()
        {
            // Class must be assigned first, because the three parent lists below read its value
            // when they are built and would hold null if this step moved after them.
            Class = new ContentClass(
                displayName: "BlendedEffect",
                identifier: "BlendedEffect",
                description: ContentClassDescriptions.BlendedIntensityEffect,
                parent: BlendedEffect.Class
            );

            List<ContentClass> parents1D = new List<ContentClass>
            {
                Class,
                IntensityEffectContentClasses.TransformEffect1D
            };
            List<ContentClass> parents2D = new List<ContentClass>
            {
                Class,
                IntensityEffectContentClasses.TransformEffect2D
            };
            List<ContentClass> parents3D = new List<ContentClass>
            {
                Class,
                IntensityEffectContentClasses.TransformEffect3D
            };

            // The sub-effect property type is RenderEffect1D while the transform parent is
            // TransformEffect1D, and the 2D and 3D calls follow the same pattern. All three
            // classes share the one BlendMode property type.
            Class1D = BlendedEffect.CreateClass(
                name: "BlendedEffect1D",
                identifier: "BlendedEffect1D",
                description: ContentClassDescriptions.BlendedEffect1D,
                parents: parents1D,
                effectPropertyType: IntensityEffectPropertyTypes.RenderEffect1D,
                blendModePropertyType: IntensityEffectPropertyTypes.BlendMode
            );

            Class2D = BlendedEffect.CreateClass(
                name: "BlendedEffect2D",
                identifier: "BlendedEffect2D",
                description: ContentClassDescriptions.BlendedEffect2D,
                parents: parents2D,
                effectPropertyType: IntensityEffectPropertyTypes.RenderEffect2D,
                blendModePropertyType: IntensityEffectPropertyTypes.BlendMode
            );

            Class3D = BlendedEffect.CreateClass(
                name: "BlendedEffect3D",
                identifier: "BlendedEffect3D",
                description: ContentClassDescriptions.BlendedEffect3D,
                parents: parents3D,
                effectPropertyType: IntensityEffectPropertyTypes.RenderEffect3D,
                blendModePropertyType: IntensityEffectPropertyTypes.BlendMode
            );


            // Types come last because each CreateType call needs its finished class.
            Type1D = BlendedEffect.CreateType(
                name: "BlendedEffect1D",
                identifier: "BlendedEffect1D",
                contentClass: Class1D
            );

            Type2D = BlendedEffect.CreateType(
                name: "BlendedEffect2D",
                identifier: "BlendedEffect2D",
                contentClass: Class2D
            );

            Type3D = BlendedEffect.CreateType(
                name: "BlendedEffect3D",
                identifier: "BlendedEffect3D",
                contentClass: Class3D
            );
        }
    }
}
