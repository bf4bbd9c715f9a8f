namespace Torverex.Devices.Interfaces.SymplTrace
{
    using Torverex.Devices.Contracts.Internal.Configuration;
    using Torverex.Devices.Contracts.Internal.DeviceManagement;
    using Torverex.Devices.Contracts.Internal.Interfaces.SymplTrace;
    using Torverex.Devices.Interfaces.SymplTrace.Topology;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal sealed partial class SymplTraceInterfaceRepository
    {
        /// <summary>
        /// Runs on the synchronization target: gives every monitored master a sensor bus in the
        /// model, deletes sensor buses no master uses, and links the system devices of the live
        /// sensor boxes to the slave role of their master's bus; stored sensor boxes that no live
        /// master reports lose their bus connection.
        /// </summary>
        private void ReevaluateMasterAndSlaveDeviceConnectionsSynchronized()
        {
            Dictionary<ISystemDevice, ISymplTraceController> interfaces;
            lock (this._interfaces)
            {
                interfaces = new Dictionary<ISystemDevice, ISymplTraceController>(this._interfaces);
            }

            // Starts with every sensor bus in the model; buses still used by a master are removed,
            // the rest are deletion candidates.
            var unusedBusses = new HashSet<IBus>(this.Model.GetBussesByBusType(SymplTraceSensorBus.Type));
            foreach (var systemDevice in interfaces.Keys)
            {
                var masterInterface = systemDevice.FindSoleInterface(SymplTraceSensorBus.MasterBusInterfaceType);
                if (null == masterInterface)
                {
                    continue;
                }

                if (null != masterInterface.BusConnection)
                {
                    unusedBusses.Remove(masterInterface.BusConnection.Bus);
                }
                else
                {
                    masterInterface.BusConnection = this.Model.Create(SymplTraceSensorBus.Type).GetRole(SymplTraceSensorBus.MasterRole);
                }
            }

            foreach (var bus in unusedBusses)
            {
                // Only buses whose master role has nothing connected are deleted.
                if (!bus.GetRole(SymplTraceSensorBus.MasterRole).IsConnected())
                {
                    this.Model.Delete(bus);
                }
            }

            var devicesWithNoMasterAssigned = this.Model.Devices.Where(x => SymplTraceDeviceTypes.SymplTraceSensorDevices.Contains(x.Type)).ToList();

            foreach (var master in interfaces)
            {
                var systemMasterInterface = master.Key.FindSoleInterface(SymplTraceSensorBus.MasterBusInterfaceType);
                if (null == systemMasterInterface?.BusConnection)
                {
                    continue;
                }

                var slaveRole = systemMasterInterface.BusConnection.Bus.GetRole(SymplTraceSensorBus.SlaveRole);

                var liveMasterInterface = master.Value.LiveInterface.FindSoleInterface(SymplTraceSensorBus.MasterBusInterfaceType);
                var liveSlaveRole = liveMasterInterface?.BusConnection?.Bus?.GetRole(SymplTraceSensorBus.SlaveRole);
                if (null == liveSlaveRole)
                {
                    continue;
                }

                var sensorBoxes = new List<LiveSymplTraceSensorBox>();
                foreach (var slaveInterface in liveSlaveRole.Devices)
                {
                    sensorBoxes.Add((LiveSymplTraceSensorBox)slaveInterface.Device);
                }

                foreach (var sensorBox in sensorBoxes)
                {
                    var managed = sensorBox.Owner.GetManagedAvailableEndpointDevice(sensorBox);
                    if (null == managed)
                    {
                        continue;
                    }

                    var systemSensorBox = managed.SystemDevice;
                    if (null == systemSensorBox)
                    {
                        // A live box with no stored device yet is added under a new ID first.
                        managed.AddToShow(Guid.NewGuid());
                        systemSensorBox = managed.SystemDevice;
                    }
                    else
                    {
                        devicesWithNoMasterAssigned.Remove(systemSensorBox);
                    }

                    var slaveBusInterface = systemSensorBox?.FindSoleInterface(SymplTraceSensorBus.SlaveBusInterfaceType);
                    if (null != slaveBusInterface)
                    {
                        slaveBusInterface.BusConnection = slaveRole;
                    }
                }
            }

            foreach (var systemDevice in devicesWithNoMasterAssigned)
            {
                var slaveBusInterface = systemDevice.FindSoleInterface(SymplTraceSensorBus.SlaveBusInterfaceType);
                if (null != slaveBusInterface)
                {
                    slaveBusInterface.BusConnection = null;
                }
            }
        }
    }
}
