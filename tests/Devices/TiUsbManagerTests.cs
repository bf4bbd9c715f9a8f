using System;
using Torverex.Base;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Configuration;
using Torverex.Devices.Interfaces.Protocols.TiUsb.Management;
using Xunit;

namespace Torverex.Tests.Devices
{
  /// <summary>
  /// The USB driver service exists on Windows only: elsewhere the manager stays disabled and reports no unit.
  /// </summary>
  // the device types take their bus interface types from the IoC container
  [Collection("IoC")]
  public class TiUsbManagerTests
  {
    private sealed class InlineTarget : ISynchronizationTarget
    {
      public void ExecuteSynchronized(Action action) => action();
    }

    [Fact]
    public void WithoutTheDriverServiceEnableLeavesTheManagerDisabledAndReportsNoUnit()
    {
      LogRepositories.Ensure("Com", "Status");
      IoC.BootstrapApplication();
      try
      {
        var manager = new A.DevicesManager(new SystemModel(), new InlineTarget(), DevicesManagerTests.DefaultProxy.Create<ISympholightConfigurationInternal>());
        using var tiUsb = new TiUsbManager(manager, null);

        Assert.False(TiUsbManager.IsServiceAvailable());
        tiUsb.Enable(false);
        Assert.False(tiUsb.IsEnabled);
        Assert.Equal(0, manager.InterfacesCount);
        tiUsb.Disable();
        Assert.False(tiUsb.IsEnabled);
      }
      finally
      {
        IoC.Dispose();
      }
    }
  }
}
