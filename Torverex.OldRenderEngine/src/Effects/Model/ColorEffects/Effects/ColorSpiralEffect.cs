/*
 * Defines the color spiral effect through PositionMappedEffects.SpiralEffect, registering a class
 * and an object type under one identifier.
 */
namespace Torverex.OldRenderEngine.Effects.Model.ColorEffects.Effects
{
    using Torverex.Content.Model;
    using Torverex.OldRenderEngine.Resources;
    using Effects = Torverex.OldRenderEngine.Effects.Model.PositionMappedEffects;

    public static class ColorSpiralEffect
    {
        /// <summary>
        /// A 2D render effect taking the 1D render-effect reference type; Class must stay above
        /// Type, which reads it.
        /// </summary>
        public static readonly ContentClass Class = Effects.SpiralEffect.CreateClass(
            "{607A5538-3018-4DE8-BB7E-8FC50E2B5FF9}",
            "Color Spiral",
            ObjectBrowserGlyphs.ColorSpiralEffect,
            ColorEffectContentClasses.RenderEffect2D,
            ColorEffectPropertyTypes.RenderEffect1D);

        public static readonly ContentObjectType Type = Effects.SpiralEffect.CreateType(
            "{607A5538-3018-4DE8-BB7E-8FC50E2B5FF9}",
            "Color Spiral",
            Class);
    }
}
