/*
 * Defines a circular color effect through PositionMappedEffects.CircularEffect, registering a
 * class and an object type under one identifier.
 */
namespace Torverex.OldRenderEngine.Effects.Model.ColorEffects.Effects
{
    using Torverex.Content.Model;
    using Torverex.OldRenderEngine.Resources;
    using Effects = Torverex.OldRenderEngine.Effects.Model.PositionMappedEffects;

    public static class CircularColorEffect
    {
        /// <summary>
        /// Based on the 2D render-effect class while taking the 1D render-effect reference type.
        /// Class sits above Type so it is set before Type reads it.
        /// </summary>
        public static readonly ContentClass Class = Effects.CircularEffect.CreateClass(
            "{401BCE51-EED8-425D-AF3A-7F5F2866FA84}",
            "Circular Color Effect",
            ObjectBrowserGlyphs.CircularColorEffect,
            ColorEffectContentClasses.RenderEffect2D,
            ColorEffectPropertyTypes.RenderEffect1D);

        public static readonly ContentObjectType Type = Effects.CircularEffect.CreateType(
            "{401BCE51-EED8-425D-AF3A-7F5F2866FA84}",
            "Circular Color Effect",
            Class);
    }
}
