/*
 * Defines the rectangle intensity effect via RectangleEffect's factories, from the 2D
 * render-effect class and a 1D render-effect reference type. Its type's display name comes from
 * the separate RectangleIntensityEffectType entry, and Type must follow Class.
 */
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Effects.Model.PositionMappedEffects;

namespace Torverex.OldRenderEngine.Effects.Model.IntensityEffects.Effects
{
    public static class RectangleIntensityEffect
    {
        public static readonly ContentClass Class = RectangleEffect.CreateClass(
            ContentClassNames.RectangleIntensityEffect,
             ContentClassDisplayNames.RectangleIntensityEffect,
            ResBinder.cls_RectangleIntensityEffect,
            IntensityEffectContentClasses.RenderEffect2D,
            IntensityEffectPropertyTypes.RenderEffect1D);

        public static readonly ContentObjectType Type = RectangleEffect.CreateType(
           ContentClassNames.RectangleIntensityEffect,
           ContentClassDisplayNames.RectangleIntensityEffectType,
           Class);
    }
}
