using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Torverex.Contracts.Internal.Common;
using Torverex.Devices.Interfaces.Rdm;
using Torverex.Devices.Rdm.Logic;
using Torverex.Devices.Rdm.Logic.Args;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.DesignTimeModel;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Devices.Rdm.StateMachine;
using Torverex.Contracts.Internal.Rdm.Enum;
using Xunit;

namespace Torverex.Tests.Devices
{
  public class SympholightRdmManagerTests
  {
    /// <summary>One controller with one port on the stand-in RDM line, handed to a SympholightRdmManager.</summary>
    private sealed class Setup : IDisposable
    {
      public readonly RdmModelManager ModelManager;
      public readonly SympholightRdmManager Manager;
      public readonly RdmStandInController Controller;
      public readonly RdmPortDevice Port;

      public Setup(params RdmStandInResponder[] responders)
      {
        ModelManager = new RdmModelManager(new RdmDesignTimeModel(), new RdmRunTimeModel(null));
        Manager = new SympholightRdmManager(ModelManager, new A.DevicesManager(null, DevicesManagerTests.DefaultProxy.Create<Torverex.Contracts.Internal.Threading.ISynchronizationTarget>(), DevicesManagerTests.DefaultProxy.Create<Torverex.Contracts.Internal.ISympholightConfigurationInternal>()));
        Controller = new RdmStandInController(Guid.NewGuid(), new RdmManager(ModelManager), responders);
        Controller.RdmManager.AddController(Controller);
        Port = new RdmPortDevice(new RdmStateContext(), Controller, 0, 1);
        Controller.Port = Port;
        Controller.AddPort(Port);
        Assert.True(Manager.AddPortDevice($"{Controller.Guid}-0", Port));
      }

      public void Dispose()
      {
        Manager.Dispose();
        Port.Dispose();
        Controller.RdmManager.Dispose();
      }
    }

    private static bool WaitFor(Func<bool> condition, int milliseconds = 15000)
    {
      var sw = Stopwatch.StartNew();
      while (sw.ElapsedMilliseconds < milliseconds)
      {
        if (condition()) return true;
        Thread.Sleep(50);
      }
      return condition();
    }

    [Fact]
    public void EnabledPort_ForwardsDiscoveryEventsOfItsEngine()
    {
      using var setup = new Setup(new RdmStandInResponder(0x4A4C, 0x00000101));
      var events = new List<RdmDeviceDiscoveryEventArgs>();
      setup.Manager.RdmDeviceDiscoveryEvent += (s, e) => { lock (events) events.Add(e); };

      Assert.True(setup.Manager.ChangePortEnabledState(setup.Controller.Guid, 0, true));
      Assert.True(setup.Manager.IsPortEnabled(setup.Controller.Guid, 0));

      Assert.True(WaitFor(() => { lock (events) return events.Exists(e => e.EventType == RdmDeviceDiscoveryEventType.DiscoveryStarted); }));
    }

    [Fact]
    public void DisablingPort_RaisesRdmDisabledForThatPort()
    {
      using var setup = new Setup();
      setup.Port.Enable();
      ValueEventArgs<RdmModelElementId> disabled = null;
      setup.Manager.RdmDisabled += (s, e) => disabled = e;

      Assert.True(setup.Manager.ChangePortEnabledState(setup.Controller.Guid, 0, false));

      Assert.False(setup.Port.IsEnabled);
      Assert.NotNull(disabled);
      Assert.Equal(RdmModelElementTarget.Port, disabled.Value.TargetModelElement);
      Assert.Equal((byte?)0, disabled.Value.PortId);
      Assert.False(setup.Manager.ChangePortEnabledState(setup.Controller.Guid, 5, false));
    }

    [Fact]
    public void Clear_DisablesPortsAndRaisesRdmManagerCleared()
    {
      using var setup = new Setup();
      setup.Port.Enable();
      var cleared = 0;
      setup.Manager.RdmManagerCleared += (s, e) => cleared++;

      setup.Manager.Clear();

      Assert.Equal(1, cleared);
      Assert.False(setup.Port.IsEnabled);
      Assert.False(setup.Manager.IsPortEnabled(setup.Controller.Guid, 0));
    }
  }
}
