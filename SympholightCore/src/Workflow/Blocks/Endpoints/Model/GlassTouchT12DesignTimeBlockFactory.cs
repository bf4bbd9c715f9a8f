/*
 * Supplies the workflow designer with Glass Touch T12 blocks. The constructor hands the base
 * factory GlassTouchT12Block.Type and a static HierarchyElement. OnCreateDesignTimeBlock builds a
 * GlassTouchT12DesignTimeBlock for a chosen target. GetTargetInstance turns each managed device
 * into a TargetInstance that describes it as a selectable target.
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
    internal sealed class GlassTouchT12DesignTimeBlockFactory : DeviceBasedDesignTimeBlockFactory
    {
        #region Construction

        /// <summary>
        /// _hierarchyElement is a static field, so the language initializes it before any instance
        /// constructor runs, and it can be passed in the base call.
        /// </summary>
        public GlassTouchT12DesignTimeBlockFactory(IDevicesManager devicesManager, WorkflowShowTopologyObserver topologyObserver, IEnumerable<ISystemDeviceType> deviceTypes, IDesignTimeWorkflowModel workflowModel, ISynchronizationTarget synchronizationTarget)
            : base(GlassTouchT12Block.Type, devicesManager, topologyObserver, deviceTypes, workflowModel, synchronizationTarget, _hierarchyElement) { }

        #endregion

        #region Instance Methods

        protected override IDesignTimeBlock OnCreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, Guid tabView, Guid blockId,
            WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            // The hardware id is not a parameter here; it is resolved from targetId through the
            // base class's GetHardwareIdForTarget.
            return new GlassTouchT12DesignTimeBlock(owner, targetId, GetHardwareIdForTarget(targetId), posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
        }

        #region Target Control

        protected override TargetInstance GetTargetInstance(IManagedDevice device)
        {
            // The ?. operator leaves physicalIdString null when the device has no LiveDevice,
            // instead of dereferencing it.
            var physicalIdString = device.LiveDevice?.GetIdentifierString();

            // A separate element is built from the shared one and renamed, so the static element
            // given to the base constructor is not renamed itself.
            var targetManufactured = new HierarchyElement(_hierarchyElement);

            targetManufactured.DisplayName = ManufacturedType.DisplayName;

            return new TargetInstance(device.SystemDevice.ID.ToString(), physicalIdString,
                device.DisplayName, device.SystemDevice.Type.DisplayName, ManufacturedType, targetManufactured, device.SystemDeviceID);
        }

        #endregion

        #endregion

        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement("Device", "Glass Touch T12", 100, 22, string.Empty,
            "Use this block to control your installation with a Glass Touch T12 User Terminal.", true, true);
    }
}
