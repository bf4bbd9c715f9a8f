using System;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Devices;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;

namespace Torverex.Devices.Interfaces.Serial
{
    /// <summary>
    /// Representation of a serial interface to a serial RS485 client or a single serial device with virtual client implemented in <see cref="SerialRs485InterfaceBase"/>
    /// </summary>
    sealed class SerialRs485StatusInterface : LiveDeviceBase<string>
    {
        private readonly SerialRs485EndpointDeviceConfiguration _deviceConfiguration;
        private readonly ISystemDevice _systemDevice;
        private bool _isOnline;
        private bool _isAvailable;
        private bool _deviceNotificationEnabled;

        /// <summary>
        /// Identified by name, not by Guid, unlike the endpoint live device.
        /// </summary>
        internal SerialRs485StatusInterface(IDevicesManager devicesManager, ISystemDevice systemDevice, string name, StringPropertyDescriptor nameProperty)
            : base(devicesManager, LiveDeviceType.SerialRs485StatusInterface)
        {
            _systemDevice = systemDevice;
            Identifier = name;

            // The configuration is built once here and is never replaced by the setter.
            _deviceConfiguration = new SerialRs485EndpointDeviceConfiguration(systemDevice, nameProperty);
        }

        #region Events

        /// <summary>
        /// Event to notify online status change
        /// </summary>
        public event EventHandler<bool> OnlineStatusChanged;
        #endregion

        #region ILiveDevice implementations
        /// <summary>
        /// Both flags start false until SetOnlineState and SetAvailableState are called.
        /// </summary>
        public override bool IsOnline => _isOnline;

        public override bool IsAvailable => _isAvailable;

        /// <summary>
        /// Device configuration of this status interface
        /// </summary>
        public override IDeviceConfiguration DeviceConfiguration
        {
            // Assignments are ignored so the configuration built in the constructor cannot be
            // replaced.
            get => _deviceConfiguration; protected set
            {
                // Do nothing since set by constructor
            }
        }

        /// <summary>
        /// Enables / disables sending of device notification
        /// </summary>
        public override bool IsDeviceNotificationEnabled { get => _deviceNotificationEnabled; set => _deviceNotificationEnabled = value; }

        /// <summary>
        /// No impact on this status data
        /// </summary>
        /// <param name="systemDevice"></param>
        public override void AssignSystemDevice(ISystemDevice systemDevice)
        {
            // Only the system device given to the constructor is accepted; any other device
            // throws.
            if (systemDevice != _systemDevice)
            {
                throw new System.ArgumentException("Given configuration is not set to '" + nameof(SerialRs485StatusInterface) + "'!", nameof(systemDevice));
            }
        }

        /// <summary>
        /// Clear reference to <see cref="ISystemDevice"/> assigned to this live device.
        /// </summary>
        public override void RemoveSystemDevice()
        {
            // Disposes the configuration, but the system device reference is kept.
            _deviceConfiguration.Dispose();
        }
        #endregion

        #region Internal methods

        /// <summary>
        /// Raises the change event on every call, even when the state does not change.
        /// </summary>
        internal void SetOnlineState(bool isOnline)
        {
            _isOnline = isOnline;
            OnDeviceIsOnlineChanged(EventArgs.Empty);
        }


        /// <summary>
        /// Raises the change event on every call, even when the state does not change.
        /// </summary>
        internal void SetAvailableState(bool isAvailable)
        {
            _isAvailable = isAvailable;
            OnDeviceIsAvailableChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Change name for <see cref="LiveDeviceBase{TId}.Name"/>
        /// </summary>
        /// <param name="value"></param>
        internal void SetDeviceName(string value)
        {
            var oldName = Name;
            // A null name is stored as the empty string.
            var newName = value ?? string.Empty;
            _deviceConfiguration.SetPropertyValue(_deviceConfiguration.NameProperty, newName);

            // Compared after the write, so an event is raised only when Name really changed.
            if (oldName != Name)
            {
                OnDeviceNameChanged(new ValueChangedEventArgs<string>(oldName, newName));
            }
        }
        #endregion

        #region Protected methods
        /// <summary>
        /// Runs the base handling first, then this class's OnlineStatusChanged event.
        /// </summary>
        protected override void OnOnlineStatusChanged(bool isOnline)
        {
            base.OnOnlineStatusChanged(isOnline);
            OnlineStatusChanged?.Invoke(this, isOnline);
        }
        #endregion
    }
}
