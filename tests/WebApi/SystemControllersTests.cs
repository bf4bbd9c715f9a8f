using System;
using System.Diagnostics;
using System.Threading;
using log4net.Core;
using Microsoft.AspNetCore.Mvc;
using SympholightWebApi.Controllers;
using SympholightWebApi.ResponseCodes;
using Torverex.Base;
using Torverex.Base.Utils;
using Torverex.Contracts;
using Torverex.Contracts.Internal.Logging;
using Torverex.Contracts.Logging;
using Torverex.Contracts.Providers;
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Effects;
using Torverex.OldRenderEngine.Sequencer;
using Torverex.OldRenderEngine.Sequencer.Engine;
using Xunit;

namespace Torverex.Tests.WebApi
{
  /// <summary>
  /// Grand master, configuration, system information and logging routes (behind the licence
  /// gate), through the controllers over the services the program registers.
  /// </summary>
  [Collection("IoC")]
  public class SystemControllersTests
  {
    private sealed class InlineSynchronizationTarget : Torverex.Contracts.Internal.Threading.ISynchronizationTarget
    {
      public void ExecuteSynchronized(Action action)
      {
        action();
      }
    }

    [Fact]
    public void GrandMasterIsSetWithinItsRangeAndTheLogBufferIsCounted()
    {
      IoC.BootstrapApplication();
      try
      {
        var runtime = IoC.Get<RuntimeContent>();
        runtime.Register(new ShowInformationFactory(IoC.Get<IDateTimeProvider>()));
        runtime.Create(new DesignTimeContent("Show").CreateObject(ShowInformation.Type));
        var grandMaster = new GrandMasterController(new RuntimeContentProvider(runtime));

        Assert.Equal(99f, ((SympholightWebApi.Entities.GrandMaster)Assert.IsType<OkObjectResult>(grandMaster.Get().Result).Value).Opacity);
        var set = Assert.IsType<OkObjectResult>(grandMaster.Put(new SympholightWebApi.Entities.GrandMaster(40f)).Result);
        Assert.Equal(40f, ((SympholightWebApi.Entities.GrandMaster)set.Value).Opacity);
        Assert.IsType<ApiBadRequest>(grandMaster.Put(new SympholightWebApi.Entities.GrandMaster(101f)).Result);
        Assert.Equal(40f, ((SympholightWebApi.Entities.GrandMaster)Assert.IsType<OkObjectResult>(grandMaster.Get().Result).Value).Opacity);

        var configuration = Assert.IsType<OkObjectResult>(new ConfigurationController(IoC.Get<ISympholightConfiguration>()).Get().Result);
        Assert.NotNull(configuration.Value);

        // The log window's buffer (registered as the log access provider; the program's log
        // configuration attaches it as an appender) as the logging routes read it; entries are
        // appended in the background.
        var buffer = new Torverex.Base.Logging.MemoryEventAppender(1000, new InlineSynchronizationTarget());
        var appender = (log4net.Appender.IAppender)buffer;
        var repository = log4net.LogManager.CreateRepository("webapi-log-" + Guid.NewGuid().ToString("N"));
        appender.DoAppend(new LoggingEvent(typeof(SystemControllersTests), repository, "Core", Level.Error, "Output failed", null));
        appender.DoAppend(new LoggingEvent(typeof(SystemControllersTests), repository, "Core", Level.Info, "Show loaded", null));
        var logging = new LoggingController(buffer);
        var watch = Stopwatch.StartNew();
        SympholightWebApi.Entities.LogStats stats;
        while ((stats = (SympholightWebApi.Entities.LogStats)Assert.IsType<OkObjectResult>(logging.GetStats().Result).Value).TotalEntries < 2 && watch.Elapsed < TimeSpan.FromSeconds(5))
        {
          Thread.Sleep(20);
        }
        Assert.Equal(2, stats.TotalEntries);
        Assert.Equal(1, stats.ErrorEntries);
        var errors = (SympholightWebApi.Entities.LogEntry[])Assert.IsType<OkObjectResult>(logging.Get(new[] { LogSeverityFilter.Error }, 0, 0).Result).Value;
        Assert.Equal("Output failed", Assert.Single(errors).Message);
      }
      finally
      {
        IoC.Dispose();
      }
    }
  }
}
