using System;
using Torverex.Scripting.Compatibility;
using Xunit;

namespace Torverex.Tests.Compatibility
{
    public class ColorAndVectorTests
    {
        [Fact]
        public void BlendWritesWeightedMixIntoTargetRange()
        {
            var target = new[] { new ProPhotoColor(0f, 0f, 0f, 1f), new ProPhotoColor(1f, 1f, 1f, 1f) };
            var source = new[] { new ProPhotoColor(1f, 0.5f, 0f, 0f), new ProPhotoColor(0f, 0f, 0f, 0f) };

            // Only index 0 is blended: target = target * 0.75 + source * 0.25.
            ProPhotoColor.Blend(target, source, 0.25f, 0, 1);

            Assert.Equal(new ProPhotoColor(0.25f, 0.125f, 0f, 0.75f), target[0]);
            Assert.Equal(new ProPhotoColor(1f, 1f, 1f, 1f), target[1]);

            var rgbw = new[] { new RgbwColor(0f, 0f, 0f, 1f, 1f) };
            RgbwColor.Blend(rgbw, new[] { new RgbwColor(1f, 1f, 1f, 0f, 1f) }, 0.5f, 0, 1);
            Assert.Equal(new RgbwColor(0.5f, 0.5f, 0.5f, 0.5f, 1f), rgbw[0]);
        }

        [Fact]
        public void InterpolateAndAlphaBlend()
        {
            var mid = ProPhotoColor.Interpolate(ProPhotoColors.Black, ProPhotoColors.White, 0.5f);
            Assert.Equal(new ProPhotoColor(0.5f, 0.5f, 0.5f, 1f), mid);
            Assert.Equal(0.25f, new RgbwColor(1f, 1f, 1f, 1f, 0.5f).AlphaBlend(0.5f).A);
        }

        [Fact]
        public void GradientsInterpolateBetweenStopsAndClampOutside()
        {
            var gradient = new ProPhotoGradient(new[] { ProPhotoColors.Black, ProPhotoColors.White, ProPhotoColors.Red },
                                                new[] { 0f, 0.5f, 1f });
            Assert.Equal(new ProPhotoColor(0.5f, 0.5f, 0.5f, 1f), gradient.GetColor(0.25f));
            Assert.Equal(new ProPhotoColor(1f, 0.5f, 0.5f, 1f), gradient.GetColor(0.75f));
            Assert.Equal(ProPhotoColors.Black, gradient.GetColor(-1f));
            Assert.Equal(ProPhotoColors.Red, gradient.GetColor(2f));

            var intensity = IntensityGradient.BlackAndWhiteGradient.GetIntensity(0.4f);
            Assert.Equal(0.4f, intensity.I, 5);

            // CopyTo hands out the stops in position order.
            new ProPhotoGradient(new[] { ProPhotoColors.White, ProPhotoColors.Black }, new[] { 1f, 0f })
                .CopyTo(out ProPhotoColor[] colors, out float[] positions);
            Assert.Equal(new[] { 0f, 1f }, positions);
            Assert.Equal(ProPhotoColors.Black, colors[0]);
        }

        [Fact]
        public void HtmlStringRoundTrips()
        {
            var color = new ProPhotoColor(255, 0, 128, 64);
            Assert.Equal("#40FF0080", color.ToHtmlString());
            Assert.Equal(color, new ProPhotoColor(color.ToHtmlString()));
            Assert.Equal(1f, new ProPhotoColor("#FF0000").A);
        }

        [Fact]
        public void VectorNormalizeCrossProductAndRotation()
        {
            var v = new Vector3D(3, 0, 4);
            v.Normalize();
            Assert.Equal(1.0, v.Length, 10);
            Assert.Equal(0.6, v.X, 10);

            Assert.Equal(new Vector3D(0, 0, 1), Vector3D.CrossProduct(new Vector3D(1, 0, 0), new Vector3D(0, 1, 0)));
            Assert.Equal(-2.0, Vector2D.CrossProduct(new Vector2D(0, 1), new Vector2D(2, 0)));

            var rotated = new Vector2D(1, 0).Rotated(Math.PI / 2);
            Assert.Equal(0.0, rotated.X, 10);
            Assert.Equal(1.0, rotated.Y, 10);

            var zero = Vector2D.Empty;
            zero.Normalize();
            Assert.Equal(Vector2D.Empty, zero);
        }
    }
}
