/*
 * Registers a span effect under the two-dimensional intensity render class, built by
 * Span1DTo2DEffect from a one-dimensional intensity effect property type. Class is declared before
 * Type, since static initializers run in order and Type reads Class.
 */
using System;
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Effects.Model.PositionMappedEffects;

namespace Torverex.OldRenderEngine.Effects.Model.IntensityEffects.Effects
{
    public static class Span1DTo2DIntensityEffect
    {

        public static readonly ContentClass Class = Span1DTo2DEffect.CreateClass(
            "Span1DTo2DIntensityEffect",
            "Span1DTo2D",
            Resources.FileBasedLabels_MapIntensityEffectToSpanEffect2D,
            IntensityEffectContentClasses.RenderEffect2D,
            IntensityEffectPropertyTypes.RenderEffect1D);

        public static readonly ContentObjectType Type = Span1DTo2DEffect.CreateType(
            "Span1DTo2DIntensityEffect",
            "Span1DTo2D",
            Class);
    }
}
