using System;
using System.Collections.Generic;
using SympholightCore.Workflow.Blocks.Interfaces.Model;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Endpoints.Model;

/// <summary>
/// Constructs Glass Touch IR blocks.
/// </summary>
internal sealed class GlassTouchInfraredDesignTimeBlockFactory : DeviceBasedDesignTimeBlockFactory
{
    /// <summary>
    /// The hierarchy for Glass Touch and additional information UI that is associated with the block when it is dropped on a workflow
    /// </summary>
    private static readonly HierarchyElement _hierarchyElement = new("Device", "Glass Touch IR", 100, 24, string.Empty,
        "Use this block to process IR commands that are received by any Glass Touch User Terminal, make sure the IR-Remote is supporting RC5.",
        true, true, false);

    public GlassTouchInfraredDesignTimeBlockFactory(Torverex.Devices.Contracts.Internal.DeviceManagement.IDevicesManager devicesManager, WorkflowShowTopologyObserver topologyObserver, IEnumerable<Torverex.Devices.Contracts.Internal.Configuration.Types.ISystemDeviceType> deviceTypes, IDesignTimeWorkflowModel workflowModel, Torverex.Contracts.Internal.Threading.ISynchronizationTarget synchronizationTarget)
        : base(GlassTouchInfraredBlock.Type, devicesManager, topologyObserver, deviceTypes, workflowModel, synchronizationTarget, _hierarchyElement)
    {
    }

    /// <summary>
    /// Constructs a design time block within the specified owner.
    /// </summary>
    /// <param name="owner">The owner design time model.</param>
    /// <param name="targetId">The id for the device.</param>
    /// <param name="posX">The x position in the design space.</param>
    /// <param name="posY">The y position in the design space.</param>
    /// <param name="tabView">The tab view.</param>
    /// <param name="blockId">The id for the new block.</param>
    /// <param name="scheduleMode">The schedule mode of the block.</param>
    /// <param name="scheduleInstance">The schedule instance of the block.</param>
    /// <returns>A new design time block from this configuration factory instance.</returns>
    protected override IDesignTimeBlock OnCreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
    {
        return new GlassTouchInfraredDesignTimeBlock(owner, targetId, GetHardwareIdForTarget(targetId), posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
    }

    /// <summary>
    /// Builds the target entry for one managed device. The shared hierarchy element is copied with
    /// the device type's display name.
    /// </summary>
    protected override TargetInstance GetTargetInstance(Torverex.Devices.Contracts.Internal.DeviceManagement.IManagedDevice device)
    {
        // Null when the device has no live connection.
        string? lookUpTag = device.LiveDevice?.GetIdentifierString();
        HierarchyElement infraredDeviceElement = new(_hierarchyElement)
        {
            DisplayName = device.DeviceType.DisplayName
        };

        return new TargetInstance(
            device.SystemDevice.ID.ToString(),
            lookUpTag,
            device.DisplayName,
            device.SystemDevice.Type.DisplayName,
            ManufacturedType,
            infraredDeviceElement,
            device.SystemDeviceID);
    }
}
