/*
 * Represents one sensor box of a SymplTrace controller as a live device that always reports itself
 * online and available. The constructor takes its identifier from the device info, names it
 * "SensorBox" plus the box index, attaches a single slave bus interface and subscribes to the
 * sensor data source. Incoming sensor data is filtered to entries whose parent is this box's
 * device info and re-raised with the box as sender. Turning device notification on or off sends a
 * package through the main device carrying the box index and the new state. Dispose unsubscribes
 * from the source and disposes the configuration.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.SymplTrace;
using Torverex.Devices.Interfaces.SymplTrace;
using Torverex.Devices.Interfaces.SymplTrace.Topology;
using Torverex.Devices.Configuration.Types;

namespace A
{
    internal sealed class SymplTraceLiveSensorBox : MJD<string>, ISymplTraceSensorBox, IDisposable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly LXY sensorDataSource;
        /// <summary>
        /// Set by AssignSystemDevice; a different device is rejected until RemoveSystemDevice
        /// clears it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ISystemDevice assignedSystemDevice;
        /// <summary>
        /// Local copy only; the controller is told of each change through the property setter.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isDeviceNotificationEnabled;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool disposed;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ISystemDeviceType systemDeviceType;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IDeviceConfiguration deviceConfiguration;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly YND deviceInfo;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private EventHandler<ValueEventArgs<SymplTraceSensorData>> sensorDataTransmitted;

        /// <summary>
        /// The configuration must exist before its name property can be set, and the data source
        /// subscription is made last, after identifier and configuration are in place.
        /// </summary>
        public SymplTraceLiveSensorBox(IDevicesManager devicesManager, ISystemDeviceType systemDeviceType, YND deviceInfo, LXY sensorDataSource)
          : base(devicesManager, LiveDeviceType.SymplTraceSensorBox)
        {
            this.sensorDataSource = sensorDataSource;
            this.deviceInfo = deviceInfo;
            this.systemDeviceType = systemDeviceType;
            this.Identifier = deviceInfo.Identifier;
            this.DeviceConfiguration = new SymplTraceSensorBoxDeviceConfiguration(this);
            this.DeviceConfiguration.SetPropertyValue<string>(this.DeviceConfiguration.NameProperty, string.Concat("SensorBox ", deviceInfo.SensorBoxIndex.ToString()));
            this.MY(new List<ILiveBusInterface>() { new KJD(this, SymplTraceSensorBus.SlaveBusInterfaceType) });
            this.sensorDataSource.SensorDataTransmitted += new EventHandler<ValueEventArgs<SymplTraceSensorData>>(this.OnSensorDataTransmitted);
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Repeated calls do nothing; with disposing false only the flag is set. Unsubscribing with
        /// a new delegate works because delegates to the same method on the same target compare
        /// equal.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (this.disposed)
                return;
            if (disposing)
            {
                this.sensorDataSource.SensorDataTransmitted -= new EventHandler<ValueEventArgs<SymplTraceSensorData>>(this.OnSensorDataTransmitted);
                ((IDisposable) this.DeviceConfiguration)?.Dispose();
            }
            this.disposed = true;
        }

        public ISystemDeviceType SystemDeviceType
        {
            [DebuggerNonUserCode] get
            {
                return this.systemDeviceType;
            }
        }

        /// <summary>
        /// Constant true; no connection state is consulted.
        /// </summary>
        public override bool IsOnline
        {
            [DebuggerNonUserCode] get
            {
                return true;
            }
        }

        public override bool IsAvailable
        {
            [DebuggerNonUserCode] get
            {
                return true;
            }
        }

        public override bool IsDeviceNotificationEnabled
        {
            [DebuggerNonUserCode] get
            {
                return this.isDeviceNotificationEnabled;
            }
            // Every set sends the package, even when the value is unchanged, and the main device
            // must be a TXY or the cast throws InvalidCastException. For box index 3 being
            // enabled, the payload is {"index": 3, "enabled": true}.
            [DebuggerNonUserCode] set
            {
                this.isDeviceNotificationEnabled = value;
                ((TXY) this.DeviceInfo.MainDevice).MY((IXY) (ushort) 260, new Newtonsoft.Json.Linq.JObject()
                {
                    ["index"] = (Newtonsoft.Json.Linq.JToken)this.DeviceInfo.SensorBoxIndex,
                    ["enabled"] = (Newtonsoft.Json.Linq.JToken)value
                });
            }
        }

        public override IDeviceConfiguration DeviceConfiguration
        {
            [DebuggerNonUserCode] get
            {
                return this.deviceConfiguration;
            }
            [DebuggerNonUserCode] protected set
            {
                this.deviceConfiguration = value;
            }
        }

        internal YND DeviceInfo
        {
            [DebuggerNonUserCode] get
            {
                return this.deviceInfo;
            }
        }

        /// <summary>
        /// Same compare-and-retry subscription as the other events: the combined delegate is stored
        /// only if the field has not changed since it was read.
        /// </summary>
        public event EventHandler<ValueEventArgs<SymplTraceSensorData>> SensorDataTransmitted
        {
            add
            {
                EventHandler<ValueEventArgs<SymplTraceSensorData>> eventHandler = this.sensorDataTransmitted;
                EventHandler<ValueEventArgs<SymplTraceSensorData>> comparand;
                do
                {
                    comparand = eventHandler;
                    EventHandler<ValueEventArgs<SymplTraceSensorData>> value_1 = (EventHandler<ValueEventArgs<SymplTraceSensorData>>)Delegate.Combine((Delegate)comparand, (Delegate)value);
                    eventHandler = Interlocked.CompareExchange<EventHandler<ValueEventArgs<SymplTraceSensorData>>>(ref this.sensorDataTransmitted, value_1, comparand);
                }
                while ((object)eventHandler != (object)comparand);
            }
            [DebuggerNonUserCode] remove
            {
                EventHandler<ValueEventArgs<SymplTraceSensorData>> eventHandler = this.sensorDataTransmitted;
                EventHandler<ValueEventArgs<SymplTraceSensorData>> comparand;
                do
                {
                    comparand = eventHandler;
                    EventHandler<ValueEventArgs<SymplTraceSensorData>> value_1 = (EventHandler<ValueEventArgs<SymplTraceSensorData>>)Delegate.Remove((Delegate)comparand, (Delegate)value);
                    eventHandler = Interlocked.CompareExchange<EventHandler<ValueEventArgs<SymplTraceSensorData>>>(ref this.sensorDataTransmitted, value_1, comparand);
                }
                while ((object)eventHandler != (object)comparand);
            }
        }

        /// <summary>
        /// Forwards the request to the sensor data source.
        /// </summary>
        public void UpdateAllSensorData()
        {
            this.sensorDataSource.UpdateAllSensorData();
        }

        /// <summary>
        /// Assigning the same device again is allowed and rewrites the identifier attribute.
        /// </summary>
        public override void AssignSystemDevice(ISystemDevice systemDevice)
        {
            if (this.assignedSystemDevice != null && systemDevice != this.assignedSystemDevice)
                throw new ArgumentException("The sensorBox cannot assigned to another 'Core.SystemDevices.SystemDevice'. The link to the original system device remains.", "systemDevice");
            // The link is stored before the attribute is written; if FindSoleInterface yields
            // null, the null-conditional call skips the write.
            this.assignedSystemDevice = systemDevice;
            ((IAttributedElement) systemDevice.FindSoleInterface(SymplTraceSensorBus.SlaveBusInterfaceType))?.SetAttributeValue<string>(SymplTraceSensorBus.AttributeIdentifier, this.Identifier);
        }

        /// <summary>
        /// Only drops the link; the identifier attribute written on assignment stays on the system
        /// device.
        /// </summary>
        public override void RemoveSystemDevice()
        {
            this.assignedSystemDevice = (ISystemDevice) null;
        }

        /// <summary>
        /// Only entries whose DeviceInfo.Parent equals this box's DeviceInfo, compared with !=, are
        /// re-raised, with this box as sender and the original arguments passed through.
        /// </summary>
        [DebuggerNonUserCode]
        private void OnSensorDataTransmitted(object sender, ValueEventArgs<SymplTraceSensorData> e)
        {
            if (e.Value.DeviceInfo.Parent != this.DeviceInfo)
                return;
            this.sensorDataTransmitted?.Invoke((object)this, e);
        }
    }
}
