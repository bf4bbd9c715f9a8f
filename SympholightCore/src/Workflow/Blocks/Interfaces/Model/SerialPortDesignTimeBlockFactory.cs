/*
 * Builds serial-port design-time blocks for a target device, passing each block that device's
 * RS232 and RS485 master bus interfaces in the device's own order, plus this factory for later
 * interface lookups. When no device is found for the target, the block starts with no interfaces
 * and so no data ports.
 */
using System;
using System.Collections.Generic;

using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Interfaces.Serial.Topology;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Interfaces.Model
{
    internal sealed class SerialPortDesignTimeBlockFactory : DeviceBasedDesignTimeBlockFactory
    {
        /// <summary>
        /// The static hierarchy element is initialized before any instance exists, so it can be
        /// handed to the base constructor here.
        /// </summary>
        public SerialPortDesignTimeBlockFactory(IDevicesManager devicesManager, WorkflowShowTopologyObserver topologyObserver, IEnumerable<ISystemDeviceType> deviceTypes,
            IDesignTimeWorkflowModel workflowModel, ISynchronizationTarget synchronizationTarget):
            base(SerialPortBlock.Type, devicesManager, topologyObserver, deviceTypes, workflowModel, synchronizationTarget, _hierarchyElement)
        {
        }

        protected override IDesignTimeBlock OnCreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, Guid tabView,
            Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            List<IBusInterface> interfaces = new List<IBusInterface>();

            ISystemDevice systemDevice = GetSystemDevice(targetId);

            if(systemDevice != null)
            {
                // Keeps both serial interface types in device order and skips other bus
                // interfaces; this order sets the initial port numbers.
                for (int i = 0; i < systemDevice.BusInterfaces.Count; i++)
                {
                    IBusInterface busInterface = systemDevice.BusInterfaces[i];
                    if (busInterface.Type == SerialRs232BusInterface.Type)
                    {
                        interfaces.Add(busInterface);
                    }
                    else if (busInterface.Type == SerialRs485MasterBusInterface.Type)
                    {
                        interfaces.Add(busInterface);
                    }
                }
            }

            // The hardware id comes from the base factory for the same target.
            return new SerialPortDesignTimeBlock(owner, targetId, GetHardwareIdForTarget(targetId), this, interfaces,
                posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
        }

        /// <summary>
        /// One element shared by every instance of this factory.
        /// </summary>
        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement(
            "Interface", "Send & Receive Serial", 110, 8, string.Empty, "Use this block to communicate with external systems using serial ports.", true, true, false);
    }
}
