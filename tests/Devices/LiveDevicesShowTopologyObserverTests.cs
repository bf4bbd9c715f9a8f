using System;
using Torverex.Base;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Devices;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Description;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.DeviceManagement.Handlers;
using Torverex.Devices.Interfaces.Protocols.ENet.Topology;
using Torverex.Devices.Interfaces.Serial.Topology;
using Torverex.VideoInput.Contracts.DeviceManagement;
using Xunit;

namespace Torverex.Tests.Devices
{
  /// <summary>
  /// The show's system devices reach the devices manager through LiveDevicesShowTopologyObserver, whose
  /// handlers match them with the live devices of the same address.
  /// </summary>
  // the device types take their bus interface types from the IoC container
  [Collection("IoC")]
  public class LiveDevicesShowTopologyObserverTests
  {
    private sealed class InlineTarget : ISynchronizationTarget
    {
      public void ExecuteSynchronized(Action action) => action();
    }

    private sealed class LiveSymplNode : LiveDevice<Guid>
    {
      public LiveSymplNode(IDevicesManager owner, Guid identifier) : base(owner, LiveDeviceType.ENet2Sympl) { Identifier = identifier; }
      public ISystemDevice Assigned { get; private set; }
      public override bool IsOnline => true;
      public override bool IsAvailable => true;
      public override bool IsDeviceNotificationEnabled { get; set; }
      public override IDeviceConfiguration DeviceConfiguration { get; protected set; }
      public override void AssignSystemDevice(ISystemDevice systemDevice) => Assigned = systemDevice;
      public override void RemoveSystemDevice() => Assigned = null;
    }

    /// <summary>
    /// A devices manager with the Sympl handler, and the activated observer that hands it the model's system devices.
    /// </summary>
    private static LiveDevicesShowTopologyObserver Observe(SystemModel model, out A.DevicesManager manager)
    {
      IoC.BootstrapApplication();
      var target = new InlineTarget();
      manager = new A.DevicesManager(model, target, DevicesManagerTests.DefaultProxy.Create<ISympholightConfigurationInternal>());
      manager.RegisterAdapter(new SymplInterfaceHandler(manager, target));
      var observer = new LiveDevicesShowTopologyObserver(model, manager,
        DevicesManagerTests.DefaultProxy.Create<IVideoSourceCaptureDeviceBusInterface>(),
        DevicesManagerTests.DefaultProxy.Create<IVideoSourceNetworkStreamBusInterface>());
      observer.Activate();
      return observer;
    }

    [Fact]
    public void SystemDeviceGivenTheAddressOfALiveNodeIsMatchedWithItAndReleasedOnDelete()
    {
      var model = new SystemModel();
      var observer = Observe(model, out var manager);
      Guid address = Guid.NewGuid();
      var live = new LiveSymplNode(manager, address);
      manager.AddLiveDevice(live, SymplNodeTypes.SymplDmx);
      try
      {
        ISystemDevice device = model.Create(SymplNodeTypes.SymplDmx, Guid.NewGuid());
        Assert.Null(live.Assigned);

        device.FindSoleInterface(SymplBusInterface.Type).SetAttributeValue(SymplBusInterface.AttributeUniqueId, address);
        Assert.Same(device, live.Assigned);
        Assert.Same(live, manager.GetManagedDevice(device)?.LiveDevice);

        model.Delete(device);
        Assert.Null(live.Assigned);
        Assert.Null(manager.GetManagedDevice(device));
      }
      finally
      {
        observer.Deactivate();
        IoC.Dispose();
      }
    }

    [Fact]
    public void OfTwoSystemDevicesWithTheAddressOfALiveNodeTheOneLeftTakesTheNodeWhenTheOtherIsDeleted()
    {
      var model = new SystemModel();
      var observer = Observe(model, out var manager);
      Guid address = Guid.NewGuid();
      var live = new LiveSymplNode(manager, address);
      manager.AddLiveDevice(live, SymplNodeTypes.SymplDmx);
      try
      {
        ISystemDevice first = model.Create(SymplNodeTypes.SymplDmx, Guid.NewGuid());
        first.FindSoleInterface(SymplBusInterface.Type).SetAttributeValue(SymplBusInterface.AttributeUniqueId, address);
        ISystemDevice second = model.Create(SymplNodeTypes.SymplDmx, Guid.NewGuid());
        second.FindSoleInterface(SymplBusInterface.Type).SetAttributeValue(SymplBusInterface.AttributeUniqueId, address);
        Assert.Same(first, live.Assigned);

        model.Delete(first);

        Assert.Same(second, live.Assigned);
        Assert.Same(second, manager.LookupInterface(live)?.SystemDevice);
      }
      finally
      {
        observer.Deactivate();
        IoC.Dispose();
      }
    }

    [Fact]
    public void ANodeTakenOutOfTheShowAndPutBackKeepsItsBusConnection()
    {
      var model = new SystemModel();
      var observer = Observe(model, out var manager);
      try
      {
        var live = new LiveSymplNode(manager, Guid.NewGuid());
        manager.AddLiveDevice(live, SymplNodeTypes.SymplSerial);
        var node = (ManagedDevice)manager.LookupInterface(live);
        node.AddToShow(Guid.NewGuid());
        IBusRole master = model.Create(SerialRs485Bus.Type).GetRole(SerialRs485Bus.MasterRole);
        node.SystemDevice.FindSoleInterface(SerialRs485MasterBusInterface.Type).BusConnection = master;

        node.RemoveFromShow();
        Assert.Null(node.SystemDevice);
        node.AddToShow(Guid.NewGuid());

        Assert.Same(master, node.SystemDevice.FindSoleInterface(SerialRs485MasterBusInterface.Type).BusConnection);
      }
      finally
      {
        observer.Deactivate();
        IoC.Dispose();
      }
    }
  }
}
