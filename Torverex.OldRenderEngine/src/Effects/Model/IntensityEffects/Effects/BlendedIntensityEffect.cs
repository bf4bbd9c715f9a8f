/*
 * Registers the blended intensity effect with the content model. A shared Class built on
 * BlendedEffect.Class is followed by 1D, 2D and 3D classes, and each of those combines Class with
 * the transform-effect class of its dimension. Each dimension class also gets an object type. The
 * classes are static field initializers, and the types are built in the static constructor. C#
 * runs all initializers in textual order before the constructor body, so every ContentClass exists
 * by the time CreateType reads it.
 */
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;
using Torverex.OldRenderEngine.Effects.Model.PositionMappedEffects;

namespace Torverex.OldRenderEngine.Effects.Model.IntensityEffects.Effects
{
    public static class BlendedIntensityEffect
    {
        public static readonly ContentObjectType Type1D;

        public static readonly ContentObjectType Type2D;

        public static readonly ContentObjectType Type3D;

        /// <summary>
        /// Must stay above Class1D–Class3D, because their initializers read Class; if it were moved
        /// below them it would still be null when they run.
        /// </summary>
        public static readonly ContentClass Class = new ContentClass(
            ContentClassNames.BlendedIntensityEffect,
             ContentClassDisplayNames.BlendedIntensityEffect,
            ResBinder.cls_BlendedIntensityEffect,
            BlendedEffect.Class,
            null,
            null);

        /// <summary>
        /// Each dimension class takes Class together with the same-dimension transform-effect
        /// class, a render-effect reference of that dimension and the shared BlendMode reference.
        /// The 1D, 2D and 3D classes therefore differ only in their names and these
        /// dimension-specific arguments.
        /// </summary>
        public static readonly ContentClass Class1D = BlendedEffect.CreateClass(
         ContentClassNames.BlendedIntensityEffect1D,
          ContentClassDisplayNames.BlendedIntensityEffect1D,
         ResBinder.cls_BlendedIntensityEffect1D,
         new[] {Class, IntensityEffectContentClasses.TransformEffect1D},
         IntensityEffectPropertyTypes.RenderEffect1D,
         IntensityEffectPropertyTypes.BlendMode);

        public static readonly ContentClass Class2D = BlendedEffect.CreateClass(
         ContentClassNames.BlendedIntensityEffect2D,
          ContentClassDisplayNames.BlendedIntensityEffect2D,
         ResBinder.cls_BlendedIntensityEffect2D,
         new[] {Class, IntensityEffectContentClasses.TransformEffect2D},
         IntensityEffectPropertyTypes.RenderEffect2D,
         IntensityEffectPropertyTypes.BlendMode);

        public static readonly ContentClass Class3D = BlendedEffect.CreateClass(
         ContentClassNames.BlendedIntensityEffect3D,
          ContentClassDisplayNames.BlendedIntensityEffect3D,
         ResBinder.cls_BlendedIntensityEffect3D,
         new[] {Class, IntensityEffectContentClasses.TransformEffect3D},
         IntensityEffectPropertyTypes.RenderEffect3D,
         IntensityEffectPropertyTypes.BlendMode);

        static BlendedIntensityEffect()
        {
            Type1D = BlendedEffect.CreateType(
                ContentClassNames.BlendedIntensityEffect1D,
                 ContentClassDisplayNames.BlendedIntensityEffect1D,
                Class1D);

            Type2D = BlendedEffect.CreateType(
                ContentClassNames.BlendedIntensityEffect2D,
                 ContentClassDisplayNames.BlendedIntensityEffect2D,
                Class2D);

            Type3D = BlendedEffect.CreateType(
                ContentClassNames.BlendedIntensityEffect3D,
                ContentClassDisplayNames.BlendedIntensityEffect3D,
                Class3D);
        }
    }
}
