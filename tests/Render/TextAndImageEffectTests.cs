using System;
using System.Linq;
using Torverex.Base;
using Torverex.Base.Utils;
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Effects.Engine;
using Torverex.OldRenderEngine.Effects.Engine.IntensityEffects.Effects;
using Torverex.Scripting.Compatibility;
using Xunit;
using RunningTextModel = Torverex.Content.Model.IntensityEffects.Effects.RunningTextEffect;

namespace Torverex.Tests.Render
{
    /// <summary>
    /// The effects that draw through System.Drawing (libgdiplus on Linux), built by the factories the
    /// core registers.
    /// </summary>
    [Collection("IoC")]
    public class TextAndImageEffectTests
    {
        private static Vector2D[] Grid(int side)
        {
            return Enumerable.Range(0, side * side).Select(i => new Vector2D((i % side + 0.5) / side, (i / side + 0.5) / side)).ToArray();
        }

        private static float[] RenderAlphas(IRenderEffect<Vector2D, HdrIntensity> effect, long time, int count)
        {
            effect.Prepare(time, 10000000);
            var buffer = effect.Render(time, 10000000, 0, count);
            effect.AfterUpdate();
            Assert.NotNull(buffer);
            var alphas = buffer.Data.Take(count).Select(v => v.A).ToArray();
            Assert.All(buffer.Data.Take(count), v => Assert.True(v.A == 0f || v.I == 1f));
            buffer.Release();
            return alphas;
        }

        /// <summary>The running text "HI" in DejaVu Sans at a resolution of 20, chained.</summary>
        private static IRenderEffect<Vector2D, HdrIntensity> ChainedRunningText()
        {
            var design = new DesignTimeContent("Show");
            var spec = design.CreateObject(RunningTextModel.Type);
            spec.SetPropertyValue(RunningTextModel.PropertyText, "HI");
            spec.SetPropertyValue(RunningTextModel.PropertyFont, "DejaVu Sans");
            spec.SetPropertyValue(RunningTextModel.PropertyResolution, 20);
            spec.SetPropertyValue(RunningTextModel.PropertyRenderMode, Torverex.Content.Model.IntensityEffects.Effects.RunningTextRenderModes.Chained);
            var runtime = new RuntimeContent();
            runtime.Register(new RunningTextEffectFactory(RunningTextModel.Type, new ValueBufferManager<HdrIntensity>(400)));
            return (IRenderEffect<Vector2D, HdrIntensity>)runtime.Create(spec);
        }

        [Fact]
        public void RunningTextDrawsItsGlyphsOverTheLayoutAndScrollsThem()
        {
            AppContext.SetSwitch("System.Drawing.EnableUnixSupport", true);
            RenderTestSupport.Bootstrap();
            try
            {
                var effect = ChainedRunningText();
                effect.UpdateSize(new Vector2D(1, 1));
                effect.UpdateTargetPositions(Grid(20));

                var first = RenderAlphas(effect, 0, 400);
                // The letters cover part of the layout, not all of it.
                Assert.Contains(first, a => a > 0.5f);
                Assert.Contains(first, a => a == 0f);

                // A quarter second at the default velocity moves the text by a quarter of its resolution (5 pixels).
                var later = RenderAlphas(effect, 250000, 400);
                Assert.Contains(later, a => a > 0.5f);
                Assert.NotEqual(first, later);
                // Standing still, the same time gives the same picture.
                Assert.Equal(later, RenderAlphas(effect, 250000, 400));
            }
            finally
            {
                IoC.Dispose();
            }
        }

        [Fact]
        public void RunningTextOnAWideLayoutSpansTheLayoutHeightOnce()
        {
            AppContext.SetSwitch("System.Drawing.EnableUnixSupport", true);
            RenderTestSupport.Bootstrap();
            try
            {
                var effect = ChainedRunningText();
                // Twice as wide as high; one row of positions a fifth above and one a fifth below the middle.
                effect.UpdateSize(new Vector2D(2, 1));
                effect.UpdateTargetPositions(Enumerable.Range(0, 80).Select(i => new Vector2D((i % 40 + 0.5) / 40, i < 40 ? 0.3 : 0.7)).ToArray());

                var alphas = RenderAlphas(effect, 0, 80);
                // The letters reach both rows, as they do on a square layout.
                Assert.Contains(alphas.Take(40), a => a > 0.5f);
                Assert.Contains(alphas.Skip(40), a => a > 0.5f);
            }
            finally
            {
                IoC.Dispose();
            }
        }
    }
}

namespace Torverex.Tests.Render
{
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using Torverex.Content.MediaLibrary;
    using Torverex.Contracts.Content;
    using Torverex.Contracts.Internal.Content;
    using Torverex.OldRenderEngine.Effects.Engine.ColorEffects.Effects;
    using MediaImageModel = Torverex.Content.Model.ColorEffects.Effects.MediaImageEffect;

    /// <summary>
    /// The media image effect: its design-time image property takes the shared media manager of the
    /// media property type, which the content tests set too, so it runs in their collection.
    /// </summary>
    // sets the static MediaImagePropertyType.Instance.MediaManager, which BlocksActionPad(Slider)Tests and KeyValueServiceTests also set (??=)
    [Collection("IoC")]
    public class MediaImageEffectTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "render-image-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        [Fact]
        public void MediaImageEffectMapsTheImagesPixelsOntoTheFixtures()
        {
            AppContext.SetSwitch("System.Drawing.EnableUnixSupport", true);
            Directory.CreateDirectory(_root);
            var media = new MediaManager(Path.Combine(_root, "lib"));
            MediaImagePropertyType.Instance.MediaManager = media;
            string path = Path.Combine(_root, "halves.png");
            using (var bitmap = new Bitmap(8, 8, PixelFormat.Format32bppArgb))
            {
                for (int y = 0; y < 8; y++)
                {
                    for (int x = 0; x < 8; x++)
                    {
                        bitmap.SetPixel(x, y, x < 4 ? Color.Red : Color.Blue);
                    }
                }
                bitmap.Save(path, ImageFormat.Png);
            }
            var image = (IMediaLibraryImageItemInternal)media.Add(this, "halves", path, media.CreatePath("Images", MediaFileType.Image), MediaTopologyType.File, MediaFileType.Image);

            var design = new DesignTimeContent("Show");
            var spec = design.CreateObject(MediaImageModel.Type);
            spec.SetPropertyValue(MediaImageModel.PropertyImage, image);
            var runtime = new RuntimeContent();
            runtime.Register(new MediaImageEffectFactory(new ValueBufferManager<ProPhotoColor>(4), media));
            var effect = (IRenderEffect<Vector2D, ProPhotoColor>)runtime.Create(spec);
            effect.UpdateSize(new Vector2D(1, 1));
            effect.UpdateTargetPositions(new[] { new Vector2D(0.2, 0.5), new Vector2D(0.8, 0.5) });

            effect.Prepare(0, 1000000);
            var buffer = effect.Render(0, 1000000, 0, 2);
            effect.AfterUpdate();
            ProPhotoColor left = buffer.Data[0], right = buffer.Data[1];
            buffer.Release();

            Assert.True(left.R > 0.5f && left.B < 0.1f, "left " + left);
            Assert.True(right.B > 0.5f && right.R < 0.1f, "right " + right);
        }
    }
}
