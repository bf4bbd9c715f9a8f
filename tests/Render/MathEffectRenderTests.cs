using System;
using System.Linq;
using Torverex.Base;
using Torverex.Content.Model;
using Torverex.Content.Model.IntensityEffects.Effects;
using Torverex.OldRenderEngine.Effects.Engine;
using Torverex.Scripting.Compatibility;
using Torverex.Tests.Content;
using Xunit;

namespace Torverex.Tests.Render
{
    /// <summary>
    /// The trigonometric and Voronoi noise intensity effects, built by the runtime content as the core registers it.
    /// </summary>
    [Collection("IoC")]
    public class MathEffectRenderTests
    {
        private static readonly double[] Line = { 0.1, 0.2, 0.3, 0.4 };

        private static Vector2D[] Grid(int side)
        {
            return Enumerable.Range(0, side * side).Select(i => new Vector2D((i % side + 0.5) / side, (i / side + 0.5) / side)).ToArray();
        }

        private static float[] Render<T>(DesignTimeContentObject spec, T[] positions, long time = 0)
        {
            var runtime = new RuntimeContent();
            RegisteredContentTypes.Register(runtime);
            var effect = (IRenderEffect<T, HdrIntensity>)runtime.Create(spec);
            effect.UpdateTargetPositions(positions);
            effect.Prepare(time, 10000000);
            var buffer = effect.Render(time, 10000000, 0, positions.Length);
            effect.AfterUpdate();
            Assert.All(buffer.Data.Take(positions.Length), v => Assert.Equal(1f, v.A));
            return buffer.Data.Take(positions.Length).Select(v => v.I).ToArray();
        }

        private static DesignTimeContentObject Trigonometric(MathEffectFunctionKind kind)
        {
            var spec = new DesignTimeContent("Show").CreateObject(TrigonometricIntensityEffect.Type);
            spec.SetPropertyValue(TrigonometricIntensityEffect.PropertyFunction, kind);
            spec.SetPropertyValue(TrigonometricIntensityEffect.PropertyFrequency, 1.0);
            return spec;
        }

        private static float[] Voronoi(VoronoiDistanceMetric metric, VoronoiNoiseKind kind, bool balanced = false)
        {
            var spec = new DesignTimeContent("Show").CreateObject(VoronoiNoiseEffect.Type);
            spec.SetPropertyValue(VoronoiNoiseEffect.PropertyDistanceFunction, metric);
            spec.SetPropertyValue(VoronoiNoiseEffect.PropertyKind, kind);
            spec.SetPropertyValue(VoronoiNoiseEffect.PropertyBalanced, balanced);
            return Render(spec, Grid(6));
        }

        [Fact]
        public void TrigonometricSineRunsAlongThePositionsAndMovesWithTime()
        {
            RenderTestSupport.Bootstrap();
            try
            {
                var positions = new[] { 0.0, 0.25, 0.5, 0.75 };
                // Amplitude 0.5 around offset 0.5: one period over one unit of position.
                Assert.Equal(new[] { 0.5, 1, 0.5, 0 }, Render(Trigonometric(MathEffectFunctionKind.Sine), positions).Select(v => Math.Round(v, 4)));
                // At speed 0.25, 100000 time units move the wave by a quarter period.
                Assert.Equal(new[] { 1, 0.5, 0, 0.5 }, Render(Trigonometric(MathEffectFunctionKind.Sine), positions, 100000).Select(v => Math.Round(v, 4)));
            }
            finally
            {
                IoC.Dispose();
            }
        }

        [Fact]
        public void EachFunctionKindOfTheModelReachesItsOwnWaveform()
        {
            RenderTestSupport.Bootstrap();
            try
            {
                var kinds = (MathEffectFunctionKind[])Enum.GetValues(typeof(MathEffectFunctionKind));
                var rendered = kinds.Select(k => Render(Trigonometric(k), Line)).ToArray();
                // A kind that the renderer does not know gives the offset alone (0.5 everywhere).
                Assert.All(rendered, values => Assert.Contains(values, v => Math.Abs(v - 0.5f) > 0.01f));
                Assert.Equal(kinds.Length, rendered.Select(values => string.Join(";", values)).Distinct().Count());
                // Sawtooth rises by 2 * amplitude per period: 0.1 gives 0.5 + 0.5 * 0.2.
                Assert.Equal(0.6f, rendered[Array.IndexOf(kinds, MathEffectFunctionKind.Sawtooth)][0], 4);
            }
            finally
            {
                IoC.Dispose();
            }
        }

        [Fact]
        public void VoronoiNoiseVariesOverTheLayoutAndBalancedSpansTheFullRange()
        {
            RenderTestSupport.Bootstrap();
            try
            {
                var plain = Voronoi(VoronoiDistanceMetric.Euclidean, VoronoiNoiseKind.First);
                Assert.All(plain, v => Assert.InRange(v, 0f, 1f));
                Assert.True(plain.Distinct().Count() > 10, string.Join(";", plain));

                var balanced = Voronoi(VoronoiDistanceMetric.Euclidean, VoronoiNoiseKind.First, true);
                Assert.Equal(0f, balanced.Min());
                Assert.Equal(1f, balanced.Max());
            }
            finally
            {
                IoC.Dispose();
            }
        }

        [Fact]
        public void VoronoiMetricsAndKindsOfTheModelReachTheirFormulas()
        {
            RenderTestSupport.Bootstrap();
            try
            {
                var metrics = (VoronoiDistanceMetric[])Enum.GetValues(typeof(VoronoiDistanceMetric));
                var byMetric = metrics.ToDictionary(m => m, m => Voronoi(m, VoronoiNoiseKind.First));
                // A metric that the renderer does not know falls back to the Euclidean distance.
                Assert.Equal(metrics.Length, byMetric.Values.Select(values => string.Join(";", values)).Distinct().Count());
                const double factor = 0.9805609178109601;
                for (var i = 0; i < byMetric[VoronoiDistanceMetric.Euclidean].Length; i++)
                {
                    var euclidean = byMetric[VoronoiDistanceMetric.Euclidean][i];
                    Assert.Equal(Math.Pow(euclidean / factor, 2) * factor, byMetric[VoronoiDistanceMetric.EuclideanSquare][i], 4);
                    // The nearest distance by p-norm shrinks as p grows: Manhattan (1), Euclidean (2), Minkowski4, Chebychev.
                    Assert.True(byMetric[VoronoiDistanceMetric.Manhattan][i] >= euclidean);
                    Assert.True(byMetric[VoronoiDistanceMetric.Minkowski4][i] <= euclidean);
                    Assert.True(byMetric[VoronoiDistanceMetric.Chebychev][i] <= byMetric[VoronoiDistanceMetric.Minkowski4][i]);
                }

                var first = Voronoi(VoronoiDistanceMetric.Euclidean, VoronoiNoiseKind.First);
                var second = Voronoi(VoronoiDistanceMetric.Euclidean, VoronoiNoiseKind.Second);
                var third = Voronoi(VoronoiDistanceMetric.Euclidean, VoronoiNoiseKind.Third);
                var forth = Voronoi(VoronoiDistanceMetric.Euclidean, VoronoiNoiseKind.Forth);
                var difference = Voronoi(VoronoiDistanceMetric.Euclidean, VoronoiNoiseKind.Difference21);
                for (var i = 0; i < first.Length; i++)
                {
                    Assert.True(first[i] < second[i] && second[i] < third[i] && third[i] < forth[i], "distances at " + i);
                    Assert.Equal(second[i] - first[i], difference[i], 4);
                }
            }
            finally
            {
                IoC.Dispose();
            }
        }

        [Fact]
        public void VoronoiDifference32AndCrackleReachTheirFormulas()
        {
            RenderTestSupport.Bootstrap();
            try
            {
                const double factor = 0.9805609178109601;
                var second = Voronoi(VoronoiDistanceMetric.Euclidean, VoronoiNoiseKind.Second);
                var third = Voronoi(VoronoiDistanceMetric.Euclidean, VoronoiNoiseKind.Third);
                var difference21 = Voronoi(VoronoiDistanceMetric.Euclidean, VoronoiNoiseKind.Difference21);
                var difference32 = Voronoi(VoronoiDistanceMetric.Euclidean, VoronoiNoiseKind.Difference32);
                var crackle = Voronoi(VoronoiDistanceMetric.Euclidean, VoronoiNoiseKind.Crackle);
                for (var i = 0; i < second.Length; i++)
                {
                    Assert.Equal(third[i] - second[i], difference32[i], 4);
                    // Ten times the distance between the two nearest points, clamped to 1.
                    Assert.Equal(Math.Min(1, 10 * difference21[i]) * factor, crackle[i], 4);
                }
            }
            finally
            {
                IoC.Dispose();
            }
        }
    }
}
