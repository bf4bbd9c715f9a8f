using System;
using System.Linq;
using Torverex.Base;
using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects.Effects;
using Torverex.Content.Model.IntensityEffects.Effects;
using Torverex.Content.Model.PositionMappedEffects;
using Torverex.OldRenderEngine.Effects.Engine;
using Torverex.Scripting.Compatibility;
using Torverex.Tests.Content;
using Xunit;

namespace Torverex.Tests.Render
{
    /// <summary>
    /// The circular, rectangle and polygon effects (and the ratio of the tangential and spiral effects), built by
    /// the runtime content as the core registers it and rendered over a layout of positions.
    /// </summary>
    [Collection("IoC")]
    public class FormEffectRenderTests
    {
        private readonly RuntimeContent _runtime = new RuntimeContent();

        private readonly DesignTimeContent _design = new DesignTimeContent("Show");

        public FormEffectRenderTests()
        {
            RegisteredContentTypes.Register(_runtime);
        }

        /// <summary>
        /// A form effect around a nested 1D effect (full solid intensity unless given), the exterior not filled.
        /// </summary>
        private DesignTimeContentObject Form(ContentObjectType type, string effectSlot, BoolPropertyDescriptor fillExterior, RatioUsages ratio, DesignTimeContentObject nested = null)
        {
            var spec = _design.CreateObject(type);
            spec.FindPropertyByIdentifier(effectSlot).SetValue(nested ?? _design.CreateObject(SolidIntensityEffect.Type1D));
            spec.SetPropertyValue(RatioAdaptable.PropertyRatio, ratio);
            if (fillExterior != null)
            {
                spec.SetPropertyValue(fillExterior, false);
            }
            return spec;
        }

        /// <summary>
        /// One frame of the effect over the positions of a board of the given size.
        /// </summary>
        private TValue[] Render<TValue>(DesignTimeContentObject spec, Vector2D size, params Vector2D[] positions)
        {
            RenderTestSupport.Bootstrap();
            try
            {
                var effect = (IRenderEffect<Vector2D, TValue>)_runtime.Create(spec);
                effect.UpdateSize(size);
                effect.UpdateTargetPositions(positions);
                effect.Prepare(500000, 1000000);
                var buffer = effect.Render(500000, 1000000, 0, positions.Length);
                effect.AfterUpdate();
                Assert.NotNull(buffer);
                return buffer.Data.Take(positions.Length).ToArray();
            }
            finally
            {
                IoC.Dispose();
            }
        }

        private int[] Lit(DesignTimeContentObject spec, Vector2D size, params Vector2D[] positions)
        {
            HdrIntensity[] values = Render<HdrIntensity>(spec, size, positions);
            return Enumerable.Range(0, values.Length).Where(i => values[i].I > 0.5f).ToArray();
        }

        // On a square board: the centre, a point 0.38 right of it (inside the circle, outside the rectangle),
        // one 0.3 off on both axes (inside both) and a corner (outside both).
        private static readonly Vector2D[] Square = { new Vector2D(0.5, 0.5), new Vector2D(0.88, 0.5), new Vector2D(0.8, 0.8), new Vector2D(0.95, 0.95) };

        [Fact]
        public void CircularIntensityEffectLightsThePositionsInsideTheCircle()
        {
            var spec = Form(CircularIntensityEffect.Type, CircularEffect.PropertyNameEffect, CircularEffect.PropertyFillExterior, RatioUsages.None);

            Assert.Equal(new[] { 0, 1, 2 }, Lit(spec, new Vector2D(1, 1), Square));
        }

        [Fact]
        public void RectangleIntensityEffectLightsThePositionsInsideTheAxisAlignedSquare()
        {
            var spec = Form(RectangleIntensityEffect.Type, RectangleEffect.PropertyNameEffect, RectangleEffect.PropertyFillExterior, RatioUsages.None);

            Assert.Equal(new[] { 0, 2 }, Lit(spec, new Vector2D(1, 1), Square));
        }

        [Fact]
        public void PolygonColorEffectPaintsTheNestedColourInsideThePolygon()
        {
            var red = _design.CreateObject(SolidColorEffect.Type1D);
            red.FindPropertyByIdentifier(SolidChannelValueEffect.PropertyNameValue).SetValue(new ProPhotoColor(1f, 0f, 0f, 1f));
            var spec = Form(PolygonColorEffect.Type, PolygonEffect.PropertyNameEffect, PolygonEffect.PropertyFillExterior, RatioUsages.None, red);
            spec.SetPropertyValue(PolygonEffect.PropertySideCount, 3);

            // The triangle's corners lie at 0, 120 and 240 degrees, 0.5 from the centre: its left side at x = 0.25.
            ProPhotoColor[] colors = Render<ProPhotoColor>(spec, new Vector2D(1, 1), new Vector2D(0.5, 0.5), new Vector2D(0.8, 0.5), new Vector2D(0.2, 0.5));

            Assert.Equal(new ProPhotoColor(1f, 0f, 0f, 1f), colors[0]);
            Assert.Equal(new ProPhotoColor(1f, 0f, 0f, 1f), colors[1]);
            Assert.Equal(default(ProPhotoColor), colors[2]);
        }

        /// <summary>
        /// On a board twice as wide as high, None keeps the form on the board's own (stretched) axes, Small fits it
        /// into the height (the smaller side), Large spans it over the width (the larger side), for the circular and
        /// the rectangle effects alike; the tangential and spiral effects' ratio (their class is RatioAdaptable) takes
        /// effect too.
        /// </summary>
        [Fact]
        public void TheRatioSettingChangesWhichPositionsAreLit()
        {
            var wide = new Vector2D(2, 1);
            // The centre, a point left of it, one near the bottom edge, one near a corner.
            Vector2D[] positions = { new Vector2D(0.5, 0.5), new Vector2D(0.2, 0.5), new Vector2D(0.5, 0.05), new Vector2D(0.9, 0.9) };
            int[] Circular(RatioUsages ratio) => Lit(Form(CircularIntensityEffect.Type, CircularEffect.PropertyNameEffect, CircularEffect.PropertyFillExterior, ratio), wide, positions);
            int[] Rectangle(RatioUsages ratio) => Lit(Form(RectangleIntensityEffect.Type, RectangleEffect.PropertyNameEffect, RectangleEffect.PropertyFillExterior, ratio), wide, positions);
            int[] Tangential(RatioUsages ratio) => Lit(Form(TangentialIntensityEffect.Type, TangentialEffect.PropertyNameEffect, TangentialEffect.PropertyFillExterior, ratio), wide, positions);

            Assert.Equal(new[] { 0, 1, 2 }, Circular(RatioUsages.None));
            Assert.Equal(new[] { 0, 2 }, Circular(RatioUsages.Small));
            Assert.Equal(new[] { 0, 1, 2, 3 }, Circular(RatioUsages.Large));

            Assert.Equal(new[] { 0, 1 }, Rectangle(RatioUsages.None));
            Assert.Equal(new[] { 0 }, Rectangle(RatioUsages.Small));
            Assert.Equal(new[] { 0, 1, 2 }, Rectangle(RatioUsages.Large));

            Assert.Equal(Circular(RatioUsages.None), Tangential(RatioUsages.None));
            Assert.Equal(Circular(RatioUsages.Small), Tangential(RatioUsages.Small));

            // The spiral's key (angle turns less distance times the radius, read by a wipe lit below 0.45 half way
            // through) of a point 0.15 left of the centre: 0.5 - 0.3 * 1.41 = 0.08 with None; with Small the distance
            // doubles: 0.5 - 0.6 * 1.41 + 1 = 0.65.
            int[] Spiral(RatioUsages ratio) => Lit(Form(IntensitySpiralEffect.Type, "Effect", null, ratio, _design.CreateObject(WipeEffect.Type)), wide, new Vector2D(0.35, 0.5));
            Assert.Equal(new[] { 0 }, Spiral(RatioUsages.None));
            Assert.Empty(Spiral(RatioUsages.Small));
        }

        [Fact]
        public void TangentialAndSpiralEffectsRenderALayoutWithoutPositions()
        {
            var square = new Vector2D(1, 1);
            Assert.Empty(Lit(Form(TangentialIntensityEffect.Type, TangentialEffect.PropertyNameEffect, TangentialEffect.PropertyFillExterior, RatioUsages.None), square));
            Assert.Empty(Lit(Form(IntensitySpiralEffect.Type, "Effect", null, RatioUsages.None), square));
        }

        /// <summary>
        /// The effect property holds the nested effect that the tangential effect renders; a replaced one goes.
        /// </summary>
        [Fact]
        public void TangentialEffectKeepsTheNestedEffectItRendersAndLetsAReplacedOneGo()
        {
            var spec = Form(TangentialIntensityEffect.Type, TangentialEffect.PropertyNameEffect, TangentialEffect.PropertyFillExterior, RatioUsages.None);
            var nested = (RuntimeProperty<RuntimeContentObject>)_runtime.Create(spec).FindPropertyByIdentifier(TangentialEffect.PropertyNameEffect);
            RuntimeContentObject first = nested.Value;
            Assert.False(first.IsReleased);

            RuntimeContentObject second = _runtime.Create(_design.CreateObject(SolidIntensityEffect.Type1D));
            nested.Value = second;
            second.Release();

            Assert.False(second.IsReleased);
            Assert.True(first.IsReleased);
        }
    }
}
