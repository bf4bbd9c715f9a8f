using Torverex.Contracts.Logging;
using Torverex.Contracts.UserAccess;
using Torverex.Sympholight.Scripting.Api;
using Xunit;

namespace Torverex.Tests.Scripting
{
  [Collection("ScriptHost")]
  public class ScriptApiTests
  {
    private readonly ScriptHostFixture _host;

    public ScriptApiTests(ScriptHostFixture host)
    {
      _host = host;
    }

    [Fact]
    public void WithoutDongleTheContentLicensedApisRefuseAndTheBaseApisAnswer()
    {
      // The media library, mutex groups and sequences need the content management tier.
      Assert.Throws<AccessViolationException>(() => torverex.MediaLibrary.Items);
      Assert.Throws<AccessViolationException>(() => torverex.MutexGroups.GetMutexGroups());
      Assert.Throws<AccessViolationException>(() => torverex.Sequences.Count);
      // The configuration getters are base features of the scripting interface.
      Assert.Equal(_host.UserStorageDirectory, torverex.Configuration.UserStorageDirectory);
    }

    [Fact]
    public void ScriptLogLinesReachTheProgramsLogWindow()
    {
      string message = "script line " + Guid.NewGuid();
      torverex.Logging.Warn(message);

      // The log window takes its lines on the thread pool, which a loaded machine may serve late.
      ILogEntry entry = null;
      for (DateTime deadline = DateTime.UtcNow.AddSeconds(10); entry == null && DateTime.UtcNow < deadline;)
      {
        entry = torverex.Logging.GetLogsBySeverity(LogSeverityFilter.Warn).FirstOrDefault(e => e.Message == message);
        if (entry == null)
        {
          Thread.Sleep(20);
        }
      }
      Assert.NotNull(entry);
      Assert.Equal(LogSeverity.Warn, entry.Severity);
      Assert.DoesNotContain(torverex.Logging.GetLogsBySeverity(LogSeverityFilter.Error), e => e.Message == message);
    }

    [Fact]
    public void UserStorageAnswersTheConfiguredDirectory()
    {
      Assert.Equal(_host.UserStorageDirectory, torverex.UserStorage.GetPath(UserLocation.UserStorage));
    }
  }
}
