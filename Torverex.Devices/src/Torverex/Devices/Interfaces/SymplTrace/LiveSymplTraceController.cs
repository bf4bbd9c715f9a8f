/*
 * Represents one discovered controller as a live interface that always reports itself online. Its
 * availability, connection and keep-alive state are driven from outside through its internal
 * methods. SetAvailable hands it the current connection, through which identification, restart,
 * reset, device-info and other messages go, and each send is skipped while no connection is set.
 * Discovery updates and UpdateDeviceAlive refill a keep-alive counter that CheckAlive drains. A
 * system device can be attached, and a different one is refused until RemoveSystemDevice or
 * Dispose clears it.
 */
using System;
using System.Net;
using Torverex.Contracts.Internal.Devices;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.SymplTrace;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.Interfaces.Protocols.MDns.Topology;
using Torverex.Devices.Interfaces.SymplTrace.Topology;
using Newtonsoft.Json.Linq;
using Torverex.Devices.Configuration.Types;

namespace Torverex.Devices.Interfaces.SymplTrace {
    internal sealed class LiveSymplTraceController : LiveInterface<string>, IManagedSymplTraceMasterDevice, ILiveSymplTraceController<string> {
        /// <summary>
        /// Number of CheckAlive calls that may return true without a refill before it starts
        /// reporting false.
        /// </summary>
        private const int KeepAliveMax = 5;

        private ISystemDevice _systemDevice;
        private SymplTraceConnection _connection;
        private bool _isDisposed;
        private bool _isDeviceNotificationEnabled;

        private bool _isAvailable = true;
        private volatile int _keepAliveCounter = KeepAliveMax;

        public LiveSymplTraceController(
                IDevicesManager owner,
                ISystemDeviceType systemDeviceType,
                string identifier,
                IPAddress ip,
                string name)
            : base(owner, LiveDeviceType.SymplTraceController) {
            this.SystemDeviceType = systemDeviceType;
            this.Identifier = identifier;
            this.DeviceConfiguration = new SymplTraceControllerDeviceConfiguration(identifier, ip, name);
        }

        public void Dispose() {
            this.Dispose(true);
        }

        private void Dispose(bool disposing) {
            if (!this._isDisposed) {
                if (disposing) {
                    this.RemoveSystemDevice();
                }

                this._isDisposed = true;
            }
        }

        public ISystemDeviceType SystemDeviceType { get; }

        public override bool IsOnline {
            get {
                return true;
            }
        }

        public override bool IsAvailable {
            get {
                return this._isAvailable;
            }
        }

        public override bool IsDeviceNotificationEnabled {
            get {
                return this._isDeviceNotificationEnabled;
            }
            // The flag is stored even without a connection. Only when a connection exists is
            // SetIdentificationMode sent, for device 0, with the new value.
            set {
                this._isDeviceNotificationEnabled = value;

                this._connection?.SendMessage(SymplTraceMessageType.SetIdentificationMode, new JObject {
                    ["device"] = 0,
                    ["enabled"] = value,
                });
            }
        }

        public override IDeviceConfiguration DeviceConfiguration {
            get;
            protected set;
        }

        public override void AssignSystemDevice(ISystemDevice systemDevice) {
            // Re-assigning the same instance is allowed. While one is held, a different instance,
            // including null, throws.
            if (this._systemDevice != null && !ReferenceEquals(systemDevice, this._systemDevice)) {
                throw new ArgumentException("This interface is configured for a different system device.", "systemDevice");
            }

            this._systemDevice = systemDevice;

            // If an mDNS-discoverable bus interface is found, it gets this controller's identifier
            // as its attribute value.
            IAttributedElement busInterface = systemDevice.FindSoleInterface(MDnsDiscoverableBusInterface.Type);
            busInterface?.SetAttributeValue(MDnsDiscoverableBusInterface.AttributeIdentifier, this.Identifier);
        }

        public override void RemoveSystemDevice() {
            this._systemDevice = null;
        }

        public void RestartDevice() {
            this._connection?.SendMessage(SymplTraceMessageType.RestartDeviceRequest, null);
        }

        public void ResetToDefaults() {
            this._connection?.SendMessage(SymplTraceMessageType.ResetConfigRequest, null);
        }

        internal void SendMessage(SymplTraceMessageType messageType, JObject payload = null) {
            this._connection?.SendMessage(messageType, payload);
        }

        /// <summary>
        /// The connection, the flag and the event are all updated on every call, even when
        /// availability is unchanged. A null connection turns later sends into no-ops.
        /// </summary>
        internal void SetAvailable(bool isAvailable, SymplTraceConnection connection) {
            this._connection = connection;
            this._isAvailable = isAvailable;
            this.OnIsAvailableChanged(EventArgs.Empty);
        }

        internal void UpdateDeviceAlive() {
            this._keepAliveCounter = KeepAliveMax;
        }

        internal void NotifyFromDevice() {
            this.OnDeviceNotificationOccured();
        }

        internal void NotifyNameChange(string oldName, string newName) {
            this.OnDeviceNameChanged(new ValueChangedEventArgs<string>(oldName, newName));
        }

        /// <summary>
        /// A discovery sighting counts as a sign of life, so the counter is refilled before the
        /// address and name are updated on the configuration created in the constructor.
        /// </summary>
        internal void UpdateFromDiscovery(IPAddress ip, string name) {
            this._keepAliveCounter = KeepAliveMax;
            ((SymplTraceControllerDeviceConfiguration)this.DeviceConfiguration)?.UpdateDeviceInfo(ip, name);
        }

        /// <summary>
        /// Requests fresh device info, then spends one keep-alive credit. Starting from 5, calls
        /// return true five times (5, 4, 3, 2, 1 are above zero) and false from the sixth call on,
        /// until UpdateDeviceAlive or UpdateFromDiscovery refills the counter.
        /// </summary>
        internal bool CheckAlive() {
            this._connection?.SendMessage(SymplTraceMessageType.DeviceInfoRequest, null);

            return this._keepAliveCounter-- > 0;
        }

        internal void EnsureBusInterfaces() {
            this.SetInterfaces(new LiveBusInterface[]
            {
                new LiveBusInterface(this, SymplTraceSensorBus.MasterBusInterfaceType),
            });
        }

        /// <summary>
        /// The base handling runs first, then the mute state is copied to the connection if there
        /// is one.
        /// </summary>
        protected override void OnIsMutedChanged(bool mute) {
            base.OnIsMutedChanged(mute);

            if (this._connection != null) {
                this._connection.IsMuted = mute;
            }
        }
    }
}
