/*
 * Represents a MODBUS/TCP controller as a live device whose identifier is its remote IP endpoint.
 * Both flags start false; EthernetModbusTcpInterface.Close sets them through SetOnline and
 * SetAvailable, which raise the change events. Its device configuration exposes a name that
 * follows the bound system device's name attribute until RemoveSystemDevice disposes it.
 */
namespace Torverex.Devices.Interfaces.Modbus
{
  using System;
  using System.Net;

  using Torverex.Contracts.Internal.Devices;
  using Torverex.Devices.Contracts.Internal.Configuration;
  using Torverex.Devices.Contracts.Internal.DeviceManagement;
  using Torverex.Devices.DeviceManagement;

  internal sealed class LiveModbusTcpInterface : LiveInterface<IPEndPoint>
  {
    private readonly ISystemDevice _device;
    private readonly ModbusDeviceConfiguration _deviceConfiguration;

    private bool _isOnline;
    private bool _isAvailable;

    public LiveModbusTcpInterface(Torverex.Devices.Contracts.Internal.DeviceManagement.IDevicesManager owner, ISystemDevice device, IPEndPoint remoteEndPoint, StringPropertyDescriptor nameProperty) : base(owner, LiveDeviceType.ModbusConnection)
    {
      this.Identifier = remoteEndPoint;
      this._device = device;
      // The configuration starts with the name "Modbus Controller" and subscribes to the device
      // model's attribute changes immediately.
      this._deviceConfiguration = new ModbusDeviceConfiguration("Modbus Controller", device, nameProperty);
    }
    
    public override bool IsOnline
    {
      get { return this._isOnline; }
    }

    public override bool IsAvailable
    {
      get { return this._isAvailable; }
    }

    public override IDeviceConfiguration DeviceConfiguration
    {
      get { return this._deviceConfiguration; }
      // Empty setter, so the configuration built in the constructor cannot be replaced.
      protected set { }
    }
    
    public override bool IsDeviceNotificationEnabled { get; set; }


    public override void AssignSystemDevice(ISystemDevice systemDevice)
    {
      // Only the device given to the constructor is accepted; assigning it again does nothing, and
      // any other device throws.
      if (systemDevice != this._device)
      {
        throw new ArgumentException("This managed MODBUS controller is configured for a different system device.", "systemDevice");
      }
    }

    public override void RemoveSystemDevice()
    {
      // Unsubscribes the name handler, after which the name no longer follows the device.
      this._deviceConfiguration.Dispose();
    }

    internal void SetOnline(bool isOnline)
    {
      this._isOnline = isOnline;
      // Raised on every call, even when the value is unchanged.
      this.OnIsOnlineChanged(EventArgs.Empty);
    }

    internal void SetAvailable(bool isAvailable)
    {
      this._isAvailable = isAvailable;
      this.OnIsAvailableChanged(EventArgs.Empty);
    }
  }
}
