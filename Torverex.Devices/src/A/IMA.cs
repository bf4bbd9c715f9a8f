using System;
using System.Net;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Configuration;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.Interfaces.Protocols.MDns.Topology;
using Torverex.Devices.Interfaces.SymplTrace;
using Torverex.Devices.Interfaces.SymplTrace.Topology;
using log4net;
using Newtonsoft.Json.Linq;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Configuration.Types;

namespace A
{
    internal sealed class IMA : LiveInterface<string>, IManagedSymplTraceMasterDevice, IDisposable
    {
        private readonly SystemDeviceType systemDeviceType;
        private SystemDevice assignedSystemDevice;
        private NQA controllerService;
        
        private bool isDisposed;

        private bool notificationsEnabled;
        private bool isAvailable = true;
        private volatile int remainingPollAttempts = 5;

        /// <summary>
        /// Initializes a new instance of the <see cref="IMA"/> class.
        /// </summary>
        public IMA(DevicesManager devicesManager, SystemDeviceType type, string identifier, IPAddress address, string firmwareVersion)
            : base(devicesManager, LiveDeviceType.SymplTraceController)
        {
            systemDeviceType = type;
            Identifier = identifier;
            DeviceConfiguration = new SymplTraceControllerDeviceConfiguration(identifier, address, firmwareVersion);
        }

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
            // Disposing only releases the system device assignment; the controller service is not
            // disposed here.
            if (this.isDisposed) return;

            if (disposing)
            {
                RemoveSystemDevice();
            }

            this.isDisposed = true;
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
        public override bool IsAvailable => isAvailable;

        /// <summary>
        ///     Gets or sets a value indicating whether device notifications are enabled.
        /// </summary>
        public override bool IsDeviceNotificationEnabled
        {
            get => notificationsEnabled;

            set
            {
                notificationsEnabled = value;
                // Box index 0 stands for the controller itself. If no service is attached yet, the
                // flag is stored but nothing is sent.
                this.controllerService?.H(BMA.HU, new JObject()
                {
                    {KAE.H(39746), 0},
                    {KAE.H(45209), value},
                });
            }
        }

        /// <summary>
        ///     Gets the configuration of the device.
        /// </summary>
        public override IDeviceConfiguration DeviceConfiguration { get; protected set; }

        /// <summary>
        ///     Assigns a system device to this device.
        /// </summary>
        /// <param name="systemDevice">The system device.</param>
        public override void AssignSystemDevice(ISystemDevice systemDevice)
        {
            // Assigning the same system device again is allowed; a different one throws until
            // RemoveSystemDevice clears the current assignment.
            if (this.assignedSystemDevice != null && systemDevice != this.assignedSystemDevice)
            {
                throw new ArgumentException(KAE.H(45224), KAE.H(35924));
            }

            this.assignedSystemDevice = (SystemDevice)systemDevice;

            systemDevice.FindSoleInterface(MDnsDiscoverableBusInterface.Type)?.SetAttributeValue(MDnsDiscoverableBusInterface.AttributeIdentifier, Identifier);
        }

        /// <summary>
        ///     Removes the system device from this device.
        /// </summary>
        public override void RemoveSystemDevice()
        {
            this.assignedSystemDevice = null;
        }

        /// <summary>
        ///     Restarts the device by causing it to reboot.
        /// </summary>
        public void RestartDevice()
        {
            this.controllerService?.H(BMA.KV, null);
        }

        /// <summary>
        ///     Resets the device to factory defaults.
        /// </summary>
        public void ResetToDefaults()
        {
            this.controllerService?.H(BMA.IV, null);
        }

        internal void J(BMA ControllerOperationCode, JObject ControllerOperation = null)
        {
            controllerService?.H(ControllerOperationCode, ControllerOperation);
        }

        /// <summary>
        /// Both the controller service and the availability state are replaced before the event
        /// fires, so handlers see the new state.
        /// </summary>
        internal void J(bool IsAvailable, NQA controllerService)
        {
            this.controllerService = controllerService;
            this.isAvailable = IsAvailable;
            FireIsAvailableChanged(EventArgs.Empty);
        }

        internal void J()
        {
            // Resets the poll budget, so further polls report success again.
            this.remainingPollAttempts = 5;
        }

        internal void O()
        {
            this.FireDeviceNotificationOccurred();
        }

        internal void V(string AttributeNewValue, string AttributeOldValue)
        {
            this.FireDeviceNameChanged(new ValueChangedEventArgs<string>(AttributeNewValue, AttributeOldValue));
        }

        /// <summary>Merges the endpoint information.</summary>
        /// <param name="ipAddress">The IP address.</param>
        /// <param name="endpointPath">The endpoint path.</param>
        internal void J(IPAddress ipAddress, string endpointPath)
        {
            // New endpoint information counts as a sign of life, so the poll budget is refilled
            // here as well.
            this.remainingPollAttempts = 5;
            (DeviceConfiguration as SymplTraceControllerDeviceConfiguration)?.I(ipAddress, endpointPath);
        }

        internal bool bxf()
        {
            this.controllerService?.H(BMA.ID, null);
            // Post-decrement: the poll request is always sent, but this returns true only five
            // times after each reset of the counter. After that it returns false, and the counter
            // keeps going below zero.
            return remainingPollAttempts-- > 0;
        }

        internal void S()
        {
            this.AssignBusInterfaces(new LiveBusInterface(this, SymplTraceSensorBus.MasterBusInterfaceType));
        }

        /// <summary>
        ///     Fires the event when this interface is Muted or Un-Muted.
        /// </summary>
        /// <param name="mute">if set to <c>true</c> the interface is muted.</param>
        protected override void OnIsMutedChanged(bool mute)
        {
            base.OnIsMutedChanged(mute);

            // The mute state is passed on only if a service is attached; a service attached later
            // does not receive the current mute state.
            if (controllerService != null)
            {
                controllerService.IsMuted = mute;
            }
        }
    }
}
