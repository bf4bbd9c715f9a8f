/*
 * Factory for the T6R design-time block. It registers the block type under a fixed hierarchy
 * element and builds blocks for a target, looking up that target's hardware id. GetTargetInstance
 * describes one managed device as a target that can be selected.
 */
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using SympholightCore.Workflow.Blocks.Interfaces.Model;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;
using System.Collections.Generic;

namespace SympholightCore.Workflow.Blocks.Endpoints.Model
{
    internal sealed class GlassTouchT6RDesignTimeBlockFactory : DeviceBasedDesignTimeBlockFactory
    {
        /// <summary>
        /// Shared by every factory instance; GetTargetInstance builds a new element from it rather
        /// than changing this one.
        /// </summary>
        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement("Device", "Glass Touch T6R", 100, 20, string.Empty, "Use this block to control your installation with a Glass Touch T6R User Terminal.", true, true, false);

        public GlassTouchT6RDesignTimeBlockFactory(IDevicesManager devicesManager, WorkflowShowTopologyObserver topologyObserver, IEnumerable<ISystemDeviceType> deviceTypes, IDesignTimeWorkflowModel workflowModel, ISynchronizationTarget synchronizationTarget) :
            base(GlassTouchT6RBlock.Type, devicesManager, topologyObserver, deviceTypes, workflowModel, synchronizationTarget, _hierarchyElement)
        {
        }

        protected override IDesignTimeBlock OnCreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, System.Guid tabView, System.Guid blockId, WorkflowScheduleModes scheduleMode, System.Guid scheduleInstance)
        {
            return new GlassTouchT6RDesignTimeBlock(owner, targetId, GetHardwareIdForTarget(targetId), posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
        }

        protected override TargetInstance GetTargetInstance(IManagedDevice device)
        {
            // Null when the device has no live device, because ?. short-circuits.
            string hardwareId = device.LiveDevice?.GetIdentifierString();
            // The new element takes its display name from the block type, and the name is set on
            // that new instance only.
            HierarchyElement ownerHierarchyElement = new HierarchyElement(_hierarchyElement) {DisplayName = ManufacturedType.DisplayName};
            // The target id string is the system device's ID; the device's display name and its
            // type's display name label it.
            return new TargetInstance(device.SystemDevice.ID.ToString(), hardwareId, device.DisplayName, device.SystemDevice.Type.DisplayName, ManufacturedType, ownerHierarchyElement, device.SystemDeviceID);
        }
    }
}
