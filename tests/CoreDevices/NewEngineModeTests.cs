using System;
using System.Linq;
using System.Reflection;
using Autofac;
using SympholightCore;
using Torverex.Base.Logging;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.Devices;
using Torverex.Contracts.Internal.KeyValueStore;
using Torverex.Contracts.Internal.TypeDefinitions;
using Torverex.Sympholight.Engine.Management;
using Torverex.Sympholight.RedisKeyValueStore;
using Torverex.Tests.KeyValueStore;
using Xunit;

namespace Torverex.Tests.CoreDevices
{
  /// <summary>
  /// New-engine mode: DistributedLightingSystem resolved from the modules the core loads (its
  /// logger included), connecting to the key-value store once the database reports Running and
  /// pushing a live render engine's configuration into it (redis-server on 127.0.0.1:6379).
  /// Starting redis-server itself is RedisServiceTests' job.
  /// </summary>
  public class NewEngineModeTests
  {
    /// <summary>
    /// Reports Running on start and Stopped on stop, as RedisManagement does after redis-server.
    /// </summary>
    private sealed class RunningDatabase : IDatabaseManagement
    {
      public event EventHandler<ValueEventArgs<ServiceStatus>> ServiceStatusChanged;

      public bool StartDatabase()
      {
        ServiceStatusChanged?.Invoke(this, new ValueEventArgs<ServiceStatus>(ServiceStatus.Running));
        return true;
      }

      public bool StopDatabase()
      {
        ServiceStatusChanged?.Invoke(this, new ValueEventArgs<ServiceStatus>(ServiceStatus.Stopped));
        return true;
      }
    }

    private sealed class LiveEngine : ILiveEngineENetInterface
    {
      public IEngineInstanceId EngineId { get; } = new EngineInstanceId(Guid.NewGuid().ToString("N"));

      public IDeviceConfiguration Configuration => null;
    }

    [Fact]
    public void StartedDatabaseIsConnectedAndALiveEngineConfigurationIsPushed()
    {
      var builder = new ContainerBuilder();
      builder.RegisterModule<LogInjectionModule>();
      builder.RegisterModule<RedisKeyValueStoreModule>();
      builder.RegisterModule<EngineManagementModule>();
      builder.RegisterInstance(DispatchProxy.Create<ISympholightConfigurationInternal, RedisKeyValueStoreTests.DatabaseConfiguration>()).As<ISympholightConfigurationInternal>();
      builder.RegisterType<RunningDatabase>().As<IDatabaseManagement>().SingleInstance();
      builder.RegisterType<RepositoryContainer>().As<IRepositoryContainer>().SingleInstance();
      builder.RegisterType<DistributedLightingSystem>().As<IDistributedLightingSystem>().SingleInstance();
      using IContainer container = builder.Build();

      var system = container.Resolve<IDistributedLightingSystem>();
      Assert.True(system.StartDatabase());
      Assert.True(container.Resolve<IDataStoreConnector>().IsDataStoreClientConnected);
      // The render engine's host program is not here: its service is not installed.
      Assert.False(system.StartRenderEngine());

      var engine = new LiveEngine();
      system.AddLiveRenderEngine(engine);
      IEngineConfiguration configuration = system.GetEngineConfiguration(engine.EngineId);
      Assert.Contains(engine.EngineId, system.EngineInstances);
      configuration.SetProperty(EngineConfigurationProperties.InstanceNamePropertyIdentifier, "Engine A");

      var stored = container.Resolve<IStoredConfigurationAccessor>().GetInstanceProperties(engine.EngineId)
                            .ToDictionary(p => p.Key, p => p.Value);
      Assert.True(stored.ContainsKey(EngineConfigurationProperties.InstanceNamePropertyIdentifier));
      Assert.True(system.StopDatabase());
      Assert.False(container.Resolve<IDataStoreConnector>().IsDataStoreClientConnected);
    }
  }
}
