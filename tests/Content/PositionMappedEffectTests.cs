using System;
using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects.Effects;
using Torverex.Content.Model.IntensityEffects;
using Torverex.Content.Model.IntensityEffects.Effects;
using Torverex.Content.Model.PositionMappedEffects;
using Torverex.Scripting.Compatibility;
using Xunit;

namespace Torverex.Tests.Content
{
    public class PositionMappedEffectTests
    {
        [Fact]
        public void FadeTilingTangentialTextGradientLayeredAndLiveVideoEffectsCreateObjectsWithTheirDefaults()
        {
            var content = new DesignTimeContent("Show");

            var fade = content.CreateObject(FadeIntensityEffect.Type2D);
            Assert.True(fade.Type.ContentClass.IsKindOf(FadeIntensityEffect.Class));
            Assert.True(fade.Type.ContentClass.IsKindOf(IntensityEffectContentClasses.RenderEffect2D));
            Assert.Equal(new HdrIntensity(0f), fade.GetPropertyValue(FadeIntensityEffect.PropertyStartintensity));
            Assert.Equal(new HdrIntensity(1f), fade.GetPropertyValue(FadeIntensityEffect.PropertyStopintensity));

            var tiling = content.CreateObject(TilingIntensityEffect.Type);
            Assert.Equal(2, tiling.GetPropertyValue(TilingEffect.PropertyColumns));
            tiling.SetPropertyValue(TilingEffect.PropertyRows, 5);
            Assert.Equal(5, tiling.GetPropertyValue(TilingEffect.PropertyRows));
            Assert.NotNull(tiling.FindPropertyByIdentifier(TilingEffect.PropertyNameEffect));
            Assert.True(content.CreateObject(TilingColorEffect.Type).Type.ContentClass.IsKindOf(TilingEffect.Class));

            var tangential = content.CreateObject(TangentialColorEffect.Type);
            Assert.True(tangential.GetPropertyValue(TangentialEffect.PropertyFillExterior));
            Assert.True(content.CreateObject(TangentialIntensityEffect.Type).Type.ContentClass.IsKindOf(TangentialEffect.Class));

            var text = content.CreateObject(RunningTextEffect.Type);
            Assert.Equal(72, text.GetPropertyValue(RunningTextEffect.PropertyResolution));
            Assert.Equal(RunningTextRenderModes.Single, text.GetPropertyValue(RunningTextEffect.PropertyRenderMode));
            Assert.Equal(RunningTextAlignment.Center, text.GetPropertyValue(RunningTextEffect.PropertyAlignment));

            var gradient = content.CreateObject(IntensityGradientEffect.Type);
            Assert.Equal(0.25, gradient.GetPropertyValue(IntensityGradientEffect.PropertyCyclesPerSecond));

            Assert.True(content.CreateObject(LayeredIntensityEffect.Type3D).Type.ContentClass.IsKindOf(LayeredEffect.Class));
            Assert.Contains(MediaLiveVideoStreamEffect.PropertyGammaRed, MediaLiveVideoStreamEffect.Type.ContentClass.Properties);
            Assert.Equal(1.0, MediaLiveVideoStreamEffect.PropertyGammaRed.InitialValue);
        }

        [Fact]
        public void RatioAdaptableEffectsAreKindsOfPositionMappedEffectUnderTheirOwnIdentifier()
        {
            Assert.NotEqual(PositionMappedEffect.Class.Identifier, RatioAdaptable.Class.Identifier);
            Assert.True(RectangleEffect.Class.IsKindOf(PositionMappedEffect.Class));
        }

        [Fact]
        public void TilingAndTangentialTypesRejectAClassOfAnotherKind()
        {
            Assert.Throws<ArgumentException>(() => TilingEffect.CreateType("x", "x", TangentialColorEffect.Class));
            Assert.Throws<ArgumentException>(() => TangentialEffect.CreateType("x", "x", TilingIntensityEffect.Class));
        }
    }
}
