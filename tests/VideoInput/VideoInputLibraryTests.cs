using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using Torverex.VideoInput.Contracts;
using Torverex.VideoInput.Contracts.Enums;
using Torverex.VideoInput.DeviceManagement;
using Torverex.VideoInput.Extensions;
using Torverex.VideoInput.LibraryWrapper;
using Torverex.VideoInput.SourcesManagement;
using Xunit;

namespace Torverex.Tests.VideoInput
{
    public class VideoInputLibraryTests
    {
        [Fact]
        public void Initialize_ListsGeneratedSourcesAndWarnsWithoutNativeLibrary()
        {
            var added = new List<IVideoSource>();
            var warnings = new List<string>();

            using var library = new VideoInputLibrary(true);
            library.LogEvent += (s, e) => { if (e.LogLevel == VideoInputLibraryLogLevel.Warn) warnings.Add(e.Message); };
            ((INotifyCollectionChanged)library.VideoSources).CollectionChanged +=
                (s, e) => added.AddRange(e.NewItems?.OfType<IVideoSource>() ?? Enumerable.Empty<IVideoSource>());

            Assert.True(VideoInputLibrary.IsSupported);
            library.Initialize();

            Assert.True(library.IsInitialized);
            // Without the native library (stubs/VideoInputNative) on the library path a warning
            // says so; the generated sources are listed either way.
            Assert.Equal(!library.IsNativeLibraryLoaded, warnings.Any());
            Assert.Equal(new[] { TestCardGeneratorDevice.TestCardIdentifier, VideoFrameGeneratorDevice.FrameGeneratorIdentifier },
                         added.Select(source => source.Identifier));
            Assert.All(added, source => Assert.Equal(VideoSourceType.CaptureDeviceSource, source.Type));

            var manager = new VideoSourceManager();
            foreach (var source in added)
            {
                manager.AddSource(source);
                manager.AddSource(source);
            }

            Assert.Equal(2, manager.Sources.Count);
            Assert.Equal(added[0].Name, manager.Sources[0].Name);
            Assert.False(string.IsNullOrEmpty(manager.Sources[0].Name));
        }

        [Fact]
        public unsafe void CaptureDevice_WhenPlaying_DeliversChangingFrames()
        {
            using var library = new VideoInputLibrary(true);
            library.Initialize();
            var generator = library.VideoSources.OfType<VideoFrameGeneratorDevice>()
                                   .Single(source => !(source is TestCardGeneratorDevice));

            var device = new RemoteVideoSourceCaptureDevice(generator);
            device.CaptureFormat = device.SupportedCaptureFormats.First(format => format.FrameSize.Width == 320);

            var firstPixels = new List<uint>();
            var frames = new CountdownEvent(3);
            device.FrameBufferChanged += (s, e) =>
            {
                lock (firstPixels)
                {
                    firstPixels.Add(*(uint*)device.FrameBuffer);
                }
                if (frames.CurrentCount > 0) frames.Signal();
            };

            Assert.False(device.Play());
            device.Enabled = true;
            Assert.True(device.Play());
            Assert.Equal(VideoSourcePlaybackState.Playing, device.PlaybackState);
            Assert.True(frames.Wait(TimeSpan.FromSeconds(5)));
            device.Stop();

            Assert.Equal(320u, device.CaptureFormat.FrameSize.Width);
            lock (firstPixels)
            {
                Assert.True(firstPixels.Distinct().Count() > 1);
            }
        }

        [Fact]
        public void CaptureDevice_UnsupportedFormat_IsRefusedAndBestMatchIs1080p()
        {
            using var source = new VideoFrameGeneratorDevice();
            var device = new RemoteVideoSourceCaptureDevice(source);
            var before = device.CaptureFormat;

            Assert.Throws<ArgumentException>(() => device.CaptureFormat = new VideoCaptureFormat(123, 45, 30, VideoPixelFormat.RGB24));
            Assert.True(before.Equals(device.CaptureFormat));

            var best = device.SupportedCaptureFormats.GetBestMatchedFormat(1920, 1080, 30);
            Assert.Equal(1920u, best.FrameSize.Width);
            Assert.Equal(1080u, best.FrameSize.Height);
        }
    
        [Fact]
        public void BestMatchedFormat_PrefersClosestHeightThenWidthThenRate()
        {
            var formats = new List<IVideoCaptureFormat>
            {
                new VideoCaptureFormat(320, 240, 30, VideoPixelFormat.RGB24),
                new VideoCaptureFormat(1280, 720, 60, VideoPixelFormat.RGB24),
                new VideoCaptureFormat(1280, 720, 25, VideoPixelFormat.RGB24),
                new VideoCaptureFormat(960, 720, 30, VideoPixelFormat.RGB24),
            };

            var best = formats.GetBestMatchedFormat(1920, 1080, 30);

            Assert.Equal(1280u, best.FrameSize.Width);
            Assert.Equal(720u, best.FrameSize.Height);
            Assert.Equal(25f, best.FrameRate);
        }
    }
}
