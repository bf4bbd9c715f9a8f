using System;
using System.Linq;
using Torverex.Base;
using Torverex.Base.Utils;
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Effects.Engine;
using Torverex.OldRenderEngine.Effects.Engine.ColorEffects.Effects;
using Torverex.OldRenderEngine.Effects.Engine.IntensityEffects.Effects;
using Torverex.OldRenderEngine.Effects.Engine.PositionMappedEffects;
using Torverex.Scripting.Compatibility;
using Xunit;
using ParticleModel = Torverex.Content.Model.ColorEffects.Effects.ParticleEffect;

namespace Torverex.Tests.Render
{
    /// <summary>
    /// Effects built by the factories that the core registers, rendered over a layout of positions.
    /// </summary>
    [Collection("IoC")]
    public class EffectRenderTests
    {
        private static Vector2D[] Grid(int side)
        {
            return Enumerable.Range(0, side * side).Select(i => new Vector2D((i % side + 0.5) / side, (i / side + 0.5) / side)).ToArray();
        }

        [Fact]
        public void ParticlesAppearOverTheLayoutAndOnlyWhereTheyAre()
        {
            RenderTestSupport.Bootstrap();
            try
            {
                var design = new DesignTimeContent("Show");
                var spec = design.CreateObject(ParticleModel.Type);
                spec.SetPropertyValue(ParticleModel.PropertyParticlesMax, 5);
                var runtime = new RuntimeContent();
                runtime.Register(new ParticleEffectFactory(new ValueBufferManager<ProPhotoColor>(400), new ValueBufferManager<int>(400), new ValueBufferManager<double>(400)));
                var effect = (IRenderEffect<Vector2D, ProPhotoColor>)runtime.Create(spec);
                effect.UpdateSize(new Vector2D(1, 1));
                effect.UpdateTargetPositions(Grid(20));

                var litFrames = 0;
                for (long time = 0; time <= 10000000; time += 100000)
                {
                    effect.Prepare(time, 10000000);
                    var buffer = effect.Render(time, 10000000, 0, 400);
                    effect.AfterUpdate();
                    Assert.NotNull(buffer);
                    var alphas = buffer.Data.Take(400).Select(c => c.A).ToArray();
                    Assert.All(alphas, a => Assert.InRange(a, 0f, 1.0001f));
                    if (alphas.Any(a => a > 0.01f))
                    {
                        litFrames++;
                        // Five small particles never cover the whole layout.
                        Assert.Contains(alphas, a => a == 0f);
                    }
                    buffer.Release();
                }
                Assert.True(litFrames > 10, "particles were drawn in " + litFrames + " frames");
            }
            finally
            {
                IoC.Dispose();
            }
        }

        [Fact]
        public void SpanFrom1DTo2DHandsTheXPositionsToTheNestedWipe()
        {
            RenderTestSupport.Bootstrap();
            try
            {
                var design = new DesignTimeContent("Show");
                var wipe = design.CreateObject(Torverex.Content.Model.IntensityEffects.Effects.WipeEffect.Type);
                var span = design.CreateObject(Torverex.Content.Model.IntensityEffects.Effects.Span1DTo2DIntensityEffect.Type);
                span.FindPropertyByIdentifier(Torverex.Content.Model.PositionMappedEffects.Span1DTo2DEffect.PropertyNameEffect).SetValue(wipe);
                var buffers = new ValueBufferManager<HdrIntensity>(16);
                var runtime = new RuntimeContent();
                runtime.Register(new WipeEffectFactory(buffers));
                runtime.Register(new Span1DTo2DEffectFactory<HdrIntensity>(Torverex.Content.Model.IntensityEffects.Effects.Span1DTo2DIntensityEffect.Type, buffers));
                var effect = (IRenderEffect<Vector2D, HdrIntensity>)runtime.Create(span);
                effect.UpdateSize(new Vector2D(1, 1));
                effect.UpdateTargetPositions(new[] { new Vector2D(0.2, 0.9), new Vector2D(0.8, 0.1) });

                // Half way through, the wipe edge (0.1 wide) runs from 0.45 to 0.55 along X.
                effect.Prepare(500000, 1000000);
                var buffer = effect.Render(500000, 1000000, 0, 2);
                effect.AfterUpdate();
                Assert.Equal(1f, buffer.Data[0].I);
                Assert.Equal(0f, buffer.Data[1].I);

                // New positions reach the nested effect on the next frame.
                effect.UpdateTargetPositions(new[] { new Vector2D(0.9, 0.2), new Vector2D(0.5, 0.5) });
                effect.Prepare(500000, 1000000);
                buffer = effect.Render(500000, 1000000, 0, 2);
                effect.AfterUpdate();
                Assert.Equal(0f, buffer.Data[0].I);
                Assert.Equal(0.5f, buffer.Data[1].I, 3);
            }
            finally
            {
                IoC.Dispose();
            }
        }

        /// <summary>An effect that keeps the base DoRender, which renders nothing.</summary>
        private sealed class NothingRenderedEffect : RenderEffectImpl<double, HdrIntensity>
        {
            public NothingRenderedEffect(ValueBufferManager<HdrIntensity> buffers) : base(new RuntimeContent(), null, Guid.NewGuid(), buffers, null)
            {
            }
        }

        [Fact]
        public void AFrameThatRendersNothingGivesItsBufferBackToThePool()
        {
            var buffers = new ValueBufferManager<HdrIntensity>(4);
            var pooled = buffers.AllocateBuffer(4);
            pooled.Release();

            Assert.Null(new NothingRenderedEffect(buffers).Render(0, 1000000, 0, 4));
            Assert.Same(pooled, buffers.AllocateBuffer(4));
        }

        [Fact]
        public void OnePointTreesBuiltInReusedArraysWriteNothingPastTheSizeAsked()
        {
            // Pooled arrays as the particles use them: longer than asked and holding old values (1).
            var handedOut = new System.Collections.Generic.List<Tuple<int[], int>>();
            int[] ReusedInts(int size, out object context)
            {
                context = null;
                handedOut.Add(Tuple.Create(Enumerable.Repeat(1, size + 1).ToArray(), size));
                return handedOut[handedOut.Count - 1].Item1;
            }
            double[] Doubles(int size, out object context)
            {
                context = null;
                return new double[size];
            }
            var point = new[] { new Vector2D(0.5, 0.5) };

            new global::A.PointKdTree(point, 0, 1, ReusedInts, c => { }, Doubles, c => { });
            new Static2DTree(point, 0, 1, ReusedInts, c => { }, Doubles, c => { });

            Assert.Equal(12, handedOut.Count);
            Assert.All(handedOut, a => Assert.Equal(1, a.Item1[a.Item2]));
        }
    }
}
