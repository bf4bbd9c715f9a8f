/*
 * Defines the flip intensity effect via FlipEffect's factories, giving the 2D render-effect class
 * and the 2D render-effect reference type; Type reads Class during static initialization, so it
 * must remain declared below Class.
 */
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Effects.Model.PositionMappedEffects;

namespace Torverex.OldRenderEngine.Effects.Model.IntensityEffects.Effects
{
    public static class FlipIntensityEffect
    {
        public static readonly ContentClass Class = FlipEffect.CreateClass(
            ContentClassNames.FlipIntensityEffect,
            ContentClassDisplayNames.FlipIntensityEffect,
            ResBinder.cls_FlipIntensityEffect,
            IntensityEffectContentClasses.RenderEffect2D,
            IntensityEffectPropertyTypes.RenderEffect2D);

        public static readonly ContentObjectType Type = PositionMappedEffects.FlipEffect.CreateType(
           ContentClassNames.FlipIntensityEffect,
            ContentClassDisplayNames.FlipIntensityEffect,
           Class);
    }
}
