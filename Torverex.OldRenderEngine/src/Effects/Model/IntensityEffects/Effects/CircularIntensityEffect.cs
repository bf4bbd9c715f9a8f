/*
 * Defines the circular intensity effect through CircularEffect's factories: a class built on the
 * 2D render-effect class whose referenced property type is the 1D render effect, and an object
 * type created from that class, which must stay declared after it.
 */
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Effects.Model.IntensityEffects.Effects
{
    public static class CircularIntensityEffect
    {
        public static readonly ContentClass Class = PositionMappedEffects.CircularEffect.CreateClass(
            ContentClassNames.CircularIntensityEffect,
            ContentClassDisplayNames.CircularIntensityEffect,
            ResBinder.cls_CircularIntensityEffect,
            IntensityEffectContentClasses.RenderEffect2D,
            IntensityEffectPropertyTypes.RenderEffect1D);

        public static readonly ContentObjectType Type = PositionMappedEffects.CircularEffect.CreateType(
           ContentClassNames.CircularIntensityEffect,
           ContentClassDisplayNames.CircularIntensityEffect,
           Class);
    }
}
