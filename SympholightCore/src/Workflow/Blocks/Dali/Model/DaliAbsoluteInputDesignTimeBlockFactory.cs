/*
 * Makes the DALI absolute input block available in the designer and creates its design-time
 * instances. The constructor passes the block type and a fixed hierarchy element to
 * LayoutDeviceBasedDesignTimeBlockFactory along with the device services. OnCreateDesignTimeBlock
 * then builds a DaliAbsoluteInputDesignTimeBlock for a given target and position.
 */
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using SympholightCore.Workflow.Blocks.Interfaces.Model;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SympholightCore.Workflow.Blocks.Dali.Model
{
    internal sealed class DaliAbsoluteInputDesignTimeBlockFactory : LayoutDeviceBasedDesignTimeBlockFactory
    {
        /// <summary>
        /// Static, so every factory instance passes the same hierarchy entry, with its category,
        /// name and description text, to the base constructor.
        /// </summary>
        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement("DALI", "Absolute Input", 90, 3, string.Empty,
                                                                                          "Use this block to include DALI Absolute Input in the Workflow Designer, e.g. to get values from absolute instances.",
                                                                                          true, true, false);

        public DaliAbsoluteInputDesignTimeBlockFactory(IDevicesManager devicesManager, WorkflowShowTopologyObserver topologyObserver, IEnumerable<ISystemDeviceType> deviceTypes,
                                                       IDesignTimeWorkflowModel workflowModel, ISynchronizationTarget synchronizationTarget) 
                                                       : base(DaliAbsoluteInputBlock.Type, devicesManager, topologyObserver, deviceTypes, workflowModel, synchronizationTarget, _hierarchyElement)
        {
        }
        protected override IDesignTimeBlock OnCreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            // The hardware id is not supplied by the caller. It is looked up from targetId at
            // creation time through GetHardwareIdForTarget and passed into the block together with
            // the caller's position, tab, id and scheduling values.
            return new DaliAbsoluteInputDesignTimeBlock(owner, targetId, GetHardwareIdForTarget(targetId), posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
        }
    }
}
