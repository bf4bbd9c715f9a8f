/*
 * Keeps the sensor-bus model of each SymplTrace controller in step with what the controller
 * reports. When a controller is added, the repository subscribes to its events and requests its
 * topology. Each topology report connects new sensor boxes to the controller's slave role and
 * removes boxes that are no longer reported. Sensor readings and tracking-tag detections go to the
 * data collector and are then re-raised to this repository's own subscribers. Adding and removing
 * devices ends by scheduling a master/slave reevaluation on a pool thread through the
 * synchronization target. While closing, that reevaluation is only flagged as pending.
 */
using A;
namespace Torverex.Devices.Interfaces.SymplTrace
{
    using Torverex.Contracts.Internal.Common;
    using Torverex.Contracts.Internal.Threading;
    using Torverex.Devices.Configuration;
    using Torverex.Devices.Contracts.Internal.Configuration;
    using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
    using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
    using Torverex.Devices.Contracts.Internal.Configuration.Types;
    using Torverex.Devices.Contracts.Internal.DeviceManagement;
    using Torverex.Devices.Contracts.Internal.Interfaces;
    using Torverex.Devices.Contracts.Internal.Interfaces.SymplTrace;
    using Torverex.Devices.DataCollection;
    using Torverex.Devices.DeviceManagement;
    using Torverex.Devices.Interfaces.SymplTrace.Topology;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Threading.Tasks;

    internal sealed partial class SymplTraceInterfaceRepository : FunctionalInterfaceRepository<ISymplTraceController>, ISymplTraceInterfaceRepository, IFunctionalInterfaceRepository<ISymplTraceController>
    {
        private readonly IDevicesManager _devicesManager;
        private readonly ISynchronizationTarget _synchronizationTarget;
        private readonly IDataCollector _dataCollector;
        /// <summary>
        /// Both flags are volatile so that a write on one thread is seen by handlers running on
        /// others without a lock; when _closing is set, the add and remove handlers record a
        /// pending reevaluation in _closingReEvaluate instead of starting one.
        /// </summary>
        private volatile bool _closing;
        private volatile bool _closingReEvaluate;

        public SymplTraceInterfaceRepository(ISystemModel model, IDevicesManager devicesManager, FunctionalInterfaceProvider provider, ISynchronizationTarget synchronizationTarget, IDataCollector dataCollector)
            : base(model, devicesManager, provider)
        {
            this._devicesManager = devicesManager;
            this._synchronizationTarget = synchronizationTarget;
            this._dataCollector = dataCollector;
        }

        public event EventHandler<ValueEventArgs<SymplTraceSensorData>> SensorDataTransmitted;

        public event EventHandler<ValueEventArgs<JObject>> TrackingTagDetectionTransmitted;

        protected override void OnInterfaceAdded(ISymplTraceController monitoredInterface)
        {
            // Only the concrete SymplTraceController exposes the topology and data events, so
            // other implementations skip the event wiring but still reach the reevaluation below.
            var controller = monitoredInterface as SymplTraceController;
            if (null != controller)
            {
                controller.SensorBusTopologyChanged += this.OnControllerEndpointInterfacesChanged;
                controller.SensorDataTransmitted += this.OnSensorDataTransmitted;
                controller.TrackingTagDetectionTransmitted += this.OnTrackingTagDetectionTransmitted;

                // The handlers are attached before this request, so a topology report triggered by
                // it is not missed.
                controller.RefreshSensorBusTopology();
            }

            // Workaround:
            // This handler should ideally be synchronously executed here.
            // Unfortunately monitoring a device triggers setting up some
            // state for the device at the integrating system (e.g. starts
            // some bus monitoring). This state setup currently is not
            // possible in a synchronous way due to the pessimistic process
            // model (see also consideration of horizontal scalability).
            if (this._closing)
            {
                this._closingReEvaluate = true;
                return;
            }

            // Task.Run returns at once so the caller is not blocked; the actual work is routed
            // through the synchronization target by ReevaluateMasterAndSlaveDeviceConnections.
            Task.Run(this.ReevaluateMasterAndSlaveDeviceConnections);
        }

        protected override void OnInterfaceRemoved(ISymplTraceController monitoredInterface)
        {
            var controller = monitoredInterface as SymplTraceController;
            if (null != controller)
            {
                // These mirror the subscriptions in OnInterfaceAdded so a removed controller no
                // longer feeds this repository.
                controller.SensorBusTopologyChanged -= this.OnControllerEndpointInterfacesChanged;
                controller.SensorDataTransmitted -= this.OnSensorDataTransmitted;
                controller.TrackingTagDetectionTransmitted -= this.OnTrackingTagDetectionTransmitted;
            }

            // Tears down every sensor box on the controller's bus. The slaves are first collected
            // into a list, so the disconnect loop does not walk slaves.Devices itself.
            var masterDevice = monitoredInterface.LiveInterface.FindSoleInterface(SymplTraceSensorBus.MasterBusInterfaceType);
            if (null != masterDevice)
            {
                var bus = masterDevice.BusConnection?.Bus;
                var slaves = bus?.GetRole(SymplTraceSensorBus.SlaveRole);

                var liveSlaveDevices = new List<LiveSymplTraceSensorBox>();
                if (slaves != null)
                {
                    foreach (var itf in slaves.Devices)
                    {
                        // This assumes every device on the slave role is a
                        // LiveSymplTraceSensorBox; any other device type throws
                        // InvalidCastException.
                        liveSlaveDevices.Add((LiveSymplTraceSensorBox)(itf.Device));
                    }
                }

                for (var i = 0; i < liveSlaveDevices.Count; ++i)
                {
                    var device = liveSlaveDevices[i];
                    var busInterface = device.FindSoleInterface(SymplTraceSensorBus.SlaveBusInterfaceType);
                    if (null != busInterface)
                    {
                        slaves?.Disconnect(busInterface);
                        this._devicesManager.RemoveLiveDevice(device);
                    }

                    // Each box is disposed whether or not a slave bus interface was found for it.
                    device.Dispose();
                }

                // Workaround:
                // This handler should ideally be synchronously executed here.
                // Unfortunately discovering a device triggers setting up some
                // state for the device at the integrating system (e.g. starts
                // some bus monitoring). This state setup currently is not
                // possible in a synchronous way due to the pessimistic process
                // model (see also consideration of horizontal scalability).
                if (this._closing)
                {
                    this._closingReEvaluate = true;
                    return;
                }

                Task.Run(this.ReevaluateMasterAndSlaveDeviceConnections);
            }
        }

        /// <summary>
        /// e.Value is the controller's complete current list of sensor boxes, so this handler
        /// computes a difference against the boxes already on the bus instead of appending.
        /// </summary>
        private void OnControllerEndpointInterfacesChanged(object sender, ValueEventArgs<IReadOnlyCollection<SensorBoxDeviceInfo>> e)
        {
            var functionalInterface = sender as SymplTraceController;
            if (null != functionalInterface)
            {
                var endpoints = e.Value;

                var masterBusInterface = functionalInterface.LiveInterface.FindSoleInterface(SymplTraceSensorBus.MasterBusInterfaceType);
                if (null != masterBusInterface)
                {
                    ILiveBus bus;
                    // On the first report the controller has no bus yet: a new LiveBus is made and
                    // the master interface joins its master role. Later reports reuse the same
                    // bus.
                    if (null == masterBusInterface.BusConnection)
                    {
                        bus = new LiveBus(this._devicesManager, SymplTraceSensorBus.Type);
                        bus.GetRole(SymplTraceSensorBus.MasterRole).Connect(masterBusInterface);
                    }
                    else
                    {
                        bus = masterBusInterface.BusConnection.Bus;
                    }

                    var slaveRole = bus.GetRole(SymplTraceSensorBus.SlaveRole);

                    var devicesToCreate = new List<LiveSymplTraceSensorBox>();
                    var devicesToRemove = new List<LiveSymplTraceSensorBox>();

                    // This works on a copy, so matched entries can be removed without touching
                    // e.Value. For example, if the bus holds boxes A and B and the report is [B,
                    // C], then B is matched and dropped from the copy, A goes to devicesToRemove,
                    // and only C is left to create.
                    var newEndpoints = new List<SensorBoxDeviceInfo>(endpoints);

                    foreach (var busInterface in slaveRole.Devices)
                    {
                        // Matching relies on SensorBoxDeviceInfo equality. Each existing box
                        // consumes at most one entry, so a duplicated entry beyond those matched
                        // is treated as a new box.
                        var index = newEndpoints.IndexOf(((LiveSymplTraceSensorBox)busInterface.Device).DeviceInfo);
                        if (index != -1)
                        {
                            newEndpoints.RemoveAt(index);
                        }
                        else
                        {
                            devicesToRemove.Add((LiveSymplTraceSensorBox)busInterface.Device);
                        }
                    }

                    for (var i = 0; i < newEndpoints.Count; i++)
                    {
                        var endpoint = newEndpoints[i];
                        ISystemDeviceType deviceType = null;
                        // Only DeviceType 1 maps to a device type, SymplTraceSensor. An endpoint
                        // with any other value leaves deviceType null and is skipped without
                        // error.
                        switch (endpoint.DeviceType)
                        {
                            case 1:
                                deviceType = SymplTraceDeviceTypes.SymplTraceSensor;
                                break;
                        }

                        if (null != deviceType)
                        {
                            devicesToCreate.Add(new LiveSymplTraceSensorBox(this._devicesManager, deviceType, endpoint, functionalInterface));
                        }
                    }

                    for (var i = 0; i < devicesToCreate.Count; i++)
                    {
                        var device = devicesToCreate[i];
                        var busInterface = device.FindSoleInterface(SymplTraceSensorBus.SlaveBusInterfaceType);
                        if (null != busInterface)
                        {
                            // A box is connected to the slave role before it is added to the
                            // devices manager. Its SystemDeviceChanged subscription lets
                            // ManagedDevice_SystemDeviceChanged wire the system-model bus once a
                            // system device is assigned.
                            slaveRole.Connect(busInterface);

                            this._devicesManager.AddLiveDevice(device, device.SystemDeviceType);
                            this._devicesManager.GetManagedAvailableEndpointDevice(device).SystemDeviceChanged += this.ManagedDevice_SystemDeviceChanged;
                        }
                    }

                    for (var i = 0; i < devicesToRemove.Count; i++)
                    {
                        var device = devicesToRemove[i];
                        var busInterface = device.FindSoleInterface(SymplTraceSensorBus.SlaveBusInterfaceType);
                        if (null != busInterface)
                        {
                            slaveRole.Disconnect(busInterface);

                            this._devicesManager.RemoveLiveDevice(device);
                        }

                        // Each box is disposed after removal, whether or not it had a slave bus
                        // interface.
                        device.Dispose();
                    }

                    // Workaround:
                    // This handler should ideally be synchronously executed here.
                    // Unfortunately discovering a device triggers setting up some
                    // state for the device at the integrating system (e.g. starts
                    // some bus monitoring). This state setup currently is not
                    // possible in a synchronous way due to the pessimistic process
                    // model (see also consideration of horizontal scalability).
                    if (devicesToCreate.Count > 0)
                    {
                        Task.Run(this.ReevaluateMasterAndSlaveDeviceConnections);
                    }
                }
            }
        }

        private void OnSensorDataTransmitted(object sender, ValueEventArgs<SymplTraceSensorData> e)
        {
            // Info-classified readings are not stored by the collector but are still forwarded to
            // this repository's subscribers below.
            if (e.Value.Classification != SensorDataClassification.Info)
            {
                var controller = (SymplTraceController)sender;

                this._dataCollector.PushSensorData(
                    controller.Device.ID,
                    e.Value.SensorType,
                    e.Value.SensorIndex,
                    e.Value.Timestamp,
                    e.Value.Value);
            }

            this.SensorDataTransmitted?.Invoke(sender, e);
        }

        private void OnTrackingTagDetectionTransmitted(object sender, ValueEventArgs<JObject> e)
        {
            try
            {
                var type = e.Value["type"]?.Value<string>();
                var id = e.Value["data"]?.Value<string>();
                // With ParseExact, the F specifiers accept zero to seven fractional digits, and K
                // accepts a Z, an offset or no zone. A missing key or a non-matching value throws,
                // and the catch below swallows it.
                var timestamp = DateTime.ParseExact(e.Value["timestamp"].Value<string>(), "yyyy-MM-dd'T'HH:mm:ss.FFFFFFFK", CultureInfo.InvariantCulture);

                var controller = (SymplTraceController)sender;
                switch (type)
                {
                    // Type "1" detections carry an integer channel and type "2" detections a
                    // double rssi. For any other type, or a null type, nothing is pushed.
                    case "1":
                        {
                            var channel = e.Value["channel"].Value<int>();
                            this._dataCollector.PushTrackingTagDetection(controller.Device.ID, type, id, timestamp, channel);
                            break;
                        }

                    case "2":
                        {
                            var rssi = e.Value["rssi"].Value<double>();
                            this._dataCollector.PushTrackingTagDetection(controller.Device.ID, type, id, timestamp, rssi);
                            break;
                        }
                }
            }
            catch (Exception)
            {
                // Ignore exceptions while tracking data push.
            }

            // This is raised even when parsing or pushing failed, so subscribers see every
            // detection the controller sends.
            this.TrackingTagDetectionTransmitted?.Invoke(sender, e);
        }

        private void ManagedDevice_SystemDeviceChanged(object sender, Torverex.Contracts.Internal.EventArgs.ValueChangedEventArgs<ISystemDevice> e)
        {
            var managedDevice = sender as ManagedDevice;
            // This reacts only to a first assignment, where the old value is null and the new one
            // is not; a change from one system device to another is ignored.
            if (null != e.NewValue && null == e.OldValue)
            {
                if (null != managedDevice?.SystemDevice)
                {
                    var sd = managedDevice.SystemDevice as SystemDevice;
                    if (null != sd)
                    {
                        var bifSystem = sd.FindBusInterface(SymplTraceSensorBus.SlaveBusInterfaceType.Name);
                        // The live device on the other end of the sensor's slave bus interface is
                        // expected to be its controller. The controller's master bus is then
                        // looked up in its system device.
                        IManagedDevice liveControllerDevice = null;
                        for (var i = 0; i < managedDevice.LiveDevice.BusInterfaces.Count; ++i)
                        {
                            if (SymplTraceSensorBus.SlaveBusInterfaceType == managedDevice.LiveDevice.BusInterfaces[i].Type)
                            {
                                liveControllerDevice = ((IDevicesManagerInternal)this._devicesManager).GetConnectedLiveDevice(managedDevice.LiveDevice.BusInterfaces[i]);
                                break;
                            }
                        }

                        IBus masterBus = null;
                        // The null check in the loop condition skips the search entirely when no
                        // connected controller was found.
                        for (var i = 0; null != liveControllerDevice && i < liveControllerDevice.SystemDevice.BusInterfaces.Count; ++i)
                        {
                            if (SymplTraceSensorBus.MasterBusInterfaceType == liveControllerDevice.SystemDevice.BusInterfaces[i].BusConnection?.Description.InterfaceType)
                            {
                                masterBus = liveControllerDevice.SystemDevice?.BusInterfaces[i]?.BusConnection?.Bus;
                                break;
                            }
                        }

                        if (null != masterBus)
                        {
                            var slaveRole = masterBus.GetRole(SymplTraceSensorBus.SlaveRole);
                            // This puts the sensor's system-model slave interface on the same bus
                            // that the controller's master interface uses, matching the live-side
                            // wiring.
                            bifSystem.BusConnection = slaveRole;

                            // The handler unsubscribes only after a successful connection.
                            // Otherwise it stays attached, and only a later change from null to a
                            // device can retry.
                            managedDevice.SystemDeviceChanged -= this.ManagedDevice_SystemDeviceChanged;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hands the reevaluation to the synchronization target's ExecuteSynchronized; this is the
        /// entry point that the Task.Run calls above schedule.
        /// </summary>
        private void ReevaluateMasterAndSlaveDeviceConnections()
        {
            this._synchronizationTarget.ExecuteSynchronized(this.ReevaluateMasterAndSlaveDeviceConnectionsSynchronized);
        }
    }
}
