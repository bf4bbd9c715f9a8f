using System;
using System.Collections.Generic;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.TiUsb.Management;
using Torverex.Devices.Interfaces.Protocols.TiUsb.Topology;
using Torverex.Devices.Contracts.Internal.Interfaces.Dmx;
using Torverex.Devices.Contracts.Internal.Interfaces.Relay;
using Torverex.Devices.DeviceManagement;

namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    /// <summary>
    /// Implement a device logic for an LCE (TiUsb protocol).
    /// </summary>
    internal sealed class LceDevice : LiveInterface<string>, ILiveLceInterface<string>
    {
        /// <summary>
        /// Access the container.
        /// </summary>
        private readonly TiUsbManager _container;

        /// <summary>
        /// Storing the configuration.
        /// </summary>
        private readonly LceDeviceConfiguration _deviceConfiguration;

        /// <summary>
        /// The callback index (base 0).
        /// </summary>
        public readonly uint LceCallbackIndex;

        /// <summary>
        /// The online state of this device.
        /// </summary>
        private bool _onlineState;

        /// <summary>
        /// Whether answers will be displayed (alert/notification).
        /// </summary>
        private bool _deviceNotificationEnabled;

        /// <summary>
        /// Store the current digital input interface.
        /// </summary>
        private ITiUsbDigitalInputInterface _digitalInputInterface;

        /// <summary>
        /// Store the system device.
        /// </summary>
        private ISystemDevice _systemDevice;

        /// <summary>
        /// Store the handle.
        /// </summary>
        private ulong _handle;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="manager">The manager to access.</param>
        /// <param name="container">The com interface.</param>
        /// <param name="identifier">The serial number.</param>
        /// <param name="index">The low attached index.</param>
        /// <param name="serialNoProperty">The serial number property.</param>
        /// <param name="currentDigitalOutputBitfield">Digital out bitfield.</param>
        internal LceDevice(IDevicesManager manager, TiUsbManager container, string identifier, uint index, StringPropertyDescriptor serialNoProperty, int currentDigitalOutputBitfield)
            : base(manager, LiveDeviceType.Lce)
        {
            _container = container;
            Identifier = identifier;
            LceCallbackIndex = index;
            // Index 1 is named "LCE 2"; every other index is named "LCE".
            _deviceConfiguration = new LceDeviceConfiguration(index == 1 ? "LCE 2" : "LCE", identifier, serialNoProperty, currentDigitalOutputBitfield);
        }

        /// <summary>
        /// Accessor.
        /// </summary>
        /// <remarks>
        /// We will automatically become offline due to notification on device unplugged.
        /// </remarks>
        public override bool IsOnline
        {
            get { return _onlineState; }
        }

        /// <summary>
        /// Accessor.
        /// </summary>
        public override bool IsAvailable
        {
            get { return true; }
        }

        /// <summary>
        /// Accessor.
        /// </summary>
        public override IDeviceConfiguration DeviceConfiguration
        {
            get { return _deviceConfiguration; }

            // The configuration is created once in the constructor, so assignments are ignored.
            protected set { }
        }

        /// <summary>
        /// Accessor.
        /// </summary>
        public override bool IsDeviceNotificationEnabled
        {
            get { return _deviceNotificationEnabled; }
            set {
                // An alert is shown only when notifications go from disabled to enabled, not when
                // they are set again to the same value or disabled.
                if (value != _deviceNotificationEnabled) {
                    _deviceNotificationEnabled = value;
                    if (_deviceNotificationEnabled) {
                        DisplayAlert("EnterpriseMessage", 5000);
                    }
                }
            }
        }

        /// <summary>
        /// Accessor.
        /// </summary>
        public ISystemDevice Device
        {
            get { return _systemDevice; }
            private set { _systemDevice = value; }
        }

        /// <summary>
        /// Return the currenet digital input interface.
        /// </summary>
        public ITiUsbDigitalInputInterface CurrentDigitalInputInterface
        {
            get { return _digitalInputInterface; }
            internal set
            {
                _digitalInputInterface = value;
                // Current input and output bits are pushed at once, but only when a device handle
                // is open; otherwise the interface waits for later updates.
                if (_container != null && _digitalInputInterface != null && _container.CurrentDigitalInput.Handle != 0)
                {
                    _digitalInputInterface.SetDigitalInputValues(_container.CurrentDigitalInput.OldInAndOutput,
                                                                 (int) _container.CurrentDigitalInput.NewIn);
                }
            }
        }

        /// <summary>
        /// Gets a handle that allows to communicate with a specific device.
        /// </summary>
        internal ulong Handle
        {
            get { return _handle; }
            private set { _handle = value; }
        }

        /// <summary>
        /// Store the online state.
        /// </summary>
        /// <param name="isOnline">Tell whether we are on line or offline.</param>
        /// <param name="handle">The handle returned from library.</param>
        public void SetOnline(bool isOnline, ulong handle)
        {
            // The handle and the state are stored together so that a device set offline also
            // carries the handle the library returned.
            Handle = handle;
            _onlineState = isOnline;
        }

        /// <summary>
        /// Accessor.
        /// </summary>
        public override void AssignSystemDevice(ISystemDevice systemDevice)
        {
            // Device must not be null here; the serial number is written only when the device has
            // exactly one matching bus interface.
            Device = systemDevice;
            ((IAttributedElement) Device.FindSoleInterface(TiUsbBusInterface.Type))?.SetAttributeValue(
                TiUsbBusInterface.AttributeSerialNo,
                Identifier);
        }

        /// <summary>
        /// Accessor.
        /// </summary>
        public override void RemoveSystemDevice()
        {
            Device = null;
        }

        /// <summary>
        /// Push a text message on device.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="timeout">The timeout in milliseconds.</param>
        public void DisplayAlert(string message, int timeout)
        {
            string displayMessage = message;

            if (displayMessage != null)
            {
                // Send failures are logged, not thrown, so a broken display never stops the
                // caller.
                try
                {
                    _container.ComInterface?.DspShowAlert(ref displayMessage, (uint)timeout);
                }
                catch (Exception ex)
                {
                    _container.Log.Error("Forwarding display alert failed.", ex);
                }
            }
        }

        /// <summary>
        /// Register a bus interface.
        /// </summary>
        /// <param name="busInterface">The interface to register.</param>
        /// <param name="functionalInterface">The object for functional access.</param>
        public void AddBusInterface(ILiveBusInterface busInterface, ITiUsbDigitalInputInterface functionalInterface)
        {
            // The functional interface is only checked for null; the bus list is copied and
            // replaced rather than mutated in place.
            if (functionalInterface == null)
            {
                throw new ArgumentNullException($"{nameof(functionalInterface)}");
            }

            SetInterfaces(new List<ILiveBusInterface>(BusInterfaces) { busInterface });
        }

        /// <summary>
        /// Register a bus interface.
        /// </summary>
        /// <param name="busInterface">The interface to register.</param>
        /// <param name="functionalInterface">The object for functional access.</param>
        public void AddBusInterface(ILiveBusInterface busInterface, IRelayInterface functionalInterface)
        {
            if (functionalInterface == null)
            {
                throw new ArgumentNullException($"{nameof(functionalInterface)}");
            }

            SetInterfaces(new List<ILiveBusInterface>(BusInterfaces) { busInterface });
        }

        /// <summary>
        /// Register a bus interface.
        /// </summary>
        /// <param name="busInterface">The interface to register.</param>
        /// <param name="functionalInterface">The object for functional access.</param>
        internal void AddBusInterface(ILiveBusInterface busInterface, ITorverexDmxRdmInterface functionalInterface)
        {
            if (functionalInterface == null)
            {
                throw new ArgumentNullException($"{nameof(functionalInterface)}");
            }

            SetInterfaces(new List<ILiveBusInterface>(BusInterfaces) { busInterface });
        }
    }
}
