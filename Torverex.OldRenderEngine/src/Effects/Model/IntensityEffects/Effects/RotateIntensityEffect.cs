/*
 * Defines the rotate intensity effect via RotateEffect's factories, passing the 2D render-effect
 * class and the 2D render-effect reference type; Type is built from Class during static
 * initialization, so it must stay below Class.
 */
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Effects.Model.PositionMappedEffects;

namespace Torverex.OldRenderEngine.Effects.Model.IntensityEffects.Effects
{
    public static class RotateIntensityEffect
    {
        public static readonly ContentClass Class = RotateEffect.CreateClass(
            ContentClassNames.RotateIntensityEffect,
            ContentClassDisplayNames.RotateIntensityEffect,
            ResBinder.cls_RotateIntensityEffect,
            IntensityEffectContentClasses.RenderEffect2D,
            IntensityEffectPropertyTypes.RenderEffect2D);

        public static readonly ContentObjectType Type = RotateEffect.CreateType(
           ContentClassNames.RotateIntensityEffect,
            ContentClassDisplayNames.RotateIntensityEffect,
           Class);
    }
}
