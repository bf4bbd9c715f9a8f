/*
 * Factory for design-time presence sensor blocks, built on the layout-device-based factory. That
 * base receives the devices manager, topology observer, accepted device types, workflow model and
 * synchronization target. Creating a block resolves the hardware id for the chosen target through
 * the base class. That id, the placement and the schedule then go to a new
 * DaliPresenceDesignTimeBlock.
 */
using System;
using System.Collections.Generic;

using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;

using SympholightCore.Workflow.Blocks.Interfaces.Model;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Dali.Model;

internal sealed class DaliPresenceDesignTimeBlockFactory : LayoutDeviceBasedDesignTimeBlockFactory
{
    /// <summary>
    /// Static and shared by every instance; it places the block in the DALI group of the designer
    /// hierarchy.
    /// </summary>
    private static readonly HierarchyElement _hierarchyElement = new(
        "DALI",
        "Presence Sensor",
        90,
        3,
        string.Empty,
        "Use this block to include DALI Presence Detection Sensors in the Workflow Designer, e.g. to switch on/off lights based on presence information.",
        true,
        true,
        false);

    public DaliPresenceDesignTimeBlockFactory(
        IDevicesManager devicesManager,
        WorkflowShowTopologyObserver topologyObserver,
        IEnumerable<ISystemDeviceType> deviceTypes,
        IDesignTimeWorkflowModel workflowModel,
        ISynchronizationTarget synchronizationTarget)
    : base(DaliPresenceBlock.Type, devicesManager, topologyObserver, deviceTypes, workflowModel, synchronizationTarget, _hierarchyElement)
    {
    }

    /// <summary>
    /// The hardware id is looked up once per created block through GetHardwareIdForTarget, using
    /// the same targetId that the block stores.
    /// </summary>
    protected override IDesignTimeBlock OnCreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, Guid tabView, Guid blockId,
        WorkflowScheduleModes scheduleMode, Guid scheduleInstance) =>
        new DaliPresenceDesignTimeBlock(owner, targetId,
            this.GetHardwareIdForTarget(targetId),
            posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
}
