/*
 * Creates live devices for MODBUS/TCP controllers and routes configuration changes to their TCP
 * interfaces. A created system device qualifies when it has a supported TCP type, is not yet in
 * _interfaces and has a MODBUS TCP bus interface. Each such device gets a LiveModbusTcpInterface
 * identified by its configured IP and port, registered as a virtual live device. Attribute changes
 * on the TCP bus interface reach the matching ModbusTcpInterface, and removing an interface
 * removes its live device from the manager.
 */
namespace Torverex.Devices.Interfaces.Modbus
{
  using System.Collections.Generic;
  using System.Net;

  using Torverex.Contracts.Internal.Devices;
  using Torverex.Devices.Contracts.Internal.Configuration;
  using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
  using Torverex.Devices.Contracts.Internal.DeviceManagement;
  using Torverex.Devices.Contracts.Internal.Interfaces;
  using Torverex.Devices.Contracts.Internal.Interfaces.Modbus;
  using Torverex.Devices.DeviceManagement;
  using Torverex.Devices.Interfaces.Modbus.Topology;

  internal sealed class ModbusTcpInterfaceRepository : FunctionalInterfaceRepository<IModbusTcpInterface>, IModbusTcpInterfaceRepository
  {
    private readonly IDevicesManager _devicesManager;

    public ModbusTcpInterfaceRepository(ISystemModel systemModel, IDevicesManager devicesManager,
      FunctionalInterfaceProvider functionalInterfaceProvider)
      : base(systemModel, devicesManager, functionalInterfaceProvider)
    {
      this._devicesManager = devicesManager;
    }
    
    protected override void OnSystemDevicesCreated(ICollection<ISystemDevice> devices)
    {
      foreach (ISystemDevice device in devices)
      {
        this.CreateLiveDeviceIfNeeded(device);
      }
    }

    protected override void OnInterfaceRemoved(IModbusTcpInterface tcpInterface)
    {
      // Removes the live device that the interface exposes through LiveInterface.
      this._devicesManager.RemoveLiveDevice(tcpInterface.LiveInterface);
    }

    protected override void OnAttributeChanged(IAttributeAccessorBase attribute)
    {
      base.OnAttributeChanged(attribute);

      // Only attributes owned by the MODBUS TCP bus interface go further, so the generic
      // interface's active attribute is not forwarded from here.
      if (attribute.Owner.Type != ModbusBusTcpInterface.Type) return;

      var busInterface = attribute.Owner as IBusInterface;
      if (busInterface == null) { return; }

      IModbusTcpInterface tcpInterface;
      lock (this._interfaces)
      {
        // With no entry for the device, tcpInterface stays null and the call below is skipped;
        // another IModbusTcpInterface implementation is skipped too.
        this._interfaces.TryGetValue(busInterface.Device, out tcpInterface);
      }

      var modbusInterface = tcpInterface as ModbusTcpInterface;
      modbusInterface?.OnValuesSetupChanged(attribute);
    }

    private void CreateLiveDeviceIfNeeded(ISystemDevice device)
    {
      bool shouldCreateLiveDevice;
      lock (this._interfaces)
      {
        // Checked under the lock on _interfaces. A null device, an unsupported TCP type or a
        // device already tracked is skipped.
        shouldCreateLiveDevice = device != null && ModbusInterfaceTypes.IsSupportedTcpType(device.Type) && !this._interfaces.ContainsKey(device);
      }

      if (!shouldCreateLiveDevice)
      {
        return;
      }

      var socketInterface = device.FindSoleInterface(ModbusBusTcpInterface.Type);
      if (socketInterface != null)
      {
        // IP and port are read once here to build the endpoint that becomes the live device's
        // identifier.
        var address = socketInterface.GetAttributeValue(ModbusBusTcpInterface.AttributeIp);
        var port = socketInterface.GetAttributeValue(ModbusBusTcpInterface.AttributePort);
        // Each live device gets its own read-only descriptor named "LiveName" with an empty
        // default; ModbusDeviceConfiguration registers it and sets the name.
        StringPropertyDescriptor nameProperty = new StringPropertyDescriptor("LiveName", PropertyAccess.ReadOnly, true, "The name of the device.", string.Empty);

        // IPEndPoint throws ArgumentNullException for a null address and
        // ArgumentOutOfRangeException for a port outside 0-65535. No managed device is bound here;
        // only the virtual registration follows.
        var liveInterface = new LiveModbusTcpInterface(this._devicesManager, device, new IPEndPoint(address, port), nameProperty);

        ((IDevicesManagerInternal) this._devicesManager).AddVirtualLiveDevice(liveInterface, device);
      }
    }
  }
}
