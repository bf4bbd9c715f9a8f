using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Autofac;
using Microsoft.AspNetCore.Mvc;
using SympholightWebApi.Controllers;
using SympholightWebApi.Entities.MediaLibrary;
using SympholightWebApi.ResponseCodes;
using Torverex.Content;
using Torverex.Content.MediaLibrary;
using Torverex.Contracts;
using Torverex.Contracts.Content;
using Torverex.Contracts.Content.Effects;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Content;
using Torverex.Contracts.Internal.Threading;
using Torverex.Contracts.Internal.UserAccess;
using Torverex.Contracts.Providers;
using Torverex.Contracts.UserAccess;
using Torverex.Tests.Content;
using Torverex.Tests.Scripting;
using Xunit;

namespace Torverex.Tests.WebApi
{
  /// <summary>
  /// The media library routes (behind the licence gate) through the controller over the content
  /// module's media library, design-time content and user jobs, on a temporary data root.
  /// </summary>
  // applying/resetting content changes clears MediaContentExchanger's static cloned model that ContentProviderTests exchanges in
  [Collection("IoC")]
  public class MediaLibraryControllerTests : IDisposable
  {
    private readonly string _root = Path.Combine(Path.GetTempPath(), "webapi-media-" + Guid.NewGuid().ToString("N"));
    private readonly IContainer _container;

    public MediaLibraryControllerTests()
    {
      _container = ContentModuleTests.CreateContainer(_root);
    }

    public void Dispose()
    {
      _container.Dispose();
      Directory.Delete(_root, true);
    }

    [Fact]
    public void ItemsAreListedCheckedAndRemovedAndAVideoImportBecomesAJob()
    {
      string png = Path.Combine(_root, "wash.png");
      using (var bitmap = new Bitmap(4, 4, PixelFormat.Format32bppArgb))
      {
        bitmap.Save(png, ImageFormat.Png);
      }
      var media = _container.Resolve<MediaManager>();
      var item = media.Add(media, "wash", png, media.CreatePath("Images", MediaFileType.Image), MediaTopologyType.File, MediaFileType.Image);
      var controller = new MediaLibraryController(_container.Resolve<IMediaLibraryProvider>(), _container.Resolve<IDesignTimeContentProvider>(),
        _container.Resolve<IUserJobs>(), _container.Resolve<IUserStorage>());

      var flat = ((System.Collections.Generic.IEnumerable<SympholightWebApi.Entities.MediaLibrary.MediaLibraryItem>)Assert.IsType<OkObjectResult>(controller.GetAll("flat").Result).Value).ToArray();
      Assert.Equal(item.Id, Assert.Single(flat, i => i.DisplayName == "wash").Identifier);
      Assert.False(((SympholightWebApi.Entities.IsItemInUseResult)Assert.IsType<OkObjectResult>(controller.IsItemInUse(item.Id).Result).Value).IsItemInUse);
      Assert.IsType<ApiBadRequest>(controller.IsItemInUse(Guid.Empty).Result);
      Assert.IsType<OkResult>(controller.Remove(item.Id));
      Assert.IsType<ApiNotFound>(controller.Remove(item.Id));

      // A video import: a missing source is refused; an existing one starts a job that the job
      // routes list and cancel.
      Assert.IsType<ApiNotFound>(controller.ImportVideo(new ImportVideoArguments { Name = "clip", SourceFilename = "missing.mp4", Source = UserLocation.UserStorage, MediaLibraryFolder = "Videos" }).Result);
      Assert.True(System.Runtime.InteropServices.NativeLibrary.TryLoad("libvideo_sympholight.so", typeof(MediaManager).Assembly, null, out _), "libvideo_sympholight.so is not on the library path (stubs/VideoLibraryNative)");
      File.WriteAllText(Path.Combine(_root, "clip.mp4"), "not a video");
      // The source is named relative to its location; a full path is refused.
      Assert.IsType<ApiBadRequest>(controller.ImportVideo(new ImportVideoArguments { Name = "clip", SourceFilename = Path.Combine(_root, "clip.mp4"), Source = UserLocation.UserStorage, MediaLibraryFolder = "Videos" }).Result);
      var started = (SympholightWebApi.Entities.ImportVideoJob)Assert.IsType<OkObjectResult>(controller.ImportVideo(new ImportVideoArguments { Name = "clip", SourceFilename = "clip.mp4", Source = UserLocation.UserStorage, MediaLibraryFolder = "Videos" }).Result).Value;
      var jobs = (SympholightWebApi.Entities.ImportVideoJob[])Assert.IsType<OkObjectResult>(controller.GetAllImportVideoJobs().Result).Value;
      Assert.Equal(started.JobId, Assert.Single(jobs).JobId);
      Assert.IsType<OkObjectResult>(controller.GetImportVideoJob(started.JobId).Result);
      Assert.IsType<OkResult>(controller.CancelImportVideoJob(started.JobId));
      Assert.IsType<ApiNotFound>(controller.CancelImportVideoJob(started.JobId + 100));
    }

    [Fact]
    public void EffectsOfTheShowAreListedAndAnExchangeNeedsAKnownEffect()
    {
      var controller = new ContentManagementController(_container.Resolve<IDesignTimeContentProvider>(), StandIn<ILayoutContentProvider>.Create(),
        _container.Resolve<IMediaContentExchanger>(), _container.Resolve<IMediaLibraryProvider>());

      Assert.Empty((System.Collections.Generic.IEnumerable<IEffect>)Assert.IsType<OkObjectResult>(controller.GetEffects().Result).Value);
      Assert.Empty((System.Collections.Generic.IEnumerable<IVideoEffect>)Assert.IsType<OkObjectResult>(controller.GetVideoEffects().Result).Value);
      Assert.IsType<ApiBadRequest>(controller.ExchangeMediaContent(Guid.Empty, new SympholightWebApi.Entities.ExchangeMediumArguments { MediaLibraryId = Guid.NewGuid() }));
      Assert.IsType<ApiNotFound>(controller.ExchangeImageContent(Guid.NewGuid(), new SympholightWebApi.Entities.ExchangeMediumArguments { MediaLibraryId = Guid.NewGuid() }));
      Assert.IsType<OkResult>(controller.ApplyContentChanges());
      Assert.IsType<OkResult>(controller.ResetContentChanges());
    }
  }
}
