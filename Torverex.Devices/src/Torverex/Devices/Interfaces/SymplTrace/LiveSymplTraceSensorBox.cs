/*
 * Presents one sensor box on a SymplTrace controller as a live device of its own. The constructor
 * names the device after the box index, gives it a single slave bus interface and subscribes to
 * the shared controller's sensor-data event. The handler for that event re-raises only data whose
 * sensor belongs to this box, and Dispose removes the subscription. Toggling notifications sends a
 * message through the main live controller, while full sensor refreshes go through the shared
 * controller. AssignSystemDevice binds one system device at a time and copies the box identifier
 * onto that device's bus interface; RemoveSystemDevice frees the slot for another.
 */
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Configuration;
using Torverex.Devices.Configuration.Attributes;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.SymplTrace;
using Torverex.Devices.DeviceManagement;
using System;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Interfaces.SymplTrace.Topology;
using Newtonsoft.Json.Linq;


namespace Torverex.Devices.Interfaces.SymplTrace
{
    /// <summary>
    /// Represents the live view of a sensor box device.
    /// </summary>
    internal sealed class LiveSymplTraceSensorBox : LiveDevice<string>, ISymplTraceSensorBox, IDisposable
    {
        /// <summary>
        /// Shared controller that raises sensor data for every box on it. This box subscribes to
        /// that event and also sends its full-refresh requests through this controller.
        /// </summary>
        private readonly SymplTraceController _symplTraceController;


        /// <summary>
        /// System device bound by AssignSystemDevice. It is null before the first assignment and
        /// after RemoveSystemDevice.
        /// </summary>
        private ISystemDevice _systemDevice;

        /// <summary>
        /// Last value written through IsDeviceNotificationEnabled. The getter returns only this
        /// local copy and never reads the setting back from the hardware.
        /// </summary>
        private bool _isDeviceNotificationEnabled;

        /// <summary>
        /// Turns repeated Dispose calls into no-ops, so the event handler is removed only once.
        /// </summary>
        private bool _isDisposed;



        /// <summary>
        /// Constructs an instance of the class.
        /// </summary>
        /// <param name="owner">The parent device.</param>
        /// <param name="systemDeviceType">The logical device type.</param>
        /// <param name="deviceInfo">Device info.</param>
        /// <param name="symplTraceController">The parent SymplTrace controller.</param>
        public LiveSymplTraceSensorBox(IDevicesManager owner, ISystemDeviceType systemDeviceType, SensorBoxDeviceInfo deviceInfo, SymplTraceController symplTraceController)
            : base(owner, LiveDeviceType.SymplTraceSensor)
        {
            // Subscribed to at the end of the constructor and unsubscribed in Dispose.
            _symplTraceController = symplTraceController;

            DeviceInfo = deviceInfo;

            SystemDeviceType = systemDeviceType;
            Identifier = deviceInfo.Identifier;

            // The configuration must exist before its name can be set on the next line. The name
            // is built from the box index, so index 2 gives "Sensor Box 2".
            DeviceConfiguration = new SymplTraceSensorBoxDeviceConfiguration(this);
            DeviceConfiguration.SetPropertyValue(DeviceConfiguration.NameProperty, "Sensor Box " + deviceInfo.SensorBoxIndex);

            SetInterfaces(new[] { new LiveBusInterface(this, SymplTraceSensorBus.SlaveBusInterfaceType) });

            // Until Dispose runs, the controller holds a reference to this box and calls its
            // handler for every sensor update on any box.
            _symplTraceController.SensorDataTransmitted += HandleSymplTraceControllerSensorDataTransmitted;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    // Removing the handler stops the controller from calling into a disposed box.
                    // The configuration is disposed only if it implements IDisposable.
                    _symplTraceController.SensorDataTransmitted -= HandleSymplTraceControllerSensorDataTransmitted;
                    (DeviceConfiguration as IDisposable)?.Dispose();
                }

                _isDisposed = true;
            }
        }

        #region ISymplTraceSensorBox Members

        /// <summary>
        /// Contains the system device type.
        /// </summary>
        public ISystemDeviceType SystemDeviceType { get; }


        /// <summary>
        /// Always true, whatever the state of the controller's connection.
        /// </summary>
        public override bool IsOnline => true;

        public override bool IsAvailable => true;

        public override bool IsDeviceNotificationEnabled
        {
            get => _isDeviceNotificationEnabled;

            set
            {
                // The local value is stored before the message goes out, and no reply is awaited.
                // The cast on the next line throws InvalidCastException if the main device is not
                // a LiveSymplTraceController.
                _isDeviceNotificationEnabled = value;

                // Send command
                var liveController = (LiveSymplTraceController) DeviceInfo.MainDevice;
                // The payload identifies the box by its index and carries the requested flag.
                liveController.SendMessage(SymplTraceMessageType.SensorBoxDeviceNotificationEnableRequest, new JObject
                {
                    ["device"] = DeviceInfo.SensorBoxIndex,
                    ["enabled"] = value,
                });
            }
        }

        public override IDeviceConfiguration DeviceConfiguration { get; protected set; }

        #endregion


        /// <summary>
        /// Contains the device info.
        /// </summary>
        internal SensorBoxDeviceInfo DeviceInfo { get; }


        /// <summary>
        /// Notifies that one or multiple sensors have updated their data.
        /// </summary>
        public event EventHandler<ValueEventArgs<SymplTraceSensorData>> SensorDataTransmitted;



        /// <summary>
        /// Updates sensor data for all attached sensors.
        /// </summary>
        public void UpdateAllSensorData()
        {
            // No box index is passed, so the refresh is not narrowed to this box's sensors.
            _symplTraceController.UpdateAllSensorData();
        }


        #region ILiveDevice Members

        public override void AssignSystemDevice(ISystemDevice systemDevice)
        {
            // Assigning the same device again is allowed. A different device is rejected until
            // RemoveSystemDevice has cleared the current one.
            if (_systemDevice != null && systemDevice != _systemDevice)
                throw new ArgumentException("This endpoint is configured for a different system device.", nameof(systemDevice));

            _systemDevice = systemDevice;

            // Assign attributes
            var busInterface = systemDevice.FindSoleInterface(SymplTraceSensorBus.SlaveBusInterfaceType);
            // The identifier attribute is written only when a slave bus interface is found; the
            // null-conditional skips it otherwise.
            busInterface?.SetAttributeValue(SymplTraceSensorBus.AttributeIdentifier, Identifier);
        }

        public override void RemoveSystemDevice()
        {
            // Clearing the field lets AssignSystemDevice accept a different system device next
            // time.
            _systemDevice = null;
        }

        #endregion


        /// <summary>
        /// Called for sensor data from every box on the controller. The parent comparison with ==
        /// keeps only data that belongs to this box.
        /// </summary>
        private void HandleSymplTraceControllerSensorDataTransmitted(object sender, ValueEventArgs<SymplTraceSensorData> e)
        {
            // Forward event from controller, if it refers to a sensor on this box
            if (e.Value.DeviceInfo.Parent == DeviceInfo)
                SensorDataTransmitted?.Invoke(this, e);
        }
    }
}
