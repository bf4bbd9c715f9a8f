/*
 * Creates analog-input design-time blocks and turns each managed device into a selectable target
 * for them. The base factory receives the block type and a static palette entry.
 * OnCreateDesignTimeBlock passes the factory itself into each block, so the block can later ask it
 * for the target's analog input interfaces. Each target instance is subscribed to its own
 * display-name change, so its tree entry follows renames.
 */
using System;
using System.Collections.Generic;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;

// ReSharper disable once CheckNamespace
namespace SympholightCore.Workflow.Blocks.Interfaces.Model
{
    internal sealed class AnalogInputDesignTimeBlockFactory : DeviceBasedDesignTimeBlockFactory
    {
        /// <summary>
        /// A single static palette entry is shared by every instance of this factory and is handed
        /// to the base constructor.
        /// </summary>
        private static readonly HierarchyElement _hierarchyElement = 
            new HierarchyElement(
                "Device",
                "Analog / Digital Contact",
                100,
                2,
                string.Empty,
                string.Format("Use this block to react on the values of analog inputs of e.g. the SYMPL input Node and process the values in the Workflow Designer."),
                true,
                true,
                false);

        public AnalogInputDesignTimeBlockFactory(IDevicesManager devicesManager, WorkflowShowTopologyObserver topologyObserver, IEnumerable<ISystemDeviceType> deviceTypes, 
            IDesignTimeWorkflowModel workflowModel, ISynchronizationTarget synchronizationTarget) :
            base(AnalogInputBlock.Type, devicesManager, topologyObserver, deviceTypes, workflowModel, synchronizationTarget, _hierarchyElement)
        {
        }

        protected override IDesignTimeBlock OnCreateDesignTimeBlock(
            IDesignTimeWorkflowModel owner, 
            string targetId, 
            double posX, 
            double posY, 
            Guid tabView,
            Guid blockId,
            WorkflowScheduleModes scheduleMode,
            Guid scheduleInstance)
        {
            // Passing this lets the block call GetInterfaces on the factory to size its inputs,
            // and the hardware id for the target is resolved here.
            return new AnalogInputDesignTimeBlock(owner, targetId, GetHardwareIdForTarget(targetId), this, posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
        }

        protected override TargetInstance GetTargetInstance(IManagedDevice managedDevice)
        {
            string core2LinkTag = null;
            // A device without a live connection gets a null link tag, but its target is still
            // built from the system device data.
            if (managedDevice.LiveDevice != null)
            {
                core2LinkTag = managedDevice.LiveDevice.GetIdentifierString();
            }

            ISystemDevice systemDevice = managedDevice.SystemDevice;
            // Builds a new hierarchy element from VisualHierarchy that carries the device name as
            // its display name.
            var hierarchy = new HierarchyElement(VisualHierarchy)
            {
                DisplayName = systemDevice.Name,
            };

            var targetInstance = new TargetInstance(
                systemDevice.ID.ToString(),
                core2LinkTag,
                systemDevice.Name,
                systemDevice.Type.DisplayName,
                ManufacturedType,
                hierarchy,
                managedDevice.SystemDeviceID);

            // The handler is static and takes the instance from sender, so one handler serves
            // every target.
            targetInstance.DisplayNameChanged += HandleTargetInstanceDisplayNameChanged;

            return targetInstance;
        }

        private static void HandleTargetInstanceDisplayNameChanged(object sender, Torverex.Contracts.Internal.EventArgs.ValueChangedEventArgs<string> e)
        {
            var targetInstance = (TargetInstance)sender;

            // A new element is built from the current one and assigned back, instead of changing
            // DisplayName on the existing element.
            var hierarchy = new HierarchyElement(targetInstance.TreeHierarchy)
            {
                DisplayName = e.NewValue
            };

            targetInstance.TreeHierarchy = hierarchy;
        }
    }
}
