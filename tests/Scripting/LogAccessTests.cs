using Autofac;
using log4net.Appender;
using log4net.Core;
using Torverex.Base;
using Torverex.Contracts.Internal.Logging;
using Torverex.Contracts.Logging;
using Torverex.Contracts.Internal.Threading;
using Torverex.Contracts.Providers;
using Xunit;

namespace Torverex.Tests.Scripting
{
  public class LogAccessTests
  {
    private sealed class ImmediateSynchronization : ISynchronizationTarget
    {
      public void ExecuteSynchronized(Action action)
      {
        action();
      }
    }

    [Fact]
    public void TheBaseModulesGiveOneLogWindowThatShowsWhatItsAppenderReceives()
    {
      var builder = new ContainerBuilder();
      builder.RegisterAssemblyModules(typeof(IoC).Assembly);
      builder.RegisterInstance(new ImmediateSynchronization()).As<ISynchronizationTarget>();
      using (var container = builder.Build())
      {
        var logWindow = container.Resolve<ILogAccessProvider>();
        Assert.Same(logWindow, container.Resolve<ILogAccessProviderInternal>());

        string message = "log window " + Guid.NewGuid();
        ((IAppender)logWindow).DoAppend(new LoggingEvent(typeof(LogAccessTests), log4net.LogManager.CreateRepository("LogAccessTests " + Guid.NewGuid()), "Test", Level.Warn, message, null));

        ILogEntry entry = null;
        for (int i = 0; i < 100 && entry == null; i++)
        {
          entry = logWindow.GetEvents().FirstOrDefault(e => e.Message == message);
          if (entry == null)
          {
            Thread.Sleep(20);
          }
        }
        Assert.NotNull(entry);
        Assert.True(logWindow.MaxLogEntriesCount > 0);
      }
    }
  }
}
