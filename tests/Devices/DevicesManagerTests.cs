using System;
using System.Collections.Generic;
using System.Reflection;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.Devices;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Configuration;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.DeviceManagement.Handlers;
using Xunit;

namespace Torverex.Tests.Devices
{
  public class DevicesManagerTests
  {
    /// <summary>Answers every interface member with its default value.</summary>
    public class DefaultProxy : DispatchProxy
    {
      public static T Create<T>() => DispatchProxy.Create<T, DefaultProxy>();

      protected override object Invoke(MethodInfo targetMethod, object[] args)
        => targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void) ? Activator.CreateInstance(targetMethod.ReturnType) : null;
    }

    internal sealed class InlineTarget : ISynchronizationTarget
    {
      public void ExecuteSynchronized(Action action) => action();
    }

    private sealed class NamedLiveDevice : LiveDevice<string>
    {
      public NamedLiveDevice(IDevicesManager owner, string identifier) : base(owner, LiveDeviceType.SerialPort) { Identifier = identifier; }
      public override bool IsOnline => true;
      public override bool IsAvailable => true;
      public override bool IsDeviceNotificationEnabled { get; set; }
      public override IDeviceConfiguration DeviceConfiguration { get; protected set; }
      public override void AssignSystemDevice(ISystemDevice systemDevice) { }
      public override void RemoveSystemDevice() { }
      public void Rename(string oldName, string newName) => OnDeviceNameChanged(new ValueChangedEventArgs<string>(oldName, newName));
    }

    private sealed class NameHandler : AddressBasedInterfaceHandler<string>
    {
      private readonly ISystemDeviceType _supported;
      public NameHandler(IDevicesManagerInternal parent, ISystemDeviceType supported) : base(parent, new InlineTarget()) { _supported = supported; }
      public override bool GetEmptyAddress(ISystemDevice systemDevice, out object emptyAddress) { emptyAddress = null; return false; }
      public override IAttributeAccessorBase GetAddressAttributeForSystemDevice(ISystemDevice systemDevice) => null;
      protected override bool GetAddressForSystemDevice(ISystemDevice systemDevice, out string address) { address = null; return false; }
      protected override bool SetAddressForSystemDevice(ISystemDevice systemDevice, string address) => false;
      protected override bool IsEmptyOrDefault(string address) => string.IsNullOrEmpty(address);
      protected override bool IsSystemDeviceTypeSupported(ISystemDeviceType type) => type == _supported;
    }

    private static A.DevicesManager NewManager()
      => new A.DevicesManager(null, new InlineTarget(), DefaultProxy.Create<ISympholightConfigurationInternal>());

    [Fact]
    public void LiveDeviceFoundByHandlerBecomesManagedInterface()
    {
      var manager = NewManager();
      IDevicesManagerInternal internalManager = manager;
      var type = DefaultProxy.Create<ISystemDeviceType>();
      internalManager.RegisterDeviceHandler(new NameHandler(manager, type));
      var added = new List<IManagedDeviceInternal>();
      internalManager.InterfacesChanged += (s, e) => { if (e.NewItems != null) added.AddRange(e.NewItems); };

      var live = new NamedLiveDevice(manager, "port-1");
      manager.AddLiveDevice(live, type);

      Assert.Equal(1, manager.InterfacesCount);
      var managed = Assert.Single(added);
      Assert.Same(live, managed.LiveDevice);
      Assert.Same(managed, internalManager.GetManagedInterface(live));

      manager.RemoveLiveDevice(live);
      Assert.Equal(0, manager.InterfacesCount);
      Assert.Null(internalManager.GetManagedInterface(live));
    }

    [Fact]
    public void LiveDeviceOfUnsupportedTypeIsNotManaged()
    {
      var manager = NewManager();
      IDevicesManagerInternal internalManager = manager;
      internalManager.RegisterDeviceHandler(new NameHandler(manager, DefaultProxy.Create<ISystemDeviceType>()));

      manager.AddLiveDevice(new NamedLiveDevice(manager, "port-2"), DefaultProxy.Create<ISystemDeviceType>());

      Assert.Equal(0, manager.InterfacesCount);
    }

    [Fact]
    public void HardwareRenameIsFollowedOnlyByADisplayNameThatWasTheHardwareName()
    {
      var model = new SystemModel();
      var type = new SystemDeviceType("Generic", "Generic", "Node", "Node", null, false, new IAttributeDescriptorBase[0]);
      var live = new NamedLiveDevice(null, "port-3");
      var tracking = new ManagedDevice(DefaultProxy.Create<IDevicesManagerInternal>(), model.Create(type, Guid.NewGuid()), new InlineTarget()) { LiveDevice = live };
      var custom = new ManagedDevice(DefaultProxy.Create<IDevicesManagerInternal>(), model.Create(type, Guid.NewGuid()), new InlineTarget()) { LiveDevice = live };
      tracking.SystemDevice.Name = live.Name;
      custom.SystemDevice.Name = "Custom";

      live.Rename(live.Name, "Hardware");

      Assert.Equal("Hardware", tracking.DisplayName);
      Assert.Equal("Custom", custom.DisplayName);
    }
  }
}
