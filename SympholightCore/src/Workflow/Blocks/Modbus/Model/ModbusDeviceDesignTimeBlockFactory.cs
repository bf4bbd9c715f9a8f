/*
 * Registers the Modbus device block type and keeps the workflow model's target instances in step
 * with the external Modbus manager. Each added device becomes a target instance keyed by its Guid
 * string, each removed device's instance is removed, and a device's DisplayName change is copied
 * to its instance. Blocks it creates receive the same manager and a fixed connector-name width.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using SympholightCore.Modbus;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Modbus.Model
{
    internal sealed class ModbusDeviceDesignTimeBlockFactory : DesignTimeBlockFactory
    {
        /// <summary>
        /// Template hierarchy entry for the block type; each added device gets a copy carrying the
        /// device's display name.
        /// </summary>
        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement("Device", "Modbus", 110, 8, string.Empty, "Use this block to communicate with external mapped MODBUS devices.", true, true, false);
        private readonly IDesignTimeWorkflowModel _workflowModel;
        private readonly ExternalModbusManager _extModbusManager;

        public ModbusDeviceDesignTimeBlockFactory(IDesignTimeWorkflowModel workflowModel, ExternalModbusManager extModbusManager) : base(ModbusDeviceBlock.Type, _hierarchyElement)
        {
            _workflowModel = workflowModel;
            _extModbusManager = extModbusManager;
            // These handlers add and remove target instances as the manager reports devices.
            _extModbusManager.ModbusDeviceAdded += HandleModbusDevicesModbusDeviceAdded;
            _extModbusManager.ModbusDeviceRemoved += HandleModbusDevicesModbusDeviceRemoved;
        }

        public override bool CreatesInstanceBasedBlocks
        {
            get { return true; }
        }

        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            return new ModbusDeviceDesignTimeBlock(owner, targetId, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 260.0, _extModbusManager);
        }

        private void HandleModbusDevicesModbusDeviceRemoved(object sender, ExternalModbusDeviceEventArgs e)
        {
            // The id string matches the one given to the TargetInstance when the device was added.
            _workflowModel.RemoveTargetInstance(ManufacturedType, e.ModbusDevice.Id.ToString());
        }

        private void HandleModbusDevicesModbusDeviceAdded(object sender, ExternalModbusDeviceEventArgs e)
        {
            HierarchyElement instanceElement = new HierarchyElement(_hierarchyElement) {DisplayName = e.ModbusDevice.DisplayName};
            var instance = new TargetInstance(e.ModbusDevice.Id.ToString(), e.ModbusDevice.DisplayName, @"ModbusDevice", ManufacturedType, instanceElement);
            _workflowModel.AddTargetInstance(ManufacturedType, instance);

            // Rename tracking for a device starts when it is added.
            e.ModbusDevice.PropertyChanged += HandleModbusDevicePropertyChanged;
        }

        private void HandleModbusDevicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ExternalModbusDevice extModbusDevice = sender as ExternalModbusDevice;
            List<TargetInstance> targetInstances;
            // Only DisplayName changes are handled, and only when the model holds instances for
            // this block type.
            if (extModbusDevice != null && e.PropertyName == "DisplayName" && _workflowModel.AvailableTargetInstances.TryGetValue(ManufacturedType, out targetInstances))
            {
                string id = extModbusDevice.Id.ToString();
                for (int index = 0; index < targetInstances.Count; index++)
                {
                    TargetInstance targetInstance = targetInstances[index];
                    if (id == targetInstance.Id)
                    {
                        // A null name falls back to a placeholder. The hierarchy element is
                        // replaced by an updated copy rather than changed in place, and the search
                        // stops at the first instance with the device's id.
                        string newDisplayName = extModbusDevice.DisplayName ?? "<unnamed modbus device>";
                        HierarchyElement newHierarchyElement = new HierarchyElement(targetInstance.TreeHierarchy) {DisplayName = newDisplayName};
                        targetInstance.DisplayName = newDisplayName;
                        targetInstance.TreeHierarchy = newHierarchyElement;
                        return;
                    }
                }
            }
        }
    }
}
