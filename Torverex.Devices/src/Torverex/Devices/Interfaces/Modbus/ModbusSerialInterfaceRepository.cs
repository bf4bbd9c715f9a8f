/*
 * Creates live devices for MODBUS devices on RS-485 serial endpoints and forwards configuration
 * changes to their interfaces. For each created system device of a supported type not yet in
 * _interfaces, it needs generic MODBUS, MODBUS serial and RS-485 endpoint bus interfaces. With all
 * three present, it builds a LiveModbusSerialInterface identified by the device's instance id,
 * generating that id once if it is empty. The live device is attached to the managed device when
 * one exists and registered as a virtual live device. Attribute changes on the MODBUS serial bus
 * interface reach the matching ModbusSerialInterface; deletions, additions and removals do nothing
 * here.
 */
using Torverex.Devices.Contracts.Internal.Interfaces.Serial;
namespace Torverex.Devices.Interfaces.Modbus
{
  using System;
  using System.Collections.Generic;

  using Torverex.Contracts.Internal;
  using Torverex.Contracts.Internal.Devices;
  using Torverex.Devices.Contracts.Internal.Configuration;
  using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
  using Torverex.Devices.Contracts.Internal.DeviceManagement;
  using Torverex.Devices.Contracts.Internal.Interfaces;
  using Torverex.Devices.Contracts.Internal.Interfaces.Modbus;
  using Torverex.Devices.DeviceManagement;
  using Torverex.Devices.Interfaces.Modbus.Topology;
  using Torverex.Devices.Interfaces.Serial;
  using Torverex.Devices.Interfaces.Serial.Topology;

  using SerialDataReceivedEventArgs = Torverex.Devices.Contracts.Internal.Interfaces.Serial.SerialDataReceivedEventArgs;

  internal sealed class ModbusSerialInterfaceRepository : FunctionalInterfaceRepository<IModbusSerialInterface>, IModbusSerialInterfaceRepository
  {
    /// <summary>
    /// Held as IDevicesManager but cast to IDevicesManagerInternal for managed and virtual devices.
    /// That cast throws if the instance does not implement it.
    /// </summary>
    private readonly IDevicesManager _devicesManager;
    /// <summary>
    /// Handed on to each LiveModbusSerialInterface.
    /// </summary>
    private readonly ISympholightConfigurationInternal _configuration;

    public ModbusSerialInterfaceRepository(ISystemModel systemModel, IDevicesManager devicesManager,
      FunctionalInterfaceProvider functionalInterfaceProvider, ISympholightConfigurationInternal configuration)
      : base(systemModel, devicesManager, functionalInterfaceProvider)
    {
      this._devicesManager = devicesManager;
      this._configuration = configuration;
    }
    
    protected override void OnSystemDevicesCreated(ICollection<ISystemDevice> devices)
    {
      foreach (ISystemDevice device in devices)
      {
        this.CreateLiveDeviceIfNeeded(device);
      }
    }

    protected override void OnSystemDevicesDeleted(ICollection<ISystemDevice> devices)
    {
    }
    
    protected override void OnInterfaceRemoved(IModbusSerialInterface serialInterface)
    {
    }

    protected override void OnInterfaceAdded(IModbusSerialInterface serialInterface)
    {
    }

    protected override void OnAttributeChanged(IAttributeAccessorBase attribute)
    {
      // The base handling runs first for every attribute, whatever its owner.
      base.OnAttributeChanged(attribute);

      // Only attributes owned by a MODBUS serial bus interface go further. Attributes of the
      // generic MODBUS interface are handled only by the base.
      if (attribute.Owner.Type != ModbusBusSerialInterface.Type) return;

      var busInterface = attribute.Owner as IBusInterface;
      if (busInterface == null) return;

      IModbusSerialInterface serialInterface;
      lock (this._interfaces)
      {
        // Looked up by the owning device. With no entry, serialInterface stays null and the
        // null-conditional call below does nothing.
        this._interfaces.TryGetValue(busInterface.Device, out serialInterface);
      }

      // Another IModbusSerialInterface implementation also yields null here and is skipped.
      var modbusInterface = serialInterface as ModbusSerialInterface;
      
      modbusInterface?.OnValuesSetupChanged(attribute);
    }

    private void CreateLiveDeviceIfNeeded(ISystemDevice device)
    {
      bool shouldCreateLiveDevice;
      // Checked under the lock on _interfaces. A null device, an unsupported type or a device
      // already tracked is skipped.
      lock (this._interfaces)
      {
        shouldCreateLiveDevice = device != null && SerialRs485EndpointTypes.IsSupportedType(device.Type) && !this._interfaces.ContainsKey(device);
      }

      if (!shouldCreateLiveDevice)
      {
        return;
      }

      var modbusInterface = device.FindSoleInterface(ModbusBusGenericInterface.Type);
      var modbusSerialnterface = device.FindSoleInterface(ModbusBusSerialInterface.Type);
      var serialInterface = device.FindSoleInterface(SerialRs485EndpointBusInterface.Type);
      // If any of the three bus interfaces is missing, nothing is created and no instance id is
      // written.
      if (modbusSerialnterface != null && modbusInterface != null && serialInterface != null)
      {
        // An empty instance id is replaced with a new Guid written back to the configuration, so
        // the identifier read below is never empty. An existing id is kept, so it stays the live
        // identifier.
        if (modbusInterface.GetAttributeValue(ModbusBusGenericInterface.AttributeInstanceId) == Guid.Empty)
        {
          modbusInterface.SetAttributeValue(ModbusBusGenericInterface.AttributeInstanceId, Guid.NewGuid());
        }

        var liveModbusSerialInterface = new LiveModbusSerialInterface(
            this._devicesManager,
            SerialRs485EndpointTypes.SerialModbusDevice,
            modbusInterface.GetAttributeValue(ModbusBusGenericInterface.AttributeInstanceId),
            this._configuration);

        // GetManagedDevice can return null; then only the virtual registration below takes place.
        var managedDevice = ((IDevicesManagerInternal) this._devicesManager).GetManagedDevice(device);

        if (managedDevice != null)
        {
          managedDevice.LiveDevice = liveModbusSerialInterface;
          // The live name is copied once, when the device is created.
          managedDevice.LiveName = liveModbusSerialInterface.Name;
        }

        ((IDevicesManagerInternal) this._devicesManager).AddVirtualLiveDevice(liveModbusSerialInterface, device);
      }
    }
  }
}
