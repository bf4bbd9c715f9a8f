/*
 * Builds SymplTrace Controller design-time blocks for the workflow designer. The constructor hands
 * the controller block type, the device manager, the topology observer, the device types, the
 * workflow model, the synchronization target and one shared hierarchy entry to
 * DeviceBasedDesignTimeBlockFactory. Creation goes through the OnCreateDesignTimeBlock override,
 * which looks up the hardware id for the chosen target and wraps everything in a
 * SymplTraceControllerDesignTimeBlock.
 */
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using SympholightCore.Workflow.Blocks.Interfaces.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Blocks.Misc.Model;
using Torverex.Contracts.Internal.Threading;
using System;
using System.Collections.Generic;

namespace SympholightCore.Workflow.Blocks.SymplTrace.Model
{
    /// <summary>
    /// Defines a factory for SymplTrace Controller design
    /// blocks.
    /// </summary>
    internal sealed class SymplTraceControllerDesignTimeBlockFactory : DeviceBasedDesignTimeBlockFactory
    {
        /// <summary>
        /// Static, so every factory instance passes this same entry to its base; it files the block
        /// under "Device" with the label and help text the designer shows.
        /// </summary>
        private static readonly HierarchyElement _hierarchyElement =
            new HierarchyElement(
                "Device",
                "SymplTrace Controller",
                100,
                26,
                string.Empty,
                "Use this block to control a SymplTrace powered luminaire.",
                true, true, false);

        public SymplTraceControllerDesignTimeBlockFactory(
            IDevicesManager devicesManager,
            WorkflowShowTopologyObserver topologyObserver,
            IEnumerable<ISystemDeviceType> deviceTypes,
            IDesignTimeWorkflowModel workflowModel,
            ISynchronizationTarget synchronizationTarget)
            : base(SymplTraceControllerBlock.Type, devicesManager, topologyObserver, deviceTypes, workflowModel, synchronizationTarget, _hierarchyElement)
        { }

        /// <summary>
        /// This override never returns null, despite the nullable return type. The factory stores
        /// no hardware id: it resolves one from targetId on each call.
        /// </summary>
        protected override IDesignTimeBlock? OnCreateDesignTimeBlock(
            IDesignTimeWorkflowModel owner,
            string targetId,
            double posX,
            double posY,
            Guid tabView,
            Guid blockId,
            WorkflowScheduleModes scheduleMode,
            Guid scheduleInstance)
        {
            return new SymplTraceControllerDesignTimeBlock(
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
