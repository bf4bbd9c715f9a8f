namespace SympholightCore.Workflow.Blocks.Dali.Model
{
    using System.Collections.Generic;
    using Torverex.Contracts.Internal.Threading;
    using Torverex.Devices.Contracts.Internal.Configuration.Types;
    using Torverex.Devices.Contracts.Internal.DeviceManagement;
    using Interfaces.Model;
    using Misc.Model;
    using Workflow.Model;

    /// <summary>
    /// Creates instances of <see cref="DaliLightSensorDesignTimeBlock"/>.
    /// </summary>
    internal sealed class DaliLightSensorDesignTimeBlockFactory : LayoutDeviceBasedDesignTimeBlockFactory
    {
        /// <summary>
        /// Constructs a new instance of the <see cref="DaliLightSensorDesignTimeBlockFactory"/>.
        /// </summary>
        /// <param name="devicesManager">Repository of devices defined in the current settings file.</param>
        /// <param name="topologyObserver">Observer observing the changes applied to the layout.</param>
        /// <param name="deviceTypes">List of device types.</param>
        /// <param name="workflowModel">Workflow model.</param>
        /// <param name="synchronizationTarget">Provides invocation to the framework main UI thread.</param>
        public DaliLightSensorDesignTimeBlockFactory(
             IDevicesManager devicesManager,
             WorkflowShowTopologyObserver topologyObserver,
             IEnumerable<ISystemDeviceType> deviceTypes,
             IDesignTimeWorkflowModel workflowModel,
             ISynchronizationTarget synchronizationTarget)
             : base(DaliLightSensorBlock.Type, devicesManager, topologyObserver, deviceTypes, workflowModel, synchronizationTarget, _hierarchyElement)
        {
        }

        /// <summary>
        /// The hardware id is looked up from the target id at creation, so each block carries the
        /// id of the device it was dropped for.
        /// </summary>
        protected override IDesignTimeBlock OnCreateDesignTimeBlock(
          IDesignTimeWorkflowModel owner,
          string targetId,
          double posX,
          double posY,
          System.Guid tabView,
          System.Guid blockId,
          WorkflowScheduleModes scheduleMode,
          System.Guid scheduleInstance)
        {
            return new DaliLightSensorDesignTimeBlock(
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

        /// <summary>
        /// Places the block under the DALI group of the designer tree; filterByTargetId and
        /// createInstanceBasedBlock make one entry per light sensor target rather than one generic
        /// block.
        /// </summary>
        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement(
            @"DALI",
            @"Light Sensor",
            90,
            4,
            string.Empty,
            @"Use this block to process DALI Light Sensor Values in the Workflow Designer, e.g. for Daylight Harvesting.",
            true,
            true,
            false);
    }
}
