/*
 * Registers a tiling effect, built through TilingEffect, whose content class and effect property
 * type are both two-dimensional. Class is declared before Type because static initializers run in
 * order and CreateType reads Class.
 */
using System;
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Effects.Model.PositionMappedEffects;

namespace Torverex.OldRenderEngine.Effects.Model.IntensityEffects.Effects
{
    public static class TilingIntensityEffect
    {
        public static readonly ContentClass Class = TilingEffect.CreateClass(
            "TilingIntensityEffect",
            "Tiling",
            Resources.FileBasedLabels_RenderIntensityEffectAsQuiltOfIntensity2D,
            IntensityEffectContentClasses.RenderEffect2D,
            IntensityEffectPropertyTypes.RenderEffect2D);

        public static readonly ContentObjectType Type = TilingEffect.CreateType(
            "TilingIntensityEffect",
            "Tiling",
            Class);

    }
}
