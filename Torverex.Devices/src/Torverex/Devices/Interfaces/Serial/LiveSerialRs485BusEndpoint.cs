using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Torverex.Base.Devices;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.Data;
using Torverex.Contracts.Internal.Devices;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Dali.Annotations;
using Torverex.Devices.Contracts.Internal;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.Serial;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.Interfaces.Serial.Topology;
using log4net;
using System.ComponentModel;
using Torverex.Base.Utils;
using Torverex.Devices.Configuration.Types;

namespace Torverex.Devices.Interfaces.Serial
{
    /// <summary>
    /// Live instance for an RS-485 serial bus interconnect of a Symphosight 4 device.
    /// </summary>
    internal class LiveSerialRs485BusEndpoint : LiveDevice<Guid>, ILiveSerialRs485BusEndpoint, INotifyPropertyChanged
    {
        private readonly ILog _log = LogManager.GetLogger("Log", "rs485");


        #region instance fields

        private readonly ISympholightConfigurationInternal _configuration;

        private ISystemDevice _systemDevice;

        private ISerialInterface _serialInterface;


        #endregion

        #region constructors and destructor

        /// <summary>
        /// Create a new live bus device object for an RS-485 endpoint that is always online and available.
        /// </summary>
        /// <param name="owner">
        /// The device manager owning this instance.
        /// </param>
        /// <param name="deviceType">
        /// The device description for this device.
        /// </param>
        /// <param name="configuration">
        /// The global configuration object.
        /// </param>
        public LiveSerialRs485BusEndpoint( IDevicesManager owner, ISystemDeviceType deviceType,
                                           ISympholightConfigurationInternal configuration )
                : base(
                    owner, LiveDeviceType.SerialModbus )
        {
            // These checks exist only in debug builds. In a release build a null deviceType fails
            // at SystemDeviceType.Name below.
            Debug.Assert( deviceType != null, nameof(deviceType) + " != null" );
            Debug.Assert( configuration != null, nameof(configuration) + " != null" );

            _configuration = configuration;

            SystemDeviceType = deviceType;

            DeviceConfiguration = new DefaultDeviceConfiguration( this,
                                                                  Torverex.Base.Devices.DeviceConfiguration
                                                                      .GetDefaultNameProperty() );
            // The name starts out as the device type's name.
            DeviceConfiguration.SetPropertyValue( DeviceConfiguration.NameProperty, SystemDeviceType.Name );

            // The endpoint has exactly one bus interface, of the RS-485 endpoint type, which is
            // the type AssignSystemDevice looks for on the system device.
            SetInterfaces( new[]
            {
                new LiveBusInterface( this, SerialRs485EndpointBusInterface.Type )
            } );
        }

        #endregion

        #region ILiveSerialBusEndpoint members

        /// <summary>
        /// Indicate whether the serial bus endpoint is currently online.
        /// </summary>
        /// <remarks>
        /// An RS-485 serial bus endpoint is considered online when it has an open serial interface that is
        /// configured for proper communication with a device.
        /// Typically, the serial port is only open while the device is online, but the object stays alive.
        /// </remarks>
        public override bool IsOnline => _serialInterface != null;

        /// <summary>
        /// Indicate whether the serial bus endpoint is currently available.
        /// </summary>
        /// <remarks>
        /// An RS-485 serial bus endpoint is always available - even while it is offline.
        /// </remarks>
        public override bool IsAvailable => true;

        /// <summary>
        /// Control whether the bus endpoint sends device notifications to the UI layer.
        /// </summary>
        public override bool IsDeviceNotificationEnabled { get; set; }

        /// <summary>
        /// Gets or sets the serial interface instance this bus endpoint is backed with.
        /// </summary>
        public ISerialInterface SerialInterface
        {
            get => _serialInterface;

            set
            {
                // IsOnlineChanged and PropertyChanged for IsOnline both fire on every assignment,
                // even when the same interface is set again. The online state is simply whether
                // the interface is non-null.
                SetSerialInterface( value );

                OnPropertyChanged( nameof(IsOnline) );
            }
        }

        #endregion

        #region ILiveDevice members

        /// <summary>
        /// Gets a device configuration object for this device.
        /// </summary>
        public override IDeviceConfiguration DeviceConfiguration { get; protected set; }

        /// <summary>
        /// Gets the device description for this device.
        /// </summary>
        public ISystemDeviceType SystemDeviceType { get; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Assign a system device to this live device instance.
        /// </summary>
        /// <param name="systemDevice">
        /// The <see cref="ISystemDevice" /> to assign.
        /// </param>
        public override void AssignSystemDevice( ISystemDevice systemDevice )
        {
            systemDevice.FindSoleInterface( SerialRs485EndpointBusInterface.Type );

            _systemDevice = systemDevice;

            // This identifier & name change is expected to be followed by one or more 
            // attribute changes that will arrive as device update notifications. These
            // will cause a full device update of this device including setting the proper 
            // identifier and name. Therefore, we should not be concerned about setting these
            // properties here, but still set them.

            Identifier = systemDevice.ID;
            // The old name is reported as null rather than as the previous name.
            OnDeviceNameChanged( new ValueChangedEventArgs<string>( null, _systemDevice.Name ) );
        }

        /// <summary>
        /// Unassign the system device configuration from the live device.
        /// </summary>
        public override void RemoveSystemDevice()
        {
            // The identifier and the serial interface stay as they are, so IsOnline does not
            // change here.
            _systemDevice = null;
        }

        #endregion

        #region implementation

        protected virtual void OnSerialDataReceived( SerialDataReceivedEventArgs e )
        {
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged( [CallerMemberName] string propertyName = null )
        {
            // Handlers run synchronously on the thread that changed the property.
            PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
        }

        private void SetSerialInterface( ISerialInterface serialInterface )
        {
            _serialInterface = serialInterface;
            OnIsOnlineChanged( EventArgs.Empty );
        }

        private void HandleInterfaceSerialDataReceived( object sender, SerialDataReceivedEventArgs e )
        {
            OnSerialDataReceived( e );
        }

        #endregion
    }
}
