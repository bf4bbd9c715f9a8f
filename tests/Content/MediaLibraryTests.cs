using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Ionic.Zip;
using Torverex.Content.MediaLibrary;
using Torverex.Contracts.Content;
using Torverex.Contracts.Internal.Content;
using Xunit;

namespace Torverex.Tests.Content
{
    public class MediaLibraryTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "torverex-media-" + Guid.NewGuid().ToString("N"));

        public MediaLibraryTests()
        {
            ContentTestSetup.Prepare();

            Directory.CreateDirectory(_root);
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        private string CreatePng(string name, int width, int height)
        {
            string path = Path.Combine(_root, name);
            using (var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            {
                bitmap.SetPixel(1, 1, Color.Red);
                bitmap.Save(path, ImageFormat.Png);
            }

            return path;
        }

        private static IMediaLibraryImageItemInternal Import(MediaManager manager, string imagePath)
        {
            Guid folder = manager.CreatePath("Stage/Backgrounds", MediaFileType.Image);
            return (IMediaLibraryImageItemInternal)manager.Add(manager, Path.GetFileNameWithoutExtension(imagePath), imagePath, folder, MediaTopologyType.File, MediaFileType.Image);
        }

        [Fact]
        public void ImportedImageIsListedAndSurvivesReloadOfTheLibraryFile()
        {
            var manager = new MediaManager(Path.Combine(_root, "lib"));
            var item = Import(manager, CreatePng("logo.png", 40, 20));

            Assert.NotNull(item);
            Assert.Equal(40, item.Width);
            Assert.Equal(20, item.Height);
            Assert.True(File.Exists(item.TranscodedFilePath));
            Assert.True(File.Exists(item.ThumbnailPath));
            Assert.Equal("Backgrounds", item.Parent.DisplayName);

            var reloaded = new MediaManager(Path.Combine(_root, "lib"));
            var listed = reloaded.GetMediaItems().Single();
            Assert.Equal(item.Id, listed.Id);
            Assert.Equal("logo", listed.DisplayName);
            Assert.Equal(item.Hash, listed.Hash);
            Assert.Equal("Backgrounds", listed.Parent.DisplayName);
            Assert.Same(listed, reloaded.FindById(item.Id));
        }

        [Fact]
        public void PackageExportedFromOneLibraryImportsIntoAnother()
        {
            var source = new MediaManager(Path.Combine(_root, "source"));
            var item = Import(source, CreatePng("spot.png", 8, 6));

            Dictionary<string, Stream> entries = new PackageManager(source, false).ExportToFile(new[] { item });
            Assert.NotNull(entries);
            string package = Path.Combine(_root, "media.zip");
            using (var zip = new ZipFile())
            {
                foreach (var entry in entries)
                {
                    zip.AddEntry(entry.Key, entry.Value);
                }

                zip.Save(package);
            }

            foreach (var stream in entries.Values)
            {
                stream.Dispose();
            }

            var target = new MediaManager(Path.Combine(_root, "target"));
            bool incompatible;
            using (var zip = ZipFile.Read(package))
            {
                Assert.True(new PackageManager(target, false).ImportFromFile(zip, out incompatible));
            }

            Assert.False(incompatible);
            var imported = (IMediaLibraryImageItemInternal)new MediaManager(Path.Combine(_root, "target")).FindById(item.Id);
            Assert.NotNull(imported);
            Assert.Equal(8, imported.Width);
            Assert.True(File.Exists(imported.TranscodedFilePath));
            Assert.StartsWith(Path.Combine(_root, "target"), imported.TranscodedFilePath);
        }

        [Fact]
        public void PackageWithoutMetadataIsRejected()
        {
            string package = Path.Combine(_root, "empty.zip");
            using (var zip = new ZipFile())
            {
                zip.AddEntry("readme.txt", "no library");
                zip.Save(package);
            }

            bool incompatible;
            using (var zip = ZipFile.Read(package))
            {
                Assert.False(new PackageManager(new MediaManager(Path.Combine(_root, "t")), false).ImportFromFile(zip, out incompatible));
            }
        }

        [Fact]
        public void RemovingAnItemTellsHoldersFirstAndDeletesItsFiles()
        {
            var manager = new MediaManager(Path.Combine(_root, "lib"));
            var item = Import(manager, CreatePng("gobo.png", 4, 4));
            var removing = new List<Guid>();
            manager.LibraryItemRemoving += (sender, e) => removing.Add(e.Item.Id);

            Assert.True(manager.Remove(this, item.Id));

            Assert.Equal(new[] { item.Id }, removing);
            Assert.Null(manager.FindById(item.Id));
            Assert.False(File.Exists(item.TranscodedFilePath));
            Assert.Empty(new MediaManager(Path.Combine(_root, "lib")).GetMediaItems());
            Assert.False(manager.Remove(this, item.Id));
        }

        [Fact]
        public void ImageItemTextParsesBackAndEmptyOrMalformedTextGivesTheFallback()
        {
            var manager = new MediaManager(Path.Combine(_root, "lib"));
            var item = (MediaLibraryImageItem)Import(manager, CreatePng("wash.png", 4, 4));
            var serializer = new MediaLibraryImageItemSerializer { MediaManager = manager };

            Assert.True(serializer.ParseTextValue(serializer.GetTextValue(item), false, null, out var parsed));
            Assert.Same(item, parsed);
            Assert.True(serializer.ParseTextValue(serializer.GetTextValue(null), false, item, out parsed));
            Assert.Null(parsed);
            Assert.True(serializer.ParseTextValue("", false, item, out parsed));
            Assert.Same(item, parsed);
            Assert.False(serializer.ParseTextValue("no id", false, item, out parsed));
            Assert.Same(item, parsed);
        }

        [Fact]
        public void StoppingAnEncoderReleasesTheThreadWaitingForIt()
        {
            var encoder = new VideoEncoderInternal(_root, Guid.NewGuid().ToString(), "clip", Path.Combine(_root, "clip.mp4"), Guid.NewGuid().ToString(), Path.Combine(_root, "clip.h264"), 0, 0, 0);
            var waiting = new System.Threading.ManualResetEventSlim();
            var released = new System.Threading.ManualResetEventSlim();
            new System.Threading.Thread(() =>
            {
                waiting.Set();
                encoder.WaitForCompletion();
                released.Set();
            }) { IsBackground = true }.Start();
            Assert.True(waiting.Wait(TimeSpan.FromSeconds(5)));
            System.Threading.Thread.Sleep(200);

            encoder.StopEncode();

            Assert.True(released.Wait(TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public unsafe void InterleavedChromaIsSharedByEachPairOfColumns()
        {
            // 4x2 frame: a Y plane, then one U,V pair per two columns (U0 V0 U1 V1).
            byte[] frame = { 80, 80, 80, 80, 80, 80, 80, 80, 40, 200, 220, 30 };
            int[] pixels = new int[8];
            fixed (byte* source = frame)
            fixed (int* target = pixels)
            {
                Yuv420ToRgb8888Converter.ConvertFrame(source, (byte*)target, 4, 2, new[] { 0, 8 }, new[] { 4, 4 }, true);
            }

            int left = Yuv420ToRgb8888Converter.ConvertPixel(80, 40, 200);
            int right = Yuv420ToRgb8888Converter.ConvertPixel(80, 220, 30);
            Assert.Equal(new[] { left, left, right, right, left, left, right, right }, pixels);
        }
    }
}
