using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Devices;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.EBus;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.DeviceManagement.Handlers;
using Torverex.Devices.Interfaces;
using Torverex.Devices.Interfaces.EBus;
using Torverex.Devices.Interfaces.EBus.Topology;
using Torverex.Devices.Interfaces.Protocols.ENet.Topology;
using Xunit;

namespace Torverex.Tests.Devices
{
  /// <summary>
  /// 025's EBusInterfaceRepository as DevicesModule joins it with the devices manager: an EBus
  /// master paired with its system device gets an EBus interface, and the stations that interface
  /// reports on a bus change become live EBus endpoints on the master's bus.
  /// </summary>
  // the Sympl node types of the system model take their bus interface types and settings from the static IoC container that IoC tests rebuild and dispose
  [Collection("IoC")]
  public class EBusInterfaceRepositoryTests
  {
    public class DefaultProxy : DispatchProxy
    {
      protected override object Invoke(MethodInfo targetMethod, object[] args)
        => targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void) ? Activator.CreateInstance(targetMethod.ReturnType) : null;
    }

    private sealed class InlineTarget : ISynchronizationTarget
    {
      public void ExecuteSynchronized(Action action) => action();
    }

    private sealed class MasterLiveDevice : LiveDevice<string>
    {
      public MasterLiveDevice(IDevicesManager owner, string identifier) : base(owner, LiveDeviceType.SerialPort)
      {
        Identifier = identifier;
        SetInterfaces(new[] { new LiveBusInterface(this, EBusMasterBusInterface.Type) });
      }
      public override bool IsOnline => true;
      public override bool IsAvailable => true;
      public override bool IsDeviceNotificationEnabled { get; set; }
      public override IDeviceConfiguration DeviceConfiguration { get; protected set; }
      public override void AssignSystemDevice(ISystemDevice systemDevice) { }
      public override void RemoveSystemDevice() { }
    }

    /// <summary>Pairs the one master live device with the one EBus node by a fixed address.</summary>
    private sealed class MasterHandler : AddressBasedInterfaceHandler<string>
    {
      public MasterHandler(IDevicesManagerInternal parent) : base(parent, new InlineTarget()) { }
      public override bool GetEmptyAddress(ISystemDevice systemDevice, out object emptyAddress) { emptyAddress = null; return false; }
      public override IAttributeAccessorBase GetAddressAttributeForSystemDevice(ISystemDevice systemDevice) => null;
      protected override bool GetAddressForSystemDevice(ISystemDevice systemDevice, out string address) { address = "master"; return true; }
      protected override bool SetAddressForSystemDevice(ISystemDevice systemDevice, string address) => false;
      protected override bool IsEmptyOrDefault(string address) => string.IsNullOrEmpty(address);
      protected override bool IsSystemDeviceTypeSupported(ISystemDeviceType type) => type == SymplNodeTypes.SymplEBus;
    }

    private sealed class ReportingEBusInterface : EBusInterface
    {
      public List<IEBusDeviceInfo> Stations = new List<IEBusDeviceInfo>();
      public ReportingEBusInterface(ISystemDevice device, ILiveDevice live) : base(device, live) { }
      public override void UpdateBusStatus() { }
      public override ReadOnlyCollection<IEBusDeviceInfo> GetConnectedDevices() => Stations.AsReadOnly();
      public override void WriteEBusData(bool ignoreProtection, params IEBusPnvData[] variables) { }
      public void ReportBusChanged() => OnBusChanged();
    }

    private sealed class Factory : IFunctionalInterfaceFactory<IEBusInterface>
    {
      public IEBusInterface CreateFunctionalInterface(ISystemDevice systemDevice, ILiveDevice liveDevice)
        => systemDevice.Type == SymplNodeTypes.SymplEBus ? new ReportingEBusInterface(systemDevice, liveDevice) : null;
    }

    [Fact]
    public void StationsReportedByAnEBusInterfaceBecomeEndpointsOnItsBus()
    {
      var inline = new InlineTarget();
      var configuration = DispatchProxy.Create<ISympholightConfigurationInternal, DefaultProxy>();
      var model = new SystemModel();
      model.RegisterControllerDeviceType(SymplNodeTypes.SymplEBus);
      ISystemDevice node = model.Create(SymplNodeTypes.SymplEBus, Guid.NewGuid());
      var manager = new A.DevicesManager(model, inline, configuration);
      IDevicesManagerInternal internalManager = manager;
      internalManager.RegisterDeviceHandler(new MasterHandler(manager));
      manager.RegisterAdapter(new EBusEndpointHandler(manager, inline));

      using var repository = new EBusInterfaceRepository(model, manager, new FunctionalInterfaceProvider(), inline, configuration);
      repository.RegisterInterfaceFactory(new Factory());
      manager.OnSystemDevicesResolved(new[] { node });
      var master = new MasterLiveDevice(manager, "master");
      manager.AddLiveDevice(master, SymplNodeTypes.SymplEBus);

      var ebus = Assert.IsType<ReportingEBusInterface>(Assert.Single(repository.Interfaces));
      // Raw type 1 is a Glasstouch T12; raw type 9 is no known panel and is left out.
      ebus.Stations.Add(new EBusDeviceInfo(3, 0x1234567890UL, 1, 1, 0, 0, EBusConnectionState.Ready));
      ebus.Stations.Add(new EBusDeviceInfo(4, 0x99UL, 9, 1, 0, 0, EBusConnectionState.Ready));
      ebus.ReportBusChanged();

      ILiveBusRole endpointRole = master.FindSoleInterface(EBusMasterBusInterface.Type).BusConnection.Bus.GetRole(EBusBus.EndpointRole);
      var endpoint = Assert.IsType<LiveEBusEndpoint>(Assert.Single(endpointRole.Devices).Device);
      Assert.Equal(0x1234567890UL, endpoint.Identifier);
      Assert.Same(EBusEndpointTypes.TorverexGlasstouchT12, endpoint.SystemDeviceType);
      Assert.Equal(1, manager.EndpointDevicesCount);

      // The station vanishes on the next bus change: its endpoint leaves the bus.
      ebus.Stations.Clear();
      ebus.ReportBusChanged();
      Assert.Empty(endpointRole.Devices);
    }
  }
}
