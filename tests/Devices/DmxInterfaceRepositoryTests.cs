using System;
using System.Collections.Generic;
using System.Reflection;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Configuration;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.Dmx;
using Torverex.Devices.Interfaces;
using Torverex.Devices.Interfaces.Dmx;
using Torverex.Devices.Interfaces.Protocols.ENet.Topology;
using Torverex.Devices.Interfaces.Rdm;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Structs;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.DesignTimeModel;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Xunit;

namespace Torverex.Tests.Devices
{
  /// <summary>
  /// 025's DMX interface repository (A.DmxInterfaceRepository) as the devices manager drives it: a
  /// DMX interface that a factory builds for a new managed device is put into the DMX interface
  /// map, and taken out again when the device goes.
  /// </summary>
  // the Sympl node types of the system model take their bus interface types and settings from the static IoC container that IoC tests rebuild and dispose
  [Collection("IoC")]
  public class DmxInterfaceRepositoryTests
  {
    /// <summary>Answers the members named in <see cref="Values"/>; defaults for the rest.</summary>
    public class Stub : DispatchProxy
    {
      public Dictionary<string, object> Values = new Dictionary<string, object>();

      public static T Create<T>(params (string name, object value)[] values)
      {
        T proxy = DispatchProxy.Create<T, Stub>();
        foreach (var (name, value) in values)
          ((Stub)(object)proxy).Values[name] = value;
        return proxy;
      }

      protected override object Invoke(MethodInfo targetMethod, object[] args)
      {
        if (Values.TryGetValue(targetMethod.Name, out object value))
          return value;
        return targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void) ? Activator.CreateInstance(targetMethod.ReturnType) : null;
      }
    }

    [Fact]
    public void DmxInterfaceOfANewManagedDeviceIsMappedAndUnmappedWhenItGoes()
    {
      var model = new SystemModel();
      var type = new SystemDeviceType("DmxNode", null, "Device", null, null, false, new IAttributeDescriptorBase[0]);
      model.RegisterControllerDeviceType(type);
      ISystemDevice device = model.Create(type, Guid.NewGuid());
      ILiveDevice liveDevice = Stub.Create<ILiveDevice>();
      IDmxInterface dmxInterface = Stub.Create<IDmxInterface>(("get_Device", device), ("get_LiveInterface", liveDevice));
      IManagedDevice managedDevice = Stub.Create<IManagedDevice>(("get_SystemDevice", device), ("get_LiveDevice", liveDevice));
      var factory = Stub.Create<IFunctionalInterfaceFactory<IDmxInterface>>(("CreateFunctionalInterface", dmxInterface));

      InterfacesSerialRepositoryTests.IManager manager = DispatchProxy.Create<InterfacesSerialRepositoryTests.IManager, InterfacesSerialRepositoryTests.Recorder>();
      var recorder = (InterfacesSerialRepositoryTests.Recorder)(object)manager;
      var map = new DmxInterfaceMap();
      // the repository's logger names its log repository through the hidden-string getter
      LogRepositories.Ensure(A.LFD.K(1023));
      using var rdmManager = new SympholightRdmManager(new RdmModelManager(new RdmDesignTimeModel(), new RdmRunTimeModel(null)), manager);
      using var repository = new A.DmxInterfaceRepository(model, manager, new FunctionalInterfaceProvider(), map, rdmManager);
      repository.RegisterInterfaceFactory(factory);
      var interfacesChanged = (EventHandler<ListChangedEventArgs<IManagedDevice>>)recorder.Handlers["IDevicesManager.InterfacesChanged"];

      interfacesChanged(manager, new ListChangedEventArgs<IManagedDevice>(null, new[] { managedDevice }, ListAction.Add));
      Assert.Same(dmxInterface, Assert.Single(repository.Interfaces));
      Assert.Same(dmxInterface, map.GetCurrentMapping()[device]);

      interfacesChanged(manager, new ListChangedEventArgs<IManagedDevice>(new[] { managedDevice }, null, ListAction.Delete));
      Assert.Empty(repository.Interfaces);
      Assert.Empty(map.GetCurrentMapping());
    }

    /// <summary>Makes a DMX interface for each device it is given.</summary>
    private sealed class DmxInterfaceFactory : IFunctionalInterfaceFactory<IDmxInterface>
    {
      public IDmxInterface CreateFunctionalInterface(ISystemDevice systemDevice, ILiveDevice liveDevice) =>
        Stub.Create<IDmxInterface>(("get_Device", systemDevice), ("get_LiveInterface", liveDevice));
    }

    [Fact]
    public void InterfacesListedWhileADeviceIsAddedStayTheSetTheyWereTakenFrom()
    {
      var model = new SystemModel();
      var type = new SystemDeviceType("DmxNode", null, "Device", null, null, false, new IAttributeDescriptorBase[0]);
      model.RegisterControllerDeviceType(type);
      IManagedDevice first = Stub.Create<IManagedDevice>(("get_SystemDevice", model.Create(type, Guid.NewGuid())), ("get_LiveDevice", Stub.Create<ILiveDevice>()));
      IManagedDevice second = Stub.Create<IManagedDevice>(("get_SystemDevice", model.Create(type, Guid.NewGuid())), ("get_LiveDevice", Stub.Create<ILiveDevice>()));
      InterfacesSerialRepositoryTests.IManager manager = DispatchProxy.Create<InterfacesSerialRepositoryTests.IManager, InterfacesSerialRepositoryTests.Recorder>();
      var recorder = (InterfacesSerialRepositoryTests.Recorder)(object)manager;
      LogRepositories.Ensure(A.LFD.K(1023));
      using var rdmManager = new SympholightRdmManager(new RdmModelManager(new RdmDesignTimeModel(), new RdmRunTimeModel(null)), manager);
      using var repository = new A.DmxInterfaceRepository(model, manager, new FunctionalInterfaceProvider(), new DmxInterfaceMap(), rdmManager);
      repository.RegisterInterfaceFactory(new DmxInterfaceFactory());
      var interfacesChanged = (EventHandler<ListChangedEventArgs<IManagedDevice>>)recorder.Handlers["IDevicesManager.InterfacesChanged"];
      interfacesChanged(manager, new ListChangedEventArgs<IManagedDevice>(null, new[] { first }, ListAction.Add));

      // The devices manager adds a device while a caller goes through the interfaces.
      var listed = new List<IDmxInterface>();
      foreach (IDmxInterface dmxInterface in repository.Interfaces)
      {
        listed.Add(dmxInterface);
        interfacesChanged(manager, new ListChangedEventArgs<IManagedDevice>(null, new[] { second }, ListAction.Add));
      }

      Assert.Same(first.SystemDevice, Assert.Single(listed).Device);
      Assert.Equal(2, new List<IDmxInterface>(repository.Interfaces).Count);
    }

    /// <summary>An RDM-capable DMX interface that sends nothing.</summary>
    private sealed class SilentRdmInterface : TorverexDmxRdmInterface, IDisposable
    {
      public SilentRdmInterface(ISystemDevice device, ILiveDevice liveInterface, SympholightRdmManager manager) : base(device, liveInterface, manager) { }
      public override RdmUniqueId UniqueId => new RdmUniqueId(0x453A, 1);
      public override void SetDefaultDmxData(byte[][] dmxData) { }
      public override bool ScheduleUpdate(byte[][] dmxData, byte[] startBytes, long outputTime, uint frameId, int[] portMapping) => true;
      public override void SendRdmRequest(RdmRequest request) { }
      public override void UpdateFromBusInterface(IAttributeAccessorBase attribute) { }
      protected override void OnDispose() { }
    }

    [Fact]
    public void EachRdmPortOfANewControllerCanBeSwitchedByControllerAndIndex()
    {
      var model = new SystemModel();
      model.RegisterControllerDeviceType(SymplNodeTypes.SymplDmx);
      ISystemDevice device = model.Create(SymplNodeTypes.SymplDmx, Guid.NewGuid());
      ILiveDevice liveDevice = Stub.Create<ILiveDevice>();
      IManagedDevice managedDevice = Stub.Create<IManagedDevice>(("get_SystemDevice", device), ("get_LiveDevice", liveDevice));
      InterfacesSerialRepositoryTests.IManager manager = DispatchProxy.Create<InterfacesSerialRepositoryTests.IManager, InterfacesSerialRepositoryTests.Recorder>();
      var recorder = (InterfacesSerialRepositoryTests.Recorder)(object)manager;
      LogRepositories.Ensure(A.LFD.K(1023));
      using var rdmManager = new SympholightRdmManager(new RdmModelManager(new RdmDesignTimeModel(), new RdmRunTimeModel(null)), manager);
      using var dmxInterface = new SilentRdmInterface(device, liveDevice, rdmManager);
      using var repository = new A.DmxInterfaceRepository(model, manager, new FunctionalInterfaceProvider(), new DmxInterfaceMap(), rdmManager);
      repository.RegisterInterfaceFactory(Stub.Create<IFunctionalInterfaceFactory<IDmxInterface>>(("CreateFunctionalInterface", dmxInterface)));
      var interfacesChanged = (EventHandler<ListChangedEventArgs<IManagedDevice>>)recorder.Handlers["IDevicesManager.InterfacesChanged"];

      interfacesChanged(manager, new ListChangedEventArgs<IManagedDevice>(null, new[] { managedDevice }, ListAction.Add));
      try
      {
        // both ports of the two-port node, each under its own controller and index
        Assert.True(rdmManager.ChangePortEnabledState(device.ID, 1, true));
        Assert.True(rdmManager.IsPortEnabled(device.ID, 1));
        Assert.False(rdmManager.IsPortEnabled(device.ID, 0));
        Assert.True(rdmManager.ChangePortEnabledState(device.ID, 1, false));
        Assert.True(rdmManager.ChangePortEnabledState(device.ID, 0, false));
        // the show observer switches a port by the token it builds from device and output index
        rdmManager.OnPortEnabledRdm(string.Format(Torverex.Devices.Resources.SporadicTokenFormat, device.ID, 0));
        Assert.True(rdmManager.IsPortEnabled(device.ID, 0));
        rdmManager.OnPortDisabledRdm(string.Format(Torverex.Devices.Resources.SporadicTokenFormat, device.ID, 0));
        Assert.False(rdmManager.IsPortEnabled(device.ID, 0));
        Assert.False(rdmManager.ChangePortEnabledState(Guid.NewGuid(), 0, true));
      }
      finally
      {
        interfacesChanged(manager, new ListChangedEventArgs<IManagedDevice>(new[] { managedDevice }, null, ListAction.Delete));
      }
    }
  }
}
