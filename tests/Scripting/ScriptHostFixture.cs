using System.Reflection;
using Autofac;
using log4net;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Torverex.Base;
using Torverex.Base.Logging;
using Torverex.Contracts;
using Torverex.Contracts.Content;
using Torverex.Contracts.Devices;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Content;
using Torverex.Contracts.Internal.Threading;
using Torverex.Contracts.Internal.UserAccess;
using Torverex.Contracts.Providers;
using Torverex.Contracts.Rdm;
using Torverex.Contracts.UserAccess;
using Torverex.Sympholight.Scripting;
using Xunit;

namespace Torverex.Tests.Scripting
{
  /// <summary>
  /// The script host as the program joins it: the base modules (dongle protection, user storage),
  /// the licence module and the script module, whose locator is activated once per process (its
  /// services are static and write-once, like the <c>torverex</c> entry class built on them).
  /// Services of parts that do not build yet are inert stand-ins.
  /// </summary>
  public sealed class ScriptHostFixture : IDisposable
  {
    private static readonly Lazy<ScriptHostFixture> _shared = new Lazy<ScriptHostFixture>(() => new ScriptHostFixture(true));

    /// <summary>
    /// The locator's services are static and write-once, so there is one host per process; tests outside the
    /// collection (those that also need IoC) take it here.
    /// </summary>
    public static ScriptHostFixture Shared => _shared.Value;

    public ScriptHostFixture()
    {
      ScriptHostFixture shared = Shared;
      Container = shared.Container;
      UserStorageDirectory = shared.UserStorageDirectory;
      LogWindow = shared.LogWindow;
      UserJobFactory = shared.UserJobFactory;
      DmxMerger = shared.DmxMerger;
    }

    private ScriptHostFixture(bool build)
    {
      UserStorageDirectory = Path.Combine(Path.GetTempPath(), "torverex-scripting-user-storage");
      LogWindow = new MemoryEventAppender(100, new ImmediateSynchronization());

      var builder = new ContainerBuilder();
      builder.RegisterAssemblyModules(typeof(IoC).Assembly);
      builder.RegisterModule(new global::License.LicenseModule());
      builder.RegisterModule(new ScriptModule());
      builder.RegisterInstance(StandIn<ISympholightConfiguration>.Create(("UserStorageDirectory", UserStorageDirectory), ("Name", "script host")));
      builder.RegisterInstance(LogWindow).As<ILogAccessProvider>();
      builder.RegisterInstance(StandIn<IControllerInfos>.Create());
      builder.RegisterInstance(StandIn<IDevices>.Create());
      builder.RegisterInstance(StandIn<ILayoutContentProvider>.Create());
      builder.RegisterInstance(StandIn<IMediaLibraryProvider>.Create());
      builder.RegisterInstance(StandIn<IRuntimeContentProvider>.Create());
      builder.RegisterInstance(StandIn<ISystemInformation>.Create());
      builder.RegisterInstance(StandIn<IWorkflowRuntimeModelProvider>.Create());
      builder.RegisterInstance(StandIn<IRdm>.Create());
      builder.RegisterInstance(StandIn<IRdmCommandBuilder>.Create());
      // The DMX merger of the render engine over a system model with one DMX universe (bus).
      LogRepositories.Ensure(Torverex.OldRenderEngine.EngineStrings.Get(113));
      var systemModel = new Torverex.Devices.Configuration.SystemModel();
      DmxMerger = new Torverex.OldRenderEngine.Dmx.DmxUniverseMerger(systemModel);
      systemModel.Create(Torverex.Devices.Interfaces.Dmx.Topology.DmxBus.Type, UniverseId, -1, UniverseName);
      builder.RegisterInstance(DmxMerger).As<IDmxUniverseMerger>();
      builder.RegisterInstance(StandIn<IScripting>.Create());
      UserJobFactory = StandIn<IUserJobFactory>.Create();
      builder.RegisterInstance(UserJobFactory);
      builder.RegisterInstance(StandIn<IUserJobs>.Create());
      builder.RegisterInstance(StandIn<IMediaContentExchanger>.Create());
      builder.RegisterInstance(StandIn<IDesignTimeContentProvider>.Create());
      builder.RegisterInstance(StandIn<IDaliAccessProvider>.Create());
      Container = builder.Build();
      Container.Resolve<IScriptServiceLocator>();

      // The log window appender hangs under the "Log" repository, as LogConfiguration does it.
      var logger = (Hierarchy)(LogManager.GetAllRepositories().FirstOrDefault(r => r.Name == "Log") ?? LogManager.CreateRepository("Log"));
      logger.Root.Level = Level.Debug;
      logger.Root.AddAppender(LogWindow);
      logger.Configured = true;
    }

    public IContainer Container { get; }

    public const string UniverseName = "Universe 1";

    public static readonly Guid UniverseId = new Guid("0d3f5a3e-9c1b-4f55-8c43-1b2a7f6e0001");

    /// <summary>
    /// The merger that the script's DMX channels go to.
    /// </summary>
    public Torverex.OldRenderEngine.Dmx.DmxUniverseMerger DmxMerger { get; }

    public string UserStorageDirectory { get; }

    public MemoryEventAppender LogWindow { get; }

    /// <summary>
    /// Stands in for the program's job factory (010's UserJobsModule, see UserJobsTests) and records the jobs asked of it.
    /// </summary>
    public IUserJobFactory UserJobFactory { get; }

    /// <summary>
    /// The shared container lives as long as the process, like the static services it filled.
    /// </summary>
    public void Dispose()
    {
    }

    private sealed class ImmediateSynchronization : ISynchronizationTarget
    {
      public void ExecuteSynchronized(Action action)
      {
        action();
      }
    }
  }

  /// <summary>
  /// An inert service: properties answer the value named at creation or last set, arrays come
  /// back empty, anything else its default.
  /// </summary>
  public class StandIn<T> : DispatchProxy where T : class
  {
    private Dictionary<string, object> _values = new Dictionary<string, object>();

    public List<(string Method, object[] Args)> Calls { get; } = new List<(string, object[])>();

    public static StandIn<T> Of(T proxy)
    {
      return (StandIn<T>)(object)proxy;
    }

    public static T Create(params (string Name, object Value)[] values)
    {
      T proxy = DispatchProxy.Create<T, StandIn<T>>();
      ((StandIn<T>)(object)proxy)._values = values.ToDictionary(v => "get_" + v.Name, v => v.Value);
      return proxy;
    }

    protected override object Invoke(MethodInfo targetMethod, object[] args)
    {
      lock (Calls)
      {
        Calls.Add((targetMethod.Name, args));
      }
      if (targetMethod.Name.StartsWith("set_", StringComparison.Ordinal) && args.Length == 1)
      {
        _values["get_" + targetMethod.Name.Substring(4)] = args[0];
        return null;
      }
      if (_values.TryGetValue(targetMethod.Name, out object value))
      {
        return value;
      }
      Type type = targetMethod.ReturnType;
      if (type.IsArray)
      {
        return Array.CreateInstance(type.GetElementType(), 0);
      }
      return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
    }
  }

  [CollectionDefinition("ScriptHost")]
  public sealed class ScriptHostCollection : ICollectionFixture<ScriptHostFixture>
  {
  }
}
