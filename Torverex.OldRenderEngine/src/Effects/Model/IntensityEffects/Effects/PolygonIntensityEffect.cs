/*
 * Defines the polygon intensity effect via PolygonEffect's factories, from the 2D render-effect
 * class and a 1D render-effect reference type, with an object type that reuses the class name and
 * display name and must stay declared after Class.
 */
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Effects.Model.PositionMappedEffects;

namespace Torverex.OldRenderEngine.Effects.Model.IntensityEffects.Effects
{
    public static class PolygonIntensityEffect
    {
        public static readonly ContentClass Class = PolygonEffect.CreateClass(
            ContentClassNames.PolygonIntensityEffect,
            ContentClassDisplayNames.PolygonIntensityEffect,
            ResBinder.cls_PolygonIntensityEffect,
            IntensityEffectContentClasses.RenderEffect2D,
            IntensityEffectPropertyTypes.RenderEffect1D);

        public static readonly ContentObjectType Type = PolygonEffect.CreateType(
            ContentClassNames.PolygonIntensityEffect,
             ContentClassDisplayNames.PolygonIntensityEffect,
            Class);
    }
}
