using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Autofac;
using Torverex.Content;
using Torverex.Content.MediaLibrary;
using Torverex.Contracts;
using Torverex.Contracts.Content;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Content;
using Torverex.Contracts.Internal.Threading;
using Torverex.Contracts.Internal.UserAccess;
using Torverex.Contracts.Providers;
using Torverex.Contracts.UserAccess;
using Torverex.Tests.Scripting;
using Xunit;

namespace Torverex.Tests.Content
{
    /// <summary>
    /// The content services as the program's container joins them: the base modules (user storage,
    /// user jobs) and the content model module over a media library in a temporary folder.
    /// </summary>
    public class ContentModuleTests : IDisposable
    {
        private sealed class InlineSynchronizationTarget : ISynchronizationTarget
        {
            public void ExecuteSynchronized(Action action)
            {
                action();
            }
        }

        private sealed class TemporaryPaths : IPathHelper
        {
            public TemporaryPaths(string root)
            {
                CommonRootDirectory = SettingsRootDirectory = DataRootDirectory = root;
            }

            public string CommonRootDirectory { get; }

            public string SettingsRootDirectory { get; }

            public string DataRootDirectory { get; }

            public string GetPath(RootPathKind root, VersionedPath versionedPath, params string[] pathNodes)
            {
                return Path.Combine(new[] { DataRootDirectory }.Concat(pathNodes).ToArray());
            }

            public string[] GetAllVersionedPaths(RootPathKind root, params string[] pathNodes)
            {
                return new[] { GetPath(root, VersionedPath.None, pathNodes) };
            }

            public void UpdateSettingsFile(params string[] pathNodes)
            {
            }

            public void ClearFolder(string folderName)
            {
            }
        }

        private readonly string _root = Path.Combine(Path.GetTempPath(), "torverex-content-module-" + Guid.NewGuid().ToString("N"));
        private readonly IContainer _container;

        public ContentModuleTests()
        {
            _container = CreateContainer(_root);
        }

        /// <summary>
        /// The base modules and the content model module over a media library in <paramref name="root"/>
        /// (created here), as the program's container joins them.
        /// </summary>
        internal static IContainer CreateContainer(string root)
        {
            ContentTestSetup.Prepare();
            Directory.CreateDirectory(root);
            var builder = new ContainerBuilder();
            builder.RegisterAssemblyModules(typeof(Torverex.Base.IoC).Assembly);
            builder.RegisterModule(new ContentModelModule());
            builder.RegisterInstance(new TemporaryPaths(root)).As<IPathHelper>();
            builder.RegisterInstance(StandIn<IPlatformFeatures>.Create());
            builder.RegisterInstance(new InlineSynchronizationTarget()).As<ISynchronizationTarget>();
            builder.RegisterInstance(StandIn<ISympholightConfiguration>.Create(("UserStorageDirectory", root)));
            return builder.Build();
        }

        public void Dispose()
        {
            _container.Dispose();
            Directory.Delete(_root, true);
        }

        [Fact]
        public void MediaLibraryProviderListsAndRemovesTheLibrarysItemsAndBuildsVideoImportsForTheJobFactory()
        {
            string png = Path.Combine(_root, "wash.png");
            using (var bitmap = new Bitmap(4, 4, PixelFormat.Format32bppArgb))
            {
                bitmap.Save(png, ImageFormat.Png);
            }

            var media = _container.Resolve<MediaManager>();
            Guid folder = media.CreatePath("Images", MediaFileType.Image);
            var item = media.Add(media, "wash", png, folder, MediaTopologyType.File, MediaFileType.Image);
            var provider = _container.Resolve<IMediaLibraryProvider>();
            Assert.NotNull(_container.Resolve<IDesignTimeContentProvider>());
            Assert.NotNull(_container.Resolve<IMediaContentExchanger>());

            Assert.Equal(new[] { item.Id }, provider.Items.Select(i => i.Id));
            Assert.True(provider.Contains(item.Id));
            Assert.StartsWith(Path.Combine(_root, "MediaLibrary"), ((IMediaLibraryImageItemInternal)provider.Items[0]).TranscodedFilePath);

            provider.Remove(item.Id);
            Assert.False(provider.Contains(item.Id));
            Assert.Empty(provider.Items);

            var factory = _container.Resolve<IUserJobFactory>();
            var error = Assert.Throws<ArgumentException>(() => factory.GetImportVideoJob("clip", "missing.mp4", UserLocation.UserStorage, "Videos", null, UserJobCreatorInternal.Api));
            Assert.Contains("missing.mp4", error.Message);
        }
        [Fact]
        public void AVideoImportThatTheVideoLibraryCannotOpenFailsItsJob()
        {
            // Without the video library (stubs/VideoLibraryNative) the encoder thread would end the process.
            Assert.True(System.Runtime.InteropServices.NativeLibrary.TryLoad("libvideo_sympholight.so", typeof(MediaManager).Assembly, null, out _), "libvideo_sympholight.so is not on the library path (stubs/VideoLibraryNative)");
            File.WriteAllText(Path.Combine(_root, "clip.mp4"), "not a video");
            var failed = new System.Threading.ManualResetEventSlim();
            string failure = null;

            IImportVideoJob job = _container.Resolve<IUserJobFactory>().GetImportVideoJob("clip", "clip.mp4", UserLocation.UserStorage, "Videos", null, UserJobCreatorInternal.Api);
            job.OnFailed((j, message) => { failure = message; failed.Set(); });
            job.Start();

            Assert.True(failed.Wait(TimeSpan.FromSeconds(20)));
            Assert.Equal(UserJobStatus.Error, job.Status);
            Assert.False(string.IsNullOrEmpty(failure));
            Assert.Empty(_container.Resolve<IMediaLibraryProvider>().Items.OfType<IMediaLibraryVideoItem>());
        }
    }
}
