/*
 * Defines the horizontal flip color effect through FlipEffect, registering a class and an object
 * type under one identifier.
 */
namespace Torverex.OldRenderEngine.Effects.Model.ColorEffects.Effects
{
    using Torverex.Content.Model;
    using Torverex.OldRenderEngine.Effects.Model.PositionMappedEffects;
    using Torverex.OldRenderEngine.Resources;

    public static class FlipColorEffect
    {
        /// <summary>
        /// A 2D render effect referring to a 2D render effect, declared above Type so that Type
        /// receives it already set.
        /// </summary>
        public static readonly ContentClass Class = FlipEffect.CreateClass(
            "{C07B4D06-D5B3-439B-9008-102B06AF6699}",
            "Flip Horizontally",
            ObjectBrowserGlyphs.FlipColorEffect,
            ColorEffectContentClasses.RenderEffect2D,
            ColorEffectPropertyTypes.RenderEffect2D);

        public static readonly ContentObjectType Type = FlipEffect.CreateType(
            "{C07B4D06-D5B3-439B-9008-102B06AF6699}",
            "Flip Horizontally",
            Class);
    }
}
