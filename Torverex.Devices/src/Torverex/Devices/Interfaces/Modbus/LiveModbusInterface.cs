/*
 * Live-device view of one Modbus TCP connection, identified by its remote endpoint and tied to a
 * single system device. Its online and available flags change only through SetOnline and
 * SetAvailable, which ModbusTcpInterface calls, and each call raises its change notification. The
 * name configuration follows the system device's name until RemoveSystemDevice disposes it.
 */
using System;
using System.Net;

namespace Torverex.Devices.Interfaces.Modbus
{
    using A;
    using Configuration;
    using Torverex.Contracts.Internal.Devices;
    using Torverex.Devices.Contracts.Internal.Configuration;
    using Torverex.Devices.Contracts.Internal.DeviceManagement;
    using DeviceManagement;

    /// <summary>
    /// Represents the live modbus interface.
    /// </summary>
    public sealed class LiveModbusInterface : LiveInterface<IPEndPoint>
    {
        private readonly ISystemDevice _device;
        private readonly ModbusInterfaceConfiguration _configuration;
        private bool _isOnline;
        private bool _isAvailable;
        private bool _deviceNotificationEnabled;

        public LiveModbusInterface(IDevicesManager owner, ISystemDevice device, IPEndPoint remoteEndPoint, StringPropertyDescriptor nameProperty) 
            : base(owner, LiveDeviceType.ModbusConnection)
        {
            Identifier = remoteEndPoint;
            _device = device;
            // The configuration starts from a fixed name and then tracks the device's name
            // attribute.
            this._configuration = new ModbusInterfaceConfiguration(KAE.H(38389), device, nameProperty);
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
            get { return this._configuration; }
            // The setter discards assignments, so the configuration created in the constructor
            // stays in place.
            protected set { }
        }

        public override bool IsDeviceNotificationEnabled
        {
            get { return _deviceNotificationEnabled; }
            set { _deviceNotificationEnabled = value; }
        }

        public override void AssignSystemDevice(ISystemDevice systemDevice)
        {
            // Only the system device given at construction may be assigned; that one is accepted
            // with no effect, and any other throws ArgumentException.
            if (systemDevice != _device)
            {
                throw new ArgumentException(KAE.H(38237), KAE.H(35924));
            }
        }

        public override void  RemoveSystemDevice()
        {
           // Disposing stops the name tracking, and the configuration is not recreated afterwards.
           this._configuration.Dispose();
        }

        internal void SetOnline(bool isOnline)
        {
            // The notification fires on every call, even when the value is unchanged.
            _isOnline = isOnline;
            OnIsOnlineChanged(EventArgs.Empty);
        }

        internal void SetAvailable(bool isAvailable)
        {
            _isAvailable = isAvailable;
            OnIsAvailableChanged(EventArgs.Empty);
        }
    }
}
