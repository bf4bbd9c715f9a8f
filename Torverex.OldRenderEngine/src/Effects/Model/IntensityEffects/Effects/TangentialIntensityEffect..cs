/*
 * Registers a tangential effect under the two-dimensional intensity render class, built by
 * TangentialEffect from a one-dimensional intensity effect property type. Class comes before Type
 * because static initializers run top to bottom and CreateType reads Class.
 */
using System;
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Effects.Model.PositionMappedEffects;

namespace Torverex.OldRenderEngine.Effects.Model.IntensityEffects.Effects
{
    public static class TangentialIntensityEffect
    {
        public static readonly ContentClass Class = TangentialEffect.CreateClass(
            "TangentialIntensityEffect",
            "Tangential",
            Resources.FileBasedLabels_ApplyIntensityEffect1DRadialLikePanorama,
            IntensityEffectContentClasses.RenderEffect2D,
            IntensityEffectPropertyTypes.RenderEffect1D);

        public static readonly ContentObjectType Type = TangentialEffect.CreateType(
            "TangentialIntensityEffect",
            "Tangential",
            Class);
    }
}
