using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using Autofac;
using log4net;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.KeyValueStore;
using Torverex.Contracts.Internal.PublishSubscribe;
using Torverex.Contracts.Internal.TypeDefinitions;
using Torverex.Devices.Repository;
using Torverex.Sympholight.RedisKeyValueStore;
using Torverex.Tests.KeyValueStore;
using Xunit;

namespace Torverex.Tests.Devices
{
  using Controller = Torverex.Devices.Repository.Controller;

  /// <summary>
  /// The controller repository of part 025 over the key-value store of part 029, against the
  /// redis-server on 127.0.0.1:6379.
  /// </summary>
  public class ControllerRepositoryTests
  {
    private static IContainer Connect(Action<IContainer> beforeConnect = null)
    {
      // the devices' loggers name the repository that the program's logging set-up creates
      LogRepositories.Ensure("Logger");
      var builder = new ContainerBuilder();
      builder.RegisterModule<RedisKeyValueStoreModule>();
      var configuration = DispatchProxy.Create<ISympholightConfigurationInternal, RedisKeyValueStoreTests.DatabaseConfiguration>();
      builder.RegisterInstance(configuration).As<ISympholightConfigurationInternal>();
      builder.RegisterInstance(LogManager.GetLogger(typeof(ControllerRepositoryTests))).As<ILog>();
      builder.RegisterType<ControllerFactory>().As<IStoredObjectFactory<Controller>>().SingleInstance();
      builder.RegisterType<ControllerRepository>().SingleInstance();
      IContainer container = builder.Build();
      container.Resolve<IKeyValueStoreAccessor<string>>();
      container.Resolve<IStoredRepositoryAccessor>();
      container.Resolve<ISubscriptionObserver>();
      beforeConnect?.Invoke(container);
      Assert.True(container.Resolve<IDataStoreConnector>().Connect() & container.Resolve<IPublishSubscribeConnector>().Connect());
      return container;
    }

    [Fact]
    public void ControllerIsStoredWithItsPortsAndBuiltByAnotherInstance()
    {
      string identifier = "test" + Guid.NewGuid().ToString("N");
      // the other instance's repository follows the store from before the connection is made
      using IContainer reader = Connect(c => c.Resolve<ControllerRepository>());
      using IContainer writer = Connect();
      try
      {
        Controller controller = writer.Resolve<ControllerRepository>().Create(ControllerTypes.SymplDmxProController, identifier, out bool created);
        Assert.True(created);
        Assert.IsType<SymplDmxProController>(controller);
        writer.Resolve<ControllerRepository>().CommitPendingChanges();

        var store = writer.Resolve<IKeyValueStoreAccessor<string>>();
        string repository = writer.Resolve<ControllerRepository>().RepositoryIdentifier;
        var fields = store.GetAllFromHashSet("obj:" + repository + ":" + identifier).ToDictionary(x => x.Key, x => x.Value);
        writer.Resolve<ITypeAnalyzer>().GetType((char)fields[Controller.DefaultNamespace + ":" + Controller.PortLengthProperty + "7"][0],
          fields[Controller.DefaultNamespace + ":" + Controller.PortLengthProperty + "7"], 1, out object length);
        Assert.Equal(512L, length);
        Assert.False(fields.ContainsKey(Controller.DefaultNamespace + ":" + Controller.PortLengthProperty + "8"));

        Controller built = null;
        var watch = Stopwatch.StartNew();
        while (!reader.Resolve<ControllerRepository>().TryGet(identifier, out built) && watch.Elapsed < TimeSpan.FromSeconds(10))
        {
          Thread.Sleep(20);
        }
        Assert.IsType<SymplDmxProController>(built);
        Assert.Equal(8, built.PortCount);

        Assert.Null(writer.Resolve<ControllerRepository>().Create("nosuchcontroller", identifier + "x", out bool unknownCreated));
        Assert.False(unknownCreated);
      }
      finally
      {
        writer.Resolve<ControllerRepository>().Delete(identifier);
        writer.Resolve<ControllerRepository>().CommitPendingChanges();
      }
    }
  }
}
