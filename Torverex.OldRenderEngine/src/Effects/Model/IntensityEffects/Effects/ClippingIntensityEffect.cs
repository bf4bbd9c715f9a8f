/*
 * Defines the clipping intensity effect through ClippingEffect's factories, passing the 2D
 * render-effect class together with the 2D render-effect reference type; Type is initialized from
 * Class, so the two fields must keep their textual order.
 */
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Effects.Model.PositionMappedEffects;

namespace Torverex.OldRenderEngine.Effects.Model.IntensityEffects.Effects
{
    public static class ClippingIntensityEffect
    {
        public static readonly ContentClass Class = ClippingEffect.CreateClass(
            ContentClassNames.ClippingIntensityEffect,
             ContentClassDisplayNames.ClippingIntensityEffect,
            ResBinder.cls_ClippingIntensityEffect,
            IntensityEffectContentClasses.RenderEffect2D,
            IntensityEffectPropertyTypes.RenderEffect2D);

        public static readonly ContentObjectType Type = ClippingEffect.CreateType(
            ContentClassNames.ClippingIntensityEffect,
             ContentClassDisplayNames.ClippingIntensityEffect,
            Class);
    }
}
