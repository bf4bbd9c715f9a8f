/*
 * Defines layered intensity effects in 1D, 2D and 3D through LayeredEffect's factories. Each class
 * pairs the render-effect class of its dimension with a collection of intensity effect layers of
 * the same dimension and a render-effect reference of that dimension. The classes are field
 * initializers, and the three types are made in the static constructor after every initializer has
 * run.
 */
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Effects.Model.PositionMappedEffects;

namespace Torverex.OldRenderEngine.Effects.Model.IntensityEffects.Effects
{
    public static class LayeredIntensityEffect
    {
        public static readonly ContentObjectType Type1D;

        public static readonly ContentObjectType Type2D;

        public static readonly ContentObjectType Type3D;

        public static readonly ContentClass Class1D = LayeredEffect.CreateClass(
           ContentClassNames.LayeredIntensityEffect1D,
           ContentClassDisplayNames.LayeredIntensityEffect1D,
           ResBinder.cls_LayeredIntensityEffect1D,
           IntensityEffectContentClasses.RenderEffect1D,
           new ObjectRefCollectionPropertyType(ContentClassNames.IntensityEffectLayer1DCollection,
                                                IntensityEffectLayer.Class1D),
           IntensityEffectPropertyTypes.RenderEffect1D);

        public static readonly ContentClass Class2D = LayeredEffect.CreateClass(
            ContentClassNames.LayeredIntensityEffect2D,
            ContentClassDisplayNames.LayeredIntensityEffect2D,
            ResBinder.cls_LayeredIntensityEffect2D,
            IntensityEffectContentClasses.RenderEffect2D,
            new ObjectRefCollectionPropertyType(ContentClassNames.IntensityEffectLayer2DCollection,
                                                IntensityEffectLayer.Class2D),
           IntensityEffectPropertyTypes.RenderEffect2D);

        public static readonly ContentClass Class3D = LayeredEffect.CreateClass(
            ContentClassNames.LayeredIntensityEffect3D,
            ContentClassDisplayNames.LayeredIntensityEffect3D,
            ResBinder.cls_LayeredIntensityEffect3D,
            IntensityEffectContentClasses.RenderEffect3D,
            new ObjectRefCollectionPropertyType(ContentClassNames.IntensityEffectLayer3DCollection,
                                                IntensityEffectLayer.Class3D),
           IntensityEffectPropertyTypes.RenderEffect3D);

        /// <summary>
        /// Types are created here so that Class1D–Class3D, whose initializers run earlier, are
        /// non-null when passed to CreateType.
        /// </summary>
        static LayeredIntensityEffect()
        {
            Type1D = LayeredEffect.CreateType(
                ContentClassNames.LayeredIntensityEffect1D,
                ContentClassDisplayNames.LayeredIntensityEffect1D,
                Class1D);

            Type2D = LayeredEffect.CreateType(
                ContentClassNames.LayeredIntensityEffect2D,
                ContentClassDisplayNames.LayeredIntensityEffect2D,
                Class2D);

            Type3D = LayeredEffect.CreateType(
                ContentClassNames.LayeredIntensityEffect3D,
                ContentClassDisplayNames.LayeredIntensityEffect3D,
                Class3D);
        }
    }
}
