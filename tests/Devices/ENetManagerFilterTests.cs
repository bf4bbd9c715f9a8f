using System;
using System.Linq;
using System.Reflection;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Content;
using Torverex.Contracts.Internal.Controllers.Temperature;
using Torverex.Contracts.Internal.Engine;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Interfaces.RemoteControl;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Network;
using Xunit;
using Proxy = Torverex.Tests.Devices.DevicesManagerTests.DefaultProxy;

namespace Torverex.Tests.Devices
{
  /// <summary>
  /// The addresses the configuration disables for ENet (DevicesModule hands them to InterfaceFilter)
  /// get no ENet port when the manager is enabled.
  /// </summary>
  public class ENetManagerFilterTests
  {
    /// <summary>A configuration with a name and empty lists; every other member answers its default.</summary>
    public class NamedConfiguration : DispatchProxy
    {
      private readonly System.Collections.Generic.Dictionary<string, object> _lists = new System.Collections.Generic.Dictionary<string, object>();

      protected override object Invoke(MethodInfo targetMethod, object[] args)
      {
        if (targetMethod.Name == "get_Name")
        {
          return "test";
        }
        if (targetMethod.ReturnType.IsGenericType && targetMethod.ReturnType.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>))
        {
          if (!_lists.TryGetValue(targetMethod.Name, out object list))
          {
            _lists[targetMethod.Name] = list = Activator.CreateInstance(targetMethod.ReturnType);
          }
          return list;
        }
        return targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void) ? Activator.CreateInstance(targetMethod.ReturnType) : null;
      }
    }

    private sealed class InlineTarget : ISynchronizationTarget
    {
      public void ExecuteSynchronized(Action action) => action();
    }

    [Fact]
    public void FilteredAdaptersGetNoENetPort()
    {
      var configuration = DispatchProxy.Create<ISympholightConfigurationInternal, NamedConfiguration>();
      var devicesManager = new A.DevicesManager(new SystemModel(), new InlineTarget(), configuration);
      using var manager = new ENetManager(configuration, SympholightHardwareBase.Unknown, devicesManager,
        Proxy.Create<IShowFileManager>(), Proxy.Create<IRemoteInstanceManager>(), Proxy.Create<IEngineCoreInternal>(),
        Proxy.Create<IControllerTemperatureProvider>(), Proxy.Create<IDateTimeProvider>(), Proxy.Create<IPlatformFeatures>());

      manager.InterfaceFilter = NetworkInfo.Adapters.SelectMany(a => a.Ipv4Addresses).Select(a => a.address.ToString()).ToArray();
      manager.Enable();
      try
      {
        Assert.Empty(manager.LocalIPsWithEnet);
      }
      finally
      {
        manager.Disable();
      }
    }
  }
}
