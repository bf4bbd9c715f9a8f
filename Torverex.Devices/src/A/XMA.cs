using System;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Configuration;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.Interfaces.SymplTrace;
using Torverex.Devices.Interfaces.SymplTrace.Topology;
using Newtonsoft.Json.Linq;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.SymplTrace;
using Torverex.Devices.Configuration.Types;

namespace A
{
    /// <summary>
    ///     A sensor box on the bus of a SymplTrace controller.
    /// </summary>
    internal sealed class XMA : LiveDevice<string>, ISymplTraceSensorBox, IDisposable
    {
        private readonly AMA controllerService;
        private SystemDevice assignedSystemDevice;
        private bool notificationsEnabled;

        private bool isDisposed;

        private readonly SystemDeviceType systemDeviceType;
        private readonly KMA deviceInfo;

        /// <summary>
        /// Initializes a new instance of the <see cref="XMA" /> class.
        /// </summary>
        /// <param name="devicesManager">The devices manager.</param>
        /// <param name="type">The system device type.</param>
        /// <param name="sensorBoxInfo">The sensor box information.</param>
        /// <param name="controllerService">The controller service.</param>
        public XMA(DevicesManager devicesManager, SystemDeviceType type, KMA sensorBoxInfo, AMA controllerService)
            : base(devicesManager, LiveDeviceType.SymplTraceSensor)
        {
            this.controllerService = controllerService;
            deviceInfo = sensorBoxInfo;

            systemDeviceType = type;
            Identifier = sensorBoxInfo.Identifier;
            DeviceConfiguration = new SymplTraceSensorBoxDeviceConfiguration(this);
            // The default name ends with the box's bus index, so two boxes with different indices
            // get different names.
            this.DeviceConfiguration.SetPropertyValue((PropertyDescriptor<string>)DeviceConfiguration.NameProperty, KAE.H(45460) + sensorBoxInfo.SensorBoxIndex);

            AssignBusInterfaces(new LiveBusInterface(this, SymplTraceSensorBus.SlaveBusInterfaceType));

            // The handler is removed in Dispose; otherwise the service would keep this box alive
            // and keep forwarding readings to it.
            this.controllerService.SensorDataTransmitted += OnSensorDataTransmitted;
        }

        /// <summary>
        ///     Gets the system device type.
        /// </summary>
        public SystemDeviceType SystemDeviceType => systemDeviceType;

        /// <summary>
        ///     Gets a value indicating whether the interface is online.
        /// </summary>
        public override bool IsOnline => true;

        /// <summary>
        ///     Gets a value indicating whether the interface is available.
        /// </summary>
        public override bool IsAvailable => true;

        /// <summary>
        ///     Gets or sets a value indicating whether device notifications are enabled.
        /// </summary>
        public override bool IsDeviceNotificationEnabled
        {
            get => notificationsEnabled;

            set
            {
                notificationsEnabled = value;
                // Notification changes are sent through the main device, with this box's bus index
                // addressing the box.
                this.DeviceInfo.MainDevice.J(BMA.HU, new JObject()
                {
                    {KAE.H(39746), this.DeviceInfo.SensorBoxIndex},
                    {KAE.H(45209), value},
                });
            }
        }

        /// <summary>
        ///     Gets the configuration of the device.
        /// </summary>
        public override IDeviceConfiguration DeviceConfiguration { get; protected set; }

        internal KMA DeviceInfo => deviceInfo;

        
        public event EventHandler<ValueEventArgs<SymplTraceSensorData>> SensorDataTransmitted;

        // Implementation of IDisposable

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        ///     Cleans up resources of this object.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (this.isDisposed) return;

            if (disposing)
            {
                controllerService.SensorDataTransmitted -= OnSensorDataTransmitted;

                ((IDisposable)DeviceConfiguration).Dispose();
            }

            this.isDisposed = true;
        }

        public void UpdateAllSensorData()
        {
            controllerService.UpdateAllSensorData();
        }


        /// <summary>
        ///     Assigns a system device to this device.
        /// </summary>
        /// <param name="systemDevice">The system device.</param>
        public override void AssignSystemDevice(ISystemDevice systemDevice)
        {
            // Reassigning the same system device is allowed; a different one throws until
            // RemoveSystemDevice clears the current assignment.
            if (assignedSystemDevice != null && systemDevice != assignedSystemDevice)
            {
                throw new ArgumentException(KAE.H(45343), KAE.H(35924));
            }

            assignedSystemDevice = (SystemDevice)systemDevice;

            systemDevice.FindSoleInterface(SymplTraceSensorBus.SlaveBusInterfaceType)?.SetAttributeValue(SymplTraceSensorBus.AttributeIdentifier, Identifier);
        }

        /// <summary>
        ///     Removes the system device from this device.
        /// </summary>
        public override void RemoveSystemDevice()
        {
            assignedSystemDevice = null;
        }

        private void OnSensorDataTransmitted(object sender, ValueEventArgs<SymplTraceSensorData> e)
        {
            // Every box subscribes to the same service event, so each one filters for readings
            // whose sensor belongs to its own box info, comparing by reference.
            if (e.Value.DeviceInfo.Parent == this.DeviceInfo)
            {
                SensorDataTransmitted?.Invoke(this, e);
            }
        }
    }
}
