using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autofac;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Controllers.Temperature;
using Torverex.Contracts.Internal.Engine;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Contracts.Internal.Threading;
using Torverex.Contracts.Providers;
using Torverex.Devices;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.Dmx;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;
using Xunit;

namespace Torverex.Tests.Devices
{
  /// <summary>
  /// The devices part as the core starts it: a container with 025's DevicesModule and, in place
  /// of the core's and the console's registrations, a system model and stand-ins; the devices
  /// manager resolved with the device handlers the module registers, and the ENet manager started
  /// through its observer on this machine's adapters (no controller present).
  /// </summary>
  [Collection("IoC")]
  public class DevicesModuleTests
  {
    private sealed class InlineTarget : ISynchronizationTarget
    {
      public void ExecuteSynchronized(Action action) => action();
    }

    private static T Stand<T>() => DevicesManagerTests.DefaultProxy.Create<T>();

    [Fact]
    public void TheDevicesManagerTakesEveryHandlerAndTheENetManagerStarts()
    {
      LogRepositories.Ensure("ENet.Management.ENetPort", "Torverex.NotificationCenter", "ENet.Management.UdpScheduler", "torverex", A.LFD.K(1023));
      var builder = new ContainerBuilder();
      builder.RegisterModule(new DevicesModule());
      builder.RegisterInstance(new SystemModel()).As<ISystemModel>();
      builder.RegisterInstance(new InlineTarget()).As<ISynchronizationTarget>();
      builder.RegisterInstance(DispatchProxy.Create<ISympholightConfigurationInternal, ENetManagerFilterTests.NamedConfiguration>());
      builder.RegisterInstance(Stand<IPlatformInformation>());
      builder.RegisterInstance(Stand<IShowFileManager>());
      builder.RegisterInstance(Stand<IEngineCoreInternal>());
      builder.RegisterInstance(Stand<IControllerTemperatureProvider>());
      builder.RegisterInstance(Stand<Torverex.Base.Utils.IDateTimeProvider>());
      builder.RegisterInstance(Stand<IPlatformFeatures>());
      builder.RegisterInstance(Stand<IPathHelper>());
      builder.RegisterInstance(Stand<IUserAuthorization>());
      using var container = builder.Build();

      var manager = Assert.IsType<A.DevicesManager>(container.Resolve<IDevicesManager>());
      Assert.Same(manager, container.Resolve<Torverex.Devices.DeviceManagement.IDevicesManagerInternal>());
      var handlers = container.Resolve<IEnumerable<Torverex.Devices.DeviceManagement.IDeviceHandler>>().ToList();
      Assert.Equal(11, handlers.Count);
      // each of them was handed to the manager when it was resolved
      Assert.All(handlers, handler => Assert.Throws<ArgumentException>(() => manager.RegisterAdapter(handler)));

      // what the console's lifetime manager resolves to get the ENet manager running
      Assert.IsType<ENetManagerObserver>(container.Resolve<IENetManagerObserver>());
      var enetManager = Assert.IsType<ENetManager>(container.Resolve<IENetManager>());
      try
      {
        Assert.NotNull(container.Resolve<IDmxInterfaceRepository>());
        Assert.Equal(0, manager.InterfacesCount);
      }
      finally
      {
        enetManager.Disable();
      }
    }
  }
}
