using Torverex.Contracts.Internal.UserAccess;
using Torverex.Contracts.UserAccess;
using Torverex.Sympholight.Scripting.Api;
using Xunit;

namespace Torverex.Tests.Scripting
{
  [Collection("ScriptHost")]
  public class ScriptFileDownloadTests
  {
    private readonly ScriptHostFixture _host;

    public ScriptFileDownloadTests(ScriptHostFixture host)
    {
      _host = host;
    }

    [Fact]
    public void ADownloadGoesIntoUserStorageUnderTheSourcesFileNameAsAScriptJob()
    {
      torverex.FileDownload.Create("file:///media/show%20one.mp4", UserLocation.UserStorage);

      (string Method, object[] Args) call = StandIn<IUserJobFactory>.Of(_host.UserJobFactory).Calls.Last(c => c.Method == nameof(IUserJobFactory.GetFileDownloadJob));
      Assert.Equal(new Uri("file:///media/show%20one.mp4"), call.Args[0]);
      Assert.Equal(Path.Combine(_host.UserStorageDirectory, "show one.mp4"), call.Args[1]);
      Assert.Equal(UserJobCreatorInternal.Script, call.Args[2]);
    }

    [Fact]
    public void AFileNameThatLeadsOutOfTheStorageFolderIsRefused()
    {
      Assert.Throws<ArgumentException>(() => torverex.FileDownload.Create("http://example.org/show.mp4", UserLocation.UserStorage, "../show.mp4"));
      Assert.Throws<ArgumentException>(() => torverex.FileDownload.Create(new Uri("http://example.org/show.mp4"), UserLocation.UserStorage, "/tmp/show.mp4"));
    }

    [Fact]
    public void ASourceWithoutFileOrFileNameIsRefused()
    {
      Assert.Throws<ArgumentException>(() => torverex.FileDownload.Create("http://example.org/show.mp4", UserLocation.UserStorage));
      Assert.Throws<ArgumentException>(() => torverex.FileDownload.Create("file:///media/folder", UserLocation.UserStorage));
      Assert.Throws<ArgumentException>(() => torverex.FileDownload.Create("file:///media/show.mp4", UserLocation.UserStorage, ""));
    }
  }
}
