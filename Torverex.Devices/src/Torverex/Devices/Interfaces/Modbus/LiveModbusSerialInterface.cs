/*
 * Acts as the live-device object for a MODBUS device on an RS-485 serial endpoint.
 * ModbusSerialInterfaceRepository creates it, passing the instance id from the device's generic
 * MODBUS interface. It always reports itself available and ignores received serial data. It hands
 * system-device assignment and removal straight to the serial endpoint base.
 */
using Torverex.Devices.Contracts.Internal.Interfaces.Serial;
namespace Torverex.Devices.Interfaces.Modbus
{
  using System;

  using Torverex.Contracts.Internal;
  using Torverex.Contracts.Internal.Devices;
  using Torverex.Devices.Configuration.Attributes;
  using Torverex.Devices.Contracts.Internal.Configuration;
  using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
  using Torverex.Devices.Contracts.Internal.Configuration.EventArgs;
  using Torverex.Devices.Contracts.Internal.Configuration.Types;
  using Torverex.Devices.Contracts.Internal.DeviceManagement;
  using Torverex.Devices.DeviceManagement;
  using Torverex.Devices.Interfaces.Serial;

  internal class LiveModbusSerialInterface : LiveSerialRs485BusEndpoint, ILiveModbusSerialInterface
  {
    public LiveModbusSerialInterface(IDevicesManager owner, ISystemDeviceType deviceType, Guid liveIdentifier, ISympholightConfigurationInternal configuration) : base(owner, deviceType, configuration)
    {
      // The same Guid the repository reads from the AttributeInstanceId attribute, after filling
      // it in when it was empty.
      this.Identifier = liveIdentifier;
    }

    public override bool IsAvailable
    {
      // Constant true, whatever the state of the serial line.
      get { return true; }
    }

    public override bool IsDeviceNotificationEnabled { get; set; }
    public override IDeviceConfiguration DeviceConfiguration { get; protected set; }

    /// <summary>
    /// Empty, so received serial data is dropped at this level.
    /// </summary>
    protected override void OnSerialDataReceived(Torverex.Devices.Contracts.Internal.Interfaces.Serial.SerialDataReceivedEventArgs e)
    {

    }

    public override void AssignSystemDevice(ISystemDevice systemDevice)
    {
      base.AssignSystemDevice(systemDevice);
    }

    public override void RemoveSystemDevice()
    {
      base.RemoveSystemDevice();
    }
  }
}
