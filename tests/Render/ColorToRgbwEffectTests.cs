using System;
using Torverex.Base;
using Torverex.Base.Utils;
using Torverex.Content.Model;
using Torverex.Content.Model.IntensityEffects.BlendMethods;
using Torverex.Content.Model.IntensityEffects.Effects;
using Torverex.Content.Model.RgbwEffects.Effects;
using Torverex.Content.Model.RgbwColorMapping;
using Torverex.OldRenderEngine.Effects.Engine;
using Torverex.OldRenderEngine.Effects.Engine.RgbwEffects.Effects;
using Torverex.Scripting.Compatibility;
using Torverex.Tests.Content;
using Xunit;
using SolidColorEffect = Torverex.Content.Model.ColorEffects.Effects.SolidColorEffect;

namespace Torverex.Tests.Render
{
    /// <summary>
    /// The colour to RGBW mapping effect as the core registers it, over a solid colour.
    /// </summary>
    [Collection("IoC")]
    public class ColorToRgbwEffectTests
    {
        private static RgbwColor Render(WhiteChannelMapping mapping, ProPhotoColor color, float offset = 0f, string formula = null)
        {
            var design = new DesignTimeContent("Show");
            var solid = design.CreateObject(SolidColorEffect.Type1D);
            ((DesignTimeProperty<ProPhotoColor>)solid.FindPropertyByIdentifier(SolidChannelValueEffect.PropertyNameValue)).Value = color;
            var spec = design.CreateObject(ColorToRgbwEffect.Type1D);
            spec.FindPropertyByIdentifier(ColorToRgbwEffect.PropertyNameEffect).SetValue(solid);
            spec.SetPropertyValue(ColorToRgbwEffect.PropertyWhiteChannelMapping, mapping);
            spec.SetPropertyValue(ColorToRgbwEffect.PropertyOffset, offset);
            if (formula != null)
            {
                spec.SetPropertyValue(ColorToRgbwEffect.PropertyFormula, formula);
            }
            var runtime = new RuntimeContent();
            RegisteredContentTypes.Register(runtime);
            var effect = (IRenderEffect<double, RgbwColor>)runtime.Create(spec);
            effect.UpdateSize(1.0);
            effect.UpdateTargetPositions(new[] { 0.5 });
            effect.Prepare(0, 1000000);
            var buffer = effect.Render(0, 1000000, 0, 1);
            effect.AfterUpdate();
            return buffer.Data[0];
        }

        [Fact]
        public void ColorConversionOfTheRegisteredEffectMovesTheGreyPartOfASolidColourIntoWhite()
        {
            RenderTestSupport.Bootstrap();
            try
            {
                var rgbw = Render(WhiteChannelMapping.ColorConversion, new ProPhotoColor(0.9f, 0.6f, 0.3f, 1f));
                Assert.Equal(0.3f, rgbw.W, 4);
                Assert.Equal(0.8f, rgbw.R, 4);
                Assert.Equal(0.5f, rgbw.G, 4);
                Assert.Equal(0.2f, rgbw.B, 4);
            }
            finally
            {
                IoC.Dispose();
            }
        }

        [Fact]
        public void EachWhiteChannelMappingOf023DerivesWhiteByItsOwnRule()
        {
            RenderTestSupport.Bootstrap();
            try
            {
                var color = new ProPhotoColor(0.9f, 0.6f, 0.3f, 1f);
                // The offset is in percent: 5 adds 0.05 to W where the rule takes it.
                Assert.Equal(0.65f, Render(WhiteChannelMapping.Average, color, 5f).W, 4);
                Assert.Equal(0.35f, Render(WhiteChannelMapping.Minimum, color, 5f).W, 4);
                Assert.Equal(0.95f, Render(WhiteChannelMapping.Maximum, color, 5f).W, 4);
                Assert.Equal(0f, Render(WhiteChannelMapping.Off, color, 5f).W);
                Assert.Equal(0.05f, Render(WhiteChannelMapping.Offset, color, 5f).W, 4);
                Assert.Equal(0.3f, Render(WhiteChannelMapping.Formula, color, 5f, "0.5 * 0.5").W, 4);
                // The model's default formula does not compile: W is the offset alone.
                Assert.Equal(0.05f, Render(WhiteChannelMapping.Formula, color, 5f).W, 4);
                // The rules that add the offset leave RGB as it is; W is clamped to 1.
                var clamped = Render(WhiteChannelMapping.Maximum, color, 50f);
                Assert.Equal(1f, clamped.W);
                Assert.Equal(0.9f, clamped.R, 4);
                Assert.Equal(0.3f, clamped.B, 4);
                // DecolorizeConversion takes the whole grey part out of RGB (ColorConversion a third).
                var decolorized = Render(WhiteChannelMapping.DecolorizeConversion, color, 5f);
                Assert.Equal(0.3f, decolorized.W, 4);
                Assert.Equal(0.6f, decolorized.R, 4);
                Assert.Equal(0.3f, decolorized.G, 4);
                Assert.Equal(0f, decolorized.B, 4);
            }
            finally
            {
                IoC.Dispose();
            }
        }

        [Fact]
        public void ColorAndIntensityAsRgbwGivesItsIntensityBufferBackAndBlendsEveryFrameOverBlack()
        {
            RenderTestSupport.Bootstrap();
            try
            {
                var design = new DesignTimeContent("Show");
                var solid = design.CreateObject(SolidIntensityEffect.Type1D);
                ((DesignTimeProperty<HdrIntensity>)solid.FindPropertyByIdentifier(SolidChannelValueEffect.PropertyNameValue)).Value = new HdrIntensity(1f);
                var blended = design.CreateObject(BlendedIntensityEffect.Type1D);
                blended.FindPropertyByIdentifier(BlendedEffect.PropertyNameEffect).SetValue(solid);
                blended.FindPropertyByIdentifier(BlendedEffect.PropertyNameBlendmode).SetValue(design.CreateObject(NormalIntensityBlendMethod.Type));
                blended.SetPropertyValue(BlendedEffect.PropertyOpacity, 50f);
                var spec = design.CreateObject(ColorAndIntensityAsRgbwEffect.Type1D);
                spec.FindPropertyByIdentifier(ColorAndIntensityAsRgbwEffect.PropertyIdentifierIntensityEffect).SetValue(blended);
                var runtime = new RuntimeContent();
                RegisteredContentTypes.Register(runtime);
                var intensities = new ValueBufferManager<HdrIntensity>(16);
                runtime.Register(new ColorAndIntensityAsRgbwEffectFactory<double>(ColorAndIntensityAsRgbwEffect.Type1D, new ValueBufferManager<RgbwColor>(16), intensities, new ValueBufferManager<ProPhotoColor>(16)));
                var effect = (IRenderEffect<double, RgbwColor>)runtime.Create(spec);
                effect.UpdateSize(1.0);
                effect.UpdateTargetPositions(new[] { 0.5 });
                var pooled = intensities.AllocateBuffer(1);
                pooled.Release();

                for (var frame = 0; frame < 2; frame++)
                {
                    effect.Prepare(0, 1000000);
                    var buffer = effect.Render(0, 1000000, 0, 1);
                    effect.AfterUpdate();
                    // Full intensity at half opacity over black, the same in every frame.
                    Assert.Equal(0.5f, buffer.Data[0].W, 4);
                }
                // The buffer the effect took from the manager went back to it.
                Assert.Same(pooled, intensities.AllocateBuffer(1));
            }
            finally
            {
                IoC.Dispose();
            }
        }
    }
}
