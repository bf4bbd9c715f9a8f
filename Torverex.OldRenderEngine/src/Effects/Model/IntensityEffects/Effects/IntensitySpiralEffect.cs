/*
 * Defines the spiral intensity effect via SpiralEffect's factories: a 2D render-effect class
 * referencing a 1D render effect, and a type whose display name comes from the separate
 * IntensitySpiralEffectType entry. Type must follow Class, which it reads.
 */
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Effects.Model.PositionMappedEffects;

namespace Torverex.OldRenderEngine.Effects.Model.IntensityEffects.Effects
{
    public static class IntensitySpiralEffect
    {
        public static readonly ContentClass Class = SpiralEffect.CreateClass(
            ContentClassNames.IntensitySpiralEffect,
            ContentClassDisplayNames.IntensitySpiralEffect,
            ResBinder.cls_IntensitySpiralEffect,
            IntensityEffectContentClasses.RenderEffect2D,
            IntensityEffectPropertyTypes.RenderEffect1D);

        public static readonly ContentObjectType Type = SpiralEffect.CreateType(
           ContentClassNames.IntensitySpiralEffect,
            ContentClassDisplayNames.IntensitySpiralEffectType,
           Class);
    }
}
