/*
 * Keeps the system model's SymplTrace sensor buses in step with the master controllers that appear
 * and disappear at runtime. A master controller that is added gets wired to this repository's
 * handlers and bound. Topology reports from that master then add or remove live sensor controllers
 * on its live bus, and removing the master tears its sensors down. Model-side reconciliation
 * happens in Synchronize, which is started only from worker tasks and runs through the
 * synchronization target. A volatile flag marks a running pass, and interface additions or
 * removals that arrive during a pass set a second flag that queues one more pass when the current
 * one ends. Sensor readings and tracking-tag detections from masters are pushed to the data
 * collector and then re-raised to this repository's own subscribers.
 */
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.SymplTrace;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Configuration.Accessors;
using A;
namespace Torverex.Devices.Interfaces.SymplTrace
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Torverex.Base.Threading;
    using Torverex.Base.Utils;
    using Torverex.Devices.Configuration;
    using Torverex.Devices.DataCollection;
    using Torverex.Devices.DeviceManagement;
    using Torverex.Devices.Interfaces.SymplTrace.Topology;
    using Torverex.Contracts.Internal.Common;
    using Torverex.Devices.Description;
    using log4net;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Interfaces are tracked per device by the base class in the _interfaces map, which this class
    /// reads only under a lock; Model and the add, remove and attribute hooks also come from the
    /// base.
    /// </summary>
    public sealed class SymplTraceInterfaceRepository : FunctionalInterfaceRepository<ISymplTraceController>
    {
        private readonly DevicesManager _devicesManager;
        private readonly ISynchronizationTarget _synchronizationTarget;
        private readonly IDataCollector _dataCollector;
        /// <summary>
        /// True only while Synchronize runs. The add and remove hooks check it to decide whether to
        /// queue a new pass or only flag a follow-up pass.
        /// </summary>
        private volatile bool _isSynchronizing;
        /// <summary>
        /// Set when an interface is added or removed during a running pass. Synchronize's finally
        /// block reads and clears it and, if it was set, queues exactly one more pass.
        /// </summary>
        private volatile bool _isBusMappingUpdateRequested;
        /// <summary>
        /// Backing delegates for the two public events; the accessors below update them lock-free,
        /// and the forwarding handlers invoke them.
        /// </summary>
        private EventHandler<ValueEventArgs<SymplTraceSensorData>> _sensorDataTransmitted;
        private EventHandler<ValueEventArgs<JObject>> _trackingTagDetectionTransmitted;

        public SymplTraceInterfaceRepository(SystemModel systemModel, DevicesManager devicesManager, FunctionalInterfaceProvider functionalInterfaceProvider, ISynchronizationTarget synchronizationTarget, IDataCollector dataCollector)
            :
            base(systemModel, devicesManager, functionalInterfaceProvider)
        {
            _devicesManager = devicesManager;
            _synchronizationTarget = synchronizationTarget;
            _dataCollector = dataCollector;
        }

        public event EventHandler<ValueEventArgs<SymplTraceSensorData>> SensorDataTransmitted
        {
            // Lock-free subscribe: it reads the current delegate, builds the combined one, and
            // retries if another thread replaced the field in between, so no concurrent
            // subscription is lost.
            add
            {
                EventHandler<ValueEventArgs<SymplTraceSensorData>> oldValue;
                EventHandler<ValueEventArgs<SymplTraceSensorData>> newValue;

                do
                {
                    oldValue = _sensorDataTransmitted;
                    newValue = (EventHandler<ValueEventArgs<SymplTraceSensorData>>) Delegate.Combine(oldValue, value);
                } while (Interlocked.CompareExchange(ref _sensorDataTransmitted, newValue, oldValue) != oldValue);
            }
            // Uses the same compare-and-swap retry as add. Delegate.Remove yields null once the
            // last handler is gone, which the ?.Invoke in the forwarding handler tolerates.
            remove
            {
                EventHandler<ValueEventArgs<SymplTraceSensorData>> oldValue;
                EventHandler<ValueEventArgs<SymplTraceSensorData>> newValue;

                do
                {
                    oldValue = _sensorDataTransmitted;
                    newValue = (EventHandler<ValueEventArgs<SymplTraceSensorData>>) Delegate.Remove(oldValue, value);
                } while (Interlocked.CompareExchange(ref _sensorDataTransmitted, newValue, oldValue) != oldValue);
            }
        }
        /// <summary>
        /// Same lock-free accessor pattern as SensorDataTransmitted, applied to the tracking-tag
        /// delegate.
        /// </summary>
        public event EventHandler<ValueEventArgs<JObject>> TrackingTagDetectionTransmitted
        {
            add
            {
                EventHandler<ValueEventArgs<JObject>> oldValue;
                EventHandler<ValueEventArgs<JObject>> newValue;

                do
                {
                    oldValue = _trackingTagDetectionTransmitted;
                    newValue = (EventHandler<ValueEventArgs<JObject>>)Delegate.Combine(oldValue, value);
                } while (Interlocked.CompareExchange(ref _trackingTagDetectionTransmitted, newValue, oldValue) != oldValue);
            }
            remove
            {
                EventHandler<ValueEventArgs<JObject>> oldValue;
                EventHandler<ValueEventArgs<JObject>> newValue;

                do
                {
                    oldValue = _trackingTagDetectionTransmitted;
                    newValue = (EventHandler<ValueEventArgs<JObject>>)Delegate.Remove(oldValue, value);
                } while (Interlocked.CompareExchange(ref _trackingTagDetectionTransmitted, newValue, oldValue) != oldValue);
            }
        }
        /// <summary>
        /// The handlers are attached before BindToMaster is called, so they are in place by the
        /// time the controller is bound. Any added interface, master or not, leads to a model
        /// synchronization.
        /// </summary>
        protected override void OnInterfaceAdded(ISymplTraceController @interface)
        {
            if (@interface is SymplTraceMasterDeviceController controller)
            {
                controller.MasterBusTopologyChanged += On_MasterBusTopologyChanged;
                controller.SensorDataTransmitted += OnSensorDataTransmitted;
                controller.TrackingTagDetectionTransmitted += OnTrackingTagDetectionTransmitted;
                controller.BindToMaster();
            }

            // If no pass is running, one is queued on a worker task; otherwise only a follow-up is
            // flagged, and Synchronize starts that follow-up from its finally block.
            if (_isSynchronizing == false)
            {
                Task.Run(On_SynchronizationRequested);
            }
            else
            {
                _isBusMappingUpdateRequested = true;
            }
        }

        /// <summary>
        /// Undoes the subscriptions made in OnInterfaceAdded, removes and disposes every sensor
        /// controller on the master's live bus, and then requests a resync.
        /// </summary>
        protected override void OnInterfaceRemoved(ISymplTraceController @interface)
        {
            if (@interface is SymplTraceMasterDeviceController controller)
            {
                controller.MasterBusTopologyChanged -= On_MasterBusTopologyChanged;
                controller.SensorDataTransmitted -= OnSensorDataTransmitted;
                controller.TrackingTagDetectionTransmitted -= OnTrackingTagDetectionTransmitted;
            }

            // The lookup is done on the live interface. Without a master bus interface there are
            // no sensors to clean up, and the method returns early without requesting a resync.
            var masterInterface = @interface.LiveInterface.FindSoleInterface(SymplTraceSensorBus.MasterBusInterfaceType);

            if (masterInterface is null)
                return;

            var masterBus = masterInterface.BusConnection?.Bus;
            var slaveRole = masterBus?.GetRole(SymplTraceSensorBus.SlaveRole);

            // Sensors are gathered into a list first, so the role's device collection is not
            // enumerated while Disconnect is called on it.
            var devicesToRemove = new List<SymplTraceSensorController>();

            if (slaveRole is {})
            {
                foreach (var bi in slaveRole.Devices)
                {
                    devicesToRemove.Add((SymplTraceSensorController) bi.Device);
                }
            }

            for (var i = 0; i < devicesToRemove.Count; i++)
            {
                var device = devicesToRemove[i];
                var slaveInterface = device.FindSoleInterface(SymplTraceSensorBus.SlaveBusInterfaceType);

                // A device without a slave interface is neither disconnected nor removed from the
                // devices manager, but it is still disposed.
                if (slaveInterface is {})
                {
                    slaveRole?.Disconnect(slaveInterface);
                    _devicesManager.RemoveLiveDevice(device);
                }

                device.Dispose();
            }

            // Follows the same rule as in OnInterfaceAdded: a pass is queued now if none is
            // running, otherwise a follow-up is flagged.
            if (_isSynchronizing == false)
            {
                Task.Run(On_BusMappingUpdateRequested);
            }
            else
            {
                _isBusMappingUpdateRequested = true;
            }
        }

        /// <summary>
        /// After the base handling, attribute changes on devices of a master type are forwarded to
        /// that device's master controller, which updates its virtual sensor devices.
        /// </summary>
        protected override void OnAttributeChanged(AttributeAccessorBase attribute)
        {
            base.OnAttributeChanged(attribute);

            if (SymplTraceDeviceTypes.SymplTraceMasterDevices.Contains(attribute.Owner.Type))
            {
                var device = (SystemDevice) attribute.Owner;

                ISymplTraceController controller;

                // The lock guards the shared _interfaces map. If the device has no controller, or
                // its controller is not a master controller, nothing further happens.
                lock (_interfaces)
                    _interfaces.TryGetValue(device, out controller);

                (controller as SymplTraceMasterDeviceController)?.UpdateVirtualSensorDevicesAsync(attribute);
            }
        }

        /// <summary>
        /// Reconciles the master's live bus with the device list the master just reported: matching
        /// sensors stay, missing ones are disconnected, removed and disposed, and new ones are
        /// created and connected. Only the live side changes here; the model is updated by the
        /// Synchronize pass queued at the end.
        /// </summary>
        private void On_MasterBusTopologyChanged(object sender, ValueEventArgs<IReadOnlyCollection<SymplTraceSensorDeviceInfo>> e)
        {
            // ReSharper disable once SuspiciousTypeConversion.Global
            if (sender is SymplTraceMasterDeviceController master)
            {
              var devicesInfo = e.Value;
              var availableMasterInterface = master.LiveInterface.FindSoleInterface(SymplTraceSensorBus.MasterBusInterfaceType);

              if (availableMasterInterface is null)
                return;

              // On the first report a new live bus is created and the master interface is
              // connected to its master role; later reports reuse the existing bus.
              var matrixDeviceBus = availableMasterInterface.BusConnection is {}
                                        ? availableMasterInterface.BusConnection.Bus
                                        : new LiveBus(_devicesManager, SymplTraceSensorBus.Type);

              if (availableMasterInterface.BusConnection is null)
              {
                matrixDeviceBus.GetRole(SymplTraceSensorBus.MasterRole).Connect(availableMasterInterface);
              }

              var slaveRole = matrixDeviceBus.GetRole(SymplTraceSensorBus.SlaveRole);
              var toBeAdded = new List<SymplTraceSensorController>();
              var toBeRemoved = new List<SymplTraceSensorController>();
              // Working copy of the reported devices, matched with IndexOf by DeviceInfo equality.
              // Each existing sensor that matches removes one entry, so whatever remains is new.
              // Example: reported [A, B, C] and bus holds A and D gives toBeRemoved [D] and leaves
              // [B, C] to add; reported [A, A] against one A on the bus still leaves one A to add.
              var observedDevicesInfo = new List<SymplTraceSensorDeviceInfo>(devicesInfo);

              foreach (var availableSlaveInterface in slaveRole.Devices)
              {
                var index = observedDevicesInfo.IndexOf(((SymplTraceSensorController) availableSlaveInterface.Device).DeviceInfo);

                if (index != -1)
                {
                  observedDevicesInfo.RemoveAt(index);
                }
                else
                {
                  // device was in bus, but is not anymore
                  toBeRemoved.Add((SymplTraceSensorController) availableSlaveInterface.Device);
                }
              }

              // Only sensitive-sensor sub-modules map to a device type. Every other reported type
              // is skipped and gets no controller, so it is neither added nor tracked.
              foreach (var newDeviceInfo in observedDevicesInfo)
              {
                // ReSharper disable once MergeIntoPattern
                SystemDeviceType newDeviceType = null;

                if (newDeviceInfo.DeviceType == TorverexSensorSubModuleType.SensitiveSensor)
                    newDeviceType = SymplTraceDeviceTypes.SymplTraceSensor;

                if (newDeviceType is {})
                {
                    toBeAdded.Add(new SymplTraceSensorController(_devicesManager, newDeviceType, newDeviceInfo, master));
                }
              }

              // Each new sensor is connected to the slave role, registered as a live device, and
              // watched through SystemDeviceChanged, so it can be attached to the model bus once a
              // system device is assigned. The code expects the manager to return a managed device
              // right after AddLiveDevice.
              for (var index = 0; index < toBeAdded.Count; index++)
              {
                var device = toBeAdded[index];
                var slaveInterface = device.FindSoleInterface(SymplTraceSensorBus.SlaveBusInterfaceType);

                if (slaveInterface is {})
                {
                  slaveRole.Connect(slaveInterface);
                  _devicesManager.AddLiveDevice(device, device.SystemDeviceType);
                  _devicesManager.GetManagedAvailableEndpointDevice(device)!.SystemDeviceChanged +=On_DeviceToBeRegisteredAdded;
                }
              }

              for (var index = 0; index < toBeRemoved.Count; index++)
              {
                var device = toBeRemoved[index];
                var slaveInterface = device.FindSoleInterface(SymplTraceSensorBus.SlaveBusInterfaceType);

                if (slaveInterface is {})
                {
                  slaveRole.Disconnect(slaveInterface);
                  _devicesManager.RemoveLiveDevice(device);
                }

                device.Dispose();
              }

              // A model pass is queued only when sensors were added; removals alone do not trigger
              // one.
              if (toBeAdded.Count > 0)
              {
                Task.Run(On_PostMasterBusTopologyChanged);
              }
            }
        }


        /// <summary>
        /// Readings classified as Info are not stored; all others go to the data collector keyed by
        /// the master device's ID. Every reading, Info included, is then re-raised to subscribers
        /// with the original sender.
        /// </summary>
        private void OnSensorDataTransmitted(object sender, ValueEventArgs<SymplTraceSensorData> e)
        {
            if (e.Value.Classification != SensorDataClassification.Info)
            {
                var controller = (SymplTraceMasterDeviceController) sender;

                _dataCollector.PushSensorData(controller.Device.ID, e.Value.SensorType, e.Value.SensorIndex, e.Value.Timestamp, e.Value.Value);
            }

            _sensorDataTransmitted?.Invoke(sender, e);
        }

        /// <summary>
        /// Parses a tracking-tag JSON message and stores it with an int value for discrete tags or
        /// a double value for continuous ones; other tag types are not stored. Any failure while
        /// parsing or pushing is swallowed, and the message is still forwarded to subscribers.
        /// </summary>
        private void OnTrackingTagDetectionTransmitted(object sender, ValueEventArgs<JObject> e)
        {
            try
            {
                // Here id holds the value of the tag-type key and index holds the value of the
                // tag-id key; either one is null when its key is absent.
                var id = e.Value[Constants.MessageKeyTrackingTagType]?.Value<string>();
                var index= e.Value[Constants.MessageKeyTrackingTagId]?.Value<string>();
                // The timestamp must match Constants.DateTimeFormat exactly under the invariant
                // culture. A missing key or a mismatch throws, which skips storage but not
                // forwarding.
                var timestamp = DateTime.ParseExact(e.Value[Constants.MessageKeyTimestamp]!.Value<string>(), Constants.DateTimeFormat, System.Globalization.CultureInfo.InvariantCulture);
                var controller = (SymplTraceMasterDeviceController)sender;

                switch (id)
                {
                    case Constants.MessageValueTrackingTagTypeDiscrete:
                        {
                            var value = e.Value[Constants.MessageKeyValue]!.Value<int>();

                            _dataCollector.PushTrackingTagDetection(controller.Device.ID, id, index, timestamp, value);

                            break;
                        }
                    case Constants.MessageValueTrackingTagTypeContinuous:
                        {
                            var value = e.Value[Constants.MessageKeyValue]!.Value<double>();

                            _dataCollector.PushTrackingTagDetection(controller.Device.ID, id, index, timestamp, value);

                            break;
                        }

                }
            }
            catch (Exception)
            {
              // ignored
            }

            _trackingTagDetectionTransmitted?.Invoke(sender, e);
        }

        /// <summary>
        /// Mirrors live state into the system model. Each master device gets a model bus, buses
        /// that no connected master uses are deleted, each live sensor's model slave interface is
        /// pointed at its master's bus, and model sensors left without a master are disconnected.
        /// </summary>
        private void Synchronize()
        {
            // Set first, so interface changes arriving during this pass only flag
            // _isBusMappingUpdateRequested instead of queuing another pass right away.
            _isSynchronizing = true;

            try
            {
            Dictionary<ISystemDevice, ISymplTraceController> interfaces;

            // The pass works on a snapshot taken under the lock, so later additions or removals do
            // not change the set it iterates.
            lock (_interfaces)
                interfaces = new Dictionary<ISystemDevice, ISymplTraceController>(_interfaces);

            // Starts with every model sensor bus. Each bus found attached to a snapshot master is
            // removed from the set, leaving only the candidates for deletion.
            var existingMatrixDeviceBusses = new HashSet<Bus>(Model.GetBussesByBusType(SymplTraceSensorBus.Type));

            // determine all used sensorBusses.
            foreach (var systemDevice in interfaces.Keys)
            {
              var availableMasterInterface = systemDevice.FindSoleInterface(SymplTraceSensorBus.MasterBusInterfaceType);

              if (availableMasterInterface is null)
                continue;

              if (availableMasterInterface.BusConnection is { })
              {
                existingMatrixDeviceBusses.Remove(availableMasterInterface.BusConnection.Bus);
              }
              else
              {
                // A master without a bus gets a newly created model bus, connected through that
                // bus's master role.
                availableMasterInterface.BusConnection = Model.Create(SymplTraceSensorBus.Type).GetRole(SymplTraceSensorBus.MasterRole);
              }
            }

            // delete any bus used by no master anymore
            foreach (var busNotInUseAnymore in existingMatrixDeviceBusses)
            {
              // A bus is deleted only if nothing holds its master role, so a bus still connected
              // to a master outside the snapshot survives.
              if (busNotInUseAnymore.GetRole(SymplTraceSensorBus.MasterRole).IsConnected() == false)
                Model.Delete(busNotInUseAnymore);
            }

            // find all matrix devices, if any. put them into a list. loose these assigned later.
            var devicesWithNoMasterAssigned = Model.Devices.Where(x => SymplTraceDeviceTypes.SymplTraceSensorDevices.Contains(x.Type)).ToList();

            foreach (var systemMasterKvp in interfaces)
            {
              var controller = systemMasterKvp.Value;
              // This is the model-side slave role of the master's bus; masters without a model bus
              // connection are skipped.
              var slaveRole = systemMasterKvp.Key.FindSoleInterface(SymplTraceSensorBus.MasterBusInterfaceType)?.BusConnection?.Bus.GetRole(SymplTraceSensorBus.SlaveRole);

              if (slaveRole is null)
                continue;

              // The sensors are read from the controller's live bus, which is separate from the
              // model bus interface used above.
              var availableMasterInterface = controller.LiveInterface.FindSoleInterface(SymplTraceSensorBus.MasterBusInterfaceType);
              var devicesAtMaster = new List<SymplTraceSensorController>();

              if (availableMasterInterface is { })
              {
                var matrixDeviceBus = availableMasterInterface.BusConnection?.Bus;

                // ReSharper disable once MergeConditionalExpression
                var masterSlaveRole = matrixDeviceBus?.GetRole(SymplTraceSensorBus.SlaveRole);

                if (masterSlaveRole is { })
                {
                  foreach (var availableSlaveInterface in masterSlaveRole.Devices)
                  {
                    devicesAtMaster.Add((SymplTraceSensorController) availableSlaveInterface.Device);
                  }
                }
              }

              foreach (var controllerOfMatrixDevice in devicesAtMaster)
              {
                var managed = controllerOfMatrixDevice.Owner.GetManagedAvailableEndpointDevice(controllerOfMatrixDevice);
                if (managed is { })
                {
                  var systemMatrixDevice = managed.SystemDevice;

                  // For a live sensor without a model device, AddToShow is called with a new Guid
                  // and SystemDevice is read again, on the expectation that it is set afterwards.
                  if (systemMatrixDevice is null)
                  {
                    managed.AddToShow(Guid.NewGuid());
                    systemMatrixDevice = managed.SystemDevice;
                  }

                  var matrixBusInterface = systemMatrixDevice.FindSoleInterface(SymplTraceSensorBus.SlaveBusInterfaceType);

                  // Connects the model sensor to this master's model slave role, which also moves
                  // it if it was attached elsewhere.
                  matrixBusInterface.BusConnection = slaveRole;

                  // remove this device from to-Loose List
                  devicesWithNoMasterAssigned.Remove(systemMatrixDevice);
                }
              }
            }

            // Model sensors not reached through any live master lose their bus connection but stay
            // in the model.
            foreach (var systemDevice in devicesWithNoMasterAssigned)
            {
              systemDevice.FindSoleInterface(SymplTraceSensorBus.SlaveBusInterfaceType).BusConnection = null;
            }

            }
            finally
            {
            // The follow-up flag is read and cleared before _isSynchronizing is released, and one
            // more pass is queued if a change arrived during this pass. This also runs when the
            // pass throws.
            var wasBusMappingUpdateRequested = _isBusMappingUpdateRequested;

            _isBusMappingUpdateRequested = false;
            _isSynchronizing = false;

            if (wasBusMappingUpdateRequested)
            {
                Task.Run(On_BusMappingUpdateNeeded);
            }
            }
        }

        /// <summary>
        /// Subscribed for each new sensor in On_MasterBusTopologyChanged, and acts only on the
        /// first assignment (old value null, new value set). It finds the live master through the
        /// sensor's live slave interface, takes the bus from that master's model master interface,
        /// and connects the new model sensor's slave interface to the bus's slave role. It
        /// unsubscribes only after a bus is found, so an unresolved case is tried again on the next
        /// change.
        /// </summary>
        private void On_DeviceToBeRegisteredAdded(object sender, ValueChangedEventArgs<ISystemDevice> e)
        {
            var controller = sender as ManagedDevice;

            if (e.NewValue is { } && e.OldValue is null)
            {
                // freshly added device
                if (controller?.SystemDevice is { })
                {
                  if (controller.SystemDevice is SystemDevice sd)
                  {
                    var slaveInterface = sd.FindBusInterface(SymplTraceSensorBus.SlaveBusInterfaceType.Name);
                    IManagedDevice? managedDevice = null;
                    Bus? bus = null;

                    for (var i = 0; i < controller.LiveDevice.BusInterfaces.Count; i++)
                    {
                      if (controller.LiveDevice.BusInterfaces[i].Type == SymplTraceSensorBus.SlaveBusInterfaceType)
                      {
                        managedDevice = _devicesManager.GetConnectedLiveDevice(controller.LiveDevice.BusInterfaces[i]);
                        break;
                      }
                    }

                    // The ?? 0 makes this loop run zero times when no connected managed device, or
                    // no system device for it, was found.
                    for (var i = 0; i < (managedDevice?.SystemDevice?.BusInterfaces.Count ?? 0); i++)
                    {
                      if (managedDevice?.SystemDevice?.BusInterfaces[i]?.BusConnection?.Description.InterfaceType == SymplTraceSensorBus.MasterBusInterfaceType)
                      {
                        bus = managedDevice?.SystemDevice?.BusInterfaces[i]?.BusConnection?.Bus;
                        break;
                      }
                    }

                    if (bus is { })
                    {
                      var busRole = bus.GetRole(SymplTraceSensorBus.SlaveRole);

                      slaveInterface.BusConnection = busRole;

                      controller.SystemDeviceChanged -= On_DeviceToBeRegisteredAdded;
                    }
                  }
                }
            }
        }

        /// <summary>
        /// Each of the four entry points runs Synchronize through the synchronization target; they
        /// differ only in which code queues them.
        /// </summary>
        private void On_SynchronizationRequested()
        {
            _synchronizationTarget.ExecuteSynchronized(Synchronize);
        }

        private void On_BusMappingUpdateRequested()
        {
            _synchronizationTarget.ExecuteSynchronized(Synchronize);
        }

        private void On_PostMasterBusTopologyChanged()
        {
            _synchronizationTarget.ExecuteSynchronized(Synchronize);
        }

        private void On_BusMappingUpdateNeeded()
        {
            _synchronizationTarget.ExecuteSynchronized(Synchronize);
        }
    }
}
