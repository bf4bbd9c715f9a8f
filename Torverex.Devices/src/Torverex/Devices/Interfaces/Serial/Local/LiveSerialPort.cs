using System;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Contracts.Internal;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.DeviceManagement;

namespace Torverex.Devices.Interfaces.Serial.Local
{
    /// <summary>
    /// Live instance for a serial port on the local computer that is not part of a bus system.
    /// </summary>
    /// <remarks>
    /// This instance wraps a managed serial port that may be used, e.g., for Artbox AVDM device communication.
    /// </remarks>
    internal sealed class LiveSerialPort: LiveInterface<string>
    {
        /// <summary>
        /// Created in the constructor and owned by this instance. It is disposed in
        /// RemoveSystemDevice.
        /// </summary>
        private readonly LocalSerialPortDeviceConfiguration _deviceConfiguration;
        private readonly ISystemDevice _device;
        private bool _isOnline;
        private bool _isAvailable;


        internal LiveSerialPort( IDevicesManager owner, ISystemDevice device, string id,
                                   StringPropertyDescriptor nameProperty )
            : base( owner, LiveDeviceType.SerialPort )
        {
            _device = device;
            Identifier = id;
            _deviceConfiguration = new LocalSerialPortDeviceConfiguration( device, nameProperty );
        }

        /// <summary>
        /// Event raised when the muted flag of the attached device has changed.
        /// </summary>
        public event EventHandler<bool> IsMutedChanged;

        /// <summary>
        /// Indicate whether the Serial port is currently online.
        /// </summary>
        /// <remarks>
        /// A serial port is online when the serial communications point is configured
        /// and currently opened for communication.
        /// </remarks>
        public override bool IsOnline => _isOnline;

        /// <summary>
        /// Indicate whether the Serial port is currently available.
        /// </summary>
        /// <remarks>
        /// The interface is available when it is permanently configured
        /// (i.e. it was not installed with the 'for Device X' option).
        /// This status is independent of whether the port
        /// is currently open for communication, and it does not signal whether
        /// communication is actually possible since the interface may have been
        /// locked by a dataset transfer or something similar.
        /// </remarks>
        public override bool IsAvailable => _isAvailable;

        public override IDeviceConfiguration DeviceConfiguration
        {
            get => _deviceConfiguration;
            // Assignments are discarded, so the configuration created in the constructor is always
            // the one returned.
            protected set { } // ignore
        }

        public override bool IsDeviceNotificationEnabled { get; set; }

        /// <summary>
        /// Assign a device configuration to this live device instance.
        /// </summary>
        /// <param name="systemDevice">
        /// The <see cref="ISystemDevice" /> to assign.
        /// </param>
        public override void AssignSystemDevice( ISystemDevice systemDevice )
        {
            // Only the very instance given to the constructor is accepted; an equal but different
            // object throws. Nothing is stored, because the device is fixed at construction.
            if( !ReferenceEquals( systemDevice, _device ) )
            {
                throw new ArgumentException( "This managed serial port is configured for a different system device.",
                                             nameof(systemDevice) );
            }
        }

        /// <summary>
        /// Unassign the system device configuration from the live device.
        /// </summary>
        public override void RemoveSystemDevice()
        {
            // Disposing the device configuration for a system device saves back all values.
            _deviceConfiguration.Dispose();
        }

        /// <summary>
        /// The event fires even when the value does not change.
        /// </summary>
        internal void SetOnline( bool isOnline )
        {
            _isOnline = isOnline;
            OnIsOnlineChanged( EventArgs.Empty );
        }

        /// <summary>
        /// The event fires even when the value does not change.
        /// </summary>
        internal void SetAvailable( bool isAvailable )
        {
            _isAvailable = isAvailable;
            OnIsAvailableChanged( EventArgs.Empty );
        }

        internal void SetName( string name )
        {
            var previousName = Name;
            // A null name falls back to "Serial Port".
            var newName = name ?? "Serial Port";
            _deviceConfiguration.SetPropertyValue( _deviceConfiguration.NameProperty, newName );
            // Name is read again after the property is set, so the event fires only when the
            // visible name really changed. The event reports newName as the new value.
            if( previousName != Name )
            {
                OnDeviceNameChanged( new Torverex.Contracts.Internal.EventArgs.ValueChangedEventArgs<string>(
                                           previousName, newName ) );
            }
        }

        /// <summary>
        /// The base handling runs first, then this class's event is raised with the new flag.
        /// </summary>
        protected override void OnIsMutedChanged( bool mute )
        {
            base.OnIsMutedChanged( mute );
            IsMutedChanged?.Invoke( this, mute );
        }
    }
}
