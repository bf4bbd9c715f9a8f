/*
 * Registers a span effect under the three-dimensional intensity render class, built by
 * Span2DTo3DEffect from a two-dimensional intensity effect property type. Class comes before Type
 * because static initializers run in order and Type reads Class.
 */
using System;
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Effects.Model.PositionMappedEffects;

namespace Torverex.OldRenderEngine.Effects.Model.IntensityEffects.Effects
{
    public static class Span2DTo3DIntensityEffect
    {
        public static readonly ContentClass Class = Span2DTo3DEffect.CreateClass(
            "Span2DTo3DIntensityEffect",
            "Span2DTo3D",
            Resources.FileBasedLabels_MapIntensityEffect2DToSpanEffect3D,
            IntensityEffectContentClasses.RenderEffect3D,
            IntensityEffectPropertyTypes.RenderEffect2D);

        public static readonly ContentObjectType Type = Span2DTo3DEffect.CreateType(
            "Span2DTo3DIntensityEffect",
            "Span2DTo3D",
            Class);
    }
}
