/*
 * Builds SymplTrace Sensor design-time blocks for the workflow designer. It matches the controller
 * factory except for the block type, the design-time block class and the hierarchy entry values.
 * The constructor passes the sensor block type, the services and one shared hierarchy entry to
 * DeviceBasedDesignTimeBlockFactory. OnCreateDesignTimeBlock then resolves the hardware id for the
 * chosen target and returns a SymplTraceSensorDesignTimeBlock.
 */
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using SympholightCore.Workflow.Blocks.Interfaces.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Blocks.Misc.Model;
using Torverex.Contracts.Internal.Threading;
using System.Collections.Generic;

namespace SympholightCore.Workflow.Blocks.SymplTrace.Model
{
    /// <summary>
    /// Defines a factory for SymplTrace Sensor design
    /// blocks.
    /// </summary>
    internal sealed class SymplTraceSensorDesignTimeBlockFactory : DeviceBasedDesignTimeBlockFactory
    {
        /// <summary>
        /// Static and shared by every instance; it differs from the controller entry only in its
        /// label, its help text and 28 in place of 26.
        /// </summary>
        private static readonly HierarchyElement _hierarchyElement =
            new HierarchyElement(
                "Device",
                "SymplTrace Sensor",
                100,
                28,
                string.Empty,
                "Use this block to retrieve values from a SymplTrace Sensor.",
                true, true, false);

        public SymplTraceSensorDesignTimeBlockFactory(
            IDevicesManager devicesManager,
            WorkflowShowTopologyObserver topologyObserver,
            IEnumerable<ISystemDeviceType> deviceTypes,
            IDesignTimeWorkflowModel workflowModel,
            ISynchronizationTarget synchronizationTarget)
            : base(SymplTraceSensorBlock.Type, devicesManager, topologyObserver, deviceTypes, workflowModel, synchronizationTarget, _hierarchyElement)
        { }

        /// <summary>
        /// This override never returns null. The hardware id is looked up from targetId on each
        /// call and is not cached here.
        /// </summary>
        protected override IDesignTimeBlock? OnCreateDesignTimeBlock(
            IDesignTimeWorkflowModel owner,
            string targetId,
            double posX,
            double posY,
            System.Guid tabView,
            System.Guid blockId,
            WorkflowScheduleModes scheduleMode,
            System.Guid scheduleInstance)
        {
            return new SymplTraceSensorDesignTimeBlock(
                owner,
                targetId,
                GetHardwareIdForTarget(targetId),
                posX,
                posY,
                tabView,
                blockId,
                scheduleMode,
                scheduleInstance);
        }
    }
}
