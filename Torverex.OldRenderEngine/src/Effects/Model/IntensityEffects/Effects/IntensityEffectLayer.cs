/*
 * Defines intensity effect layers for 1D, 2D and 3D through EffectLayer's factories, and each
 * class takes the transform-effect reference type of its own dimension. The classes are field
 * initializers, and the types are set in the static constructor, which C# runs only after every
 * initializer, so each CreateType call sees a finished class. LayeredIntensityEffect builds its
 * layer collections from these classes, and reading them first triggers this initialization.
 */
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Effects.Model.PositionMappedEffects;


namespace Torverex.OldRenderEngine.Effects.Model.IntensityEffects.Effects
{

    public static class IntensityEffectLayer
    {
        public static readonly ContentObjectType Type1D;

        public static readonly ContentObjectType Type2D;

        public static readonly ContentObjectType Type3D;

        /// <summary>
        /// The layer class receives only a transform-effect reference type of its dimension and no
        /// render-effect content class.
        /// </summary>
        public static readonly ContentClass Class1D = EffectLayer.CreateClass(
           ContentClassNames.IntensityEffectLayer1D,
            ContentClassDisplayNames.IntensityEffectLayer1D,
           ResBinder.cls_IntensityEffectLayer1D,
           IntensityEffectPropertyTypes.TransformEffect1D);

        public static readonly ContentClass Class2D = EffectLayer.CreateClass(
            ContentClassNames.IntensityEffectLayer2D,
            ContentClassDisplayNames.IntensityEffectLayer2D,
            ResBinder.cls_IntensityEffectLayer2D,
            IntensityEffectPropertyTypes.TransformEffect2D);

        public static readonly ContentClass Class3D = EffectLayer.CreateClass(
            ContentClassNames.IntensityEffectLayer3D,
            ContentClassDisplayNames.IntensityEffectLayer3D,
            ResBinder.cls_IntensityEffectLayer3D,
            IntensityEffectPropertyTypes.TransformEffect3D);

        static IntensityEffectLayer()
        {
            Type1D = EffectLayer.CreateType(
                ContentClassNames.IntensityEffectLayer1D,
                ContentClassDisplayNames.IntensityEffectLayer1D,
                Class1D);

            Type2D = EffectLayer.CreateType(
                ContentClassNames.IntensityEffectLayer2D,
                ContentClassDisplayNames.IntensityEffectLayer2D,
                Class2D);

            Type3D = EffectLayer.CreateType(
                ContentClassNames.IntensityEffectLayer3D,
                ContentClassDisplayNames.IntensityEffectLayer3D,
                Class3D);
        }
    }

}
