using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Torverex.Base.Devices;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Devices;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Dali.Annotations;
using Torverex.Devices.Configuration.Accessors;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.Serial;
using Torverex.Devices.Interfaces.Serial.Topology;
using log4net;
using Torverex.Devices.Configuration.Types;

namespace Torverex.Devices.Interfaces.Serial
{
    /// <summary>
    /// Live serial RS485 endpoint implementation of <see cref="ILiveDevice"/> and <see cref="ILiveSerialRs485BusEndpoint"/>
    /// </summary>
    class LiveSerialRs485Endpoint : LiveDeviceBase<Guid>, ILiveSerialRs485BusEndpoint
    {
        /// <summary>
        /// One logger shared by all instances of this type, looked up by the class type.
        /// </summary>
        private readonly ILog _logger = LogManager.GetLogger(typeof(LiveSerialRs485Endpoint));
        private readonly ISympholightConfigurationInternal _configuration;

        private ISystemDevice _systemDevice;
        private ISerialInterface _serialInterface;
        private bool _deviceNotificationEnabled;
        private Torverex.Contracts.Internal.Devices.IDeviceConfiguration _deviceConfiguration;
        private readonly ISystemDeviceType _systemDeviceType;

        /// <summary>
        /// Sets the configuration, then the name from the device type, then the bus interface; the
        /// name step needs DeviceConfiguration to be set already.
        /// </summary>
        public LiveSerialRs485Endpoint(IDevicesManager devicesManager, ISystemDeviceType systemDeviceType, ISympholightConfigurationInternal configuration)
            : base(devicesManager, LiveDeviceType.Serial)
        {
            _configuration = configuration;
            _systemDeviceType = systemDeviceType;
            // Assigns through the protected setter, so the property is non-null before the name is
            // written.
            DeviceConfiguration = new LiveSerialRs485EndpointDeviceConfiguration(this, Torverex.Base.Devices.DeviceConfiguration.GetDefaultNameProperty());
            // The device starts named after its system device type until a system device is
            // assigned.
            DeviceConfiguration.SetPropertyValue(DeviceConfiguration.NameProperty, SystemDeviceType.Name);

            // Registers the single RS-485 endpoint bus interface this live device exposes.
            RegisterBusInterfaces(new[]
            {
                new SerialRs485EndpointLiveBusInterface(this, SerialRs485EndpointBusInterface.Type)
            });
        }

        #region ILiveDevice

        #region Membmer

        /// <summary>
        /// Device online status (connected serial port or not)
        /// </summary>
        public override bool IsOnline => _serialInterface != null;

        /// <summary>
        /// Device is available for usage, always *true*
        /// </summary>
        public override bool IsAvailable => true;

        /// <summary>
        /// Enables / disables sending of device notification
        /// </summary>
        public override bool IsDeviceNotificationEnabled { get => _deviceNotificationEnabled; set => _deviceNotificationEnabled = value; }

        #endregion

        #region Methods   

        /// <summary>
        /// Setting the value raises the online change first, inside InitializeInterface, and then
        /// PropertyChanged, even when the value is unchanged.
        /// </summary>
        public ISerialInterface SerialInterface { get => _serialInterface; set { InitializeInterface(value); OnPropertyChanged(nameof(SerialInterface)); } }

        /// <summary>
        /// Device configuration of devices used by parent
        /// </summary>
        public override IDeviceConfiguration DeviceConfiguration { get => _deviceConfiguration; protected set => _deviceConfiguration = value; }

        /// <summary>
        /// Returns the <see cref="ISystemDeviceType"/> object of the current instance.
        /// </summary>
        public ISystemDeviceType SystemDeviceType => _systemDeviceType;

        /// <summary>
        /// Assign <see cref="ISystemDevice"/> object to this live device
        /// </summary>
        /// <param name="systemDevice"></param>
        public override void AssignSystemDevice(ISystemDevice systemDevice)
        {
            // This will raise an exception in case the needed interface is not present
            systemDevice.FindSoleInterface(SerialRs485EndpointBusInterface.Type);

            // Stored only after FindSoleInterface has passed, so a device without the endpoint
            // interface is never stored.
            _systemDevice = systemDevice;
            // The live device then takes the system device's ID as its identifier.
            Identifier = _systemDevice.ID;

            // The old name is passed as null, not the name taken from the device type.
            OnDeviceNameChanged(new ValueChangedEventArgs<string>(null, _systemDevice.Name));
        }

        /// <summary>
        /// Remove reference to <see cref="ISystemDevice"/> object assigned to this live device
        /// </summary>
        public override void RemoveSystemDevice()
        {
            // Identifier and name keep their values from the last assignment.
            _systemDevice = null;
        }

        /// <summary>
        /// Initializes when serial port is connected
        /// </summary>
        /// <param name="newSerialInterface">Serial port where the device is connected to</param>
        private void InitializeInterface(ISerialInterface newSerialInterface)
        {
            // No null check: null is allowed and means disconnected.
            _serialInterface = newSerialInterface;
            OnDeviceIsOnlineChanged(EventArgs.Empty);
        }

        protected virtual void OnSerialDataReceived(SerialDataReceivedEventArgs e)
        {
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Events

        /// <summary>
        /// Property changed event handler
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        
        /// <summary>
        /// Forwards to the overridable OnSerialDataReceived, which does nothing in this class.
        /// </summary>
        private void SerialInterfaceOnDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            OnSerialDataReceived(e);
        }
        #endregion
        #endregion
    }
}
