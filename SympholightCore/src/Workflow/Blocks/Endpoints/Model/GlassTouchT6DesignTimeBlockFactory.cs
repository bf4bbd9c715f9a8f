/*
 * Supplies the workflow designer with Glass Touch T6 blocks. The constructor passes
 * GlassTouchT6Block.Type and a static HierarchyElement to the base factory.
 * OnCreateDesignTimeBlock creates a GlassTouchT6DesignTimeBlock, whose constructor sets up its own
 * port sort order. GetTargetInstance describes each managed device as a TargetInstance.
 */
using System;
using System.Collections.Generic;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Blocks.Interfaces.Model;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Endpoints.Model
{
    internal sealed class GlassTouchT6DesignTimeBlockFactory : DeviceBasedDesignTimeBlockFactory
    {
        #region Construction

        /// <summary>
        /// Using the static _hierarchyElement in the base call works because static initializers
        /// complete before any instance is constructed.
        /// </summary>
        public GlassTouchT6DesignTimeBlockFactory(IDevicesManager devicesManager, WorkflowShowTopologyObserver topologyObserver, IEnumerable<ISystemDeviceType> deviceTypes,
            IDesignTimeWorkflowModel workflowModel, ISynchronizationTarget synchronizationTarget)
            : base(GlassTouchT6Block.Type, devicesManager, topologyObserver, deviceTypes, workflowModel, synchronizationTarget, _hierarchyElement) { }

        #endregion

        #region Instance Methods

        protected override IDesignTimeBlock OnCreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, Guid tabView, Guid blockId,
            WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            // The hardware id comes from the base class's GetHardwareIdForTarget for the same
            // targetId, not from the caller.
            return new GlassTouchT6DesignTimeBlock(owner, targetId, GetHardwareIdForTarget(targetId), posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
        }

        #region Target Control

        protected override TargetInstance GetTargetInstance(IManagedDevice device)
        {
            // Stays null when LiveDevice is null, because of the null-conditional access.
            var physicalIdString = device.LiveDevice?.GetIdentifierString();

            // Renames a new element built from the shared one, leaving the static element handed
            // to the base constructor with its own name.
            var targetManufactured = new HierarchyElement(_hierarchyElement);

            targetManufactured.DisplayName = ManufacturedType.DisplayName;

            return new TargetInstance(device.SystemDevice.ID.ToString(), physicalIdString,
                device.DisplayName, device.SystemDevice.Type.DisplayName, ManufacturedType, targetManufactured, device.SystemDeviceID);
        }

        #endregion

        #endregion

        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement("Device", "Glass Touch T6", 100, 18, string.Empty,
            "Use this block to control your installation with a Glass Touch T6 User Terminal.", true, true);
    }
}
