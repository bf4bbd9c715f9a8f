/*
 * Builds DaliGroupDesignTimeBlock instances that are tied to a layout target, passing each one the
 * shared system model, DALI manager and topology observer. It registers the block under the "DALI"
 * hierarchy entry through a static element shared by all factory instances. After creation, the
 * block's display name is prefixed with the target layout's name whenever the target id parses as
 * a Guid and a matching layout exists.
 */
namespace SympholightCore.Workflow.Blocks.Dali.Model;

using System;
using Torverex.Devices.Arrangement;
using DaliSL;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Interfaces.Dali.Faders;
using Misc.Model;
using SympholightCore.Workflow.Model;

internal sealed class DaliGroupDesignTimeBlockFactory : LayoutBasedDesignTimeBlockFactory {
    private readonly WorkflowShowTopologyObserver _topologyObserver;
    private static readonly HierarchyElement _hierarchyElement = new(
        "DALI",
        "Ballast Group",
        90,
        1,
        string.Empty,
        "Use this block to control your DALI ballast Groups.",
        true,
        true,
        false);

    private readonly ExternalDaliManager _externalDaliManager;
    private readonly ISystemModel _systemModel;

    public DaliGroupDesignTimeBlockFactory(
        LayoutModel layoutModel,
        ISystemModel systemModel,
        ExternalDaliManager externalDaliManager,
        IDesignTimeWorkflowModel workflowModel,
        WorkflowShowTopologyObserver topologyObserver)
        : base(DaliGroupBlock.Type,
            DaliBallastFuncSpec.Class,
            layoutModel,
            workflowModel,
            _hierarchyElement) {
        // The system model and the DALI manager are rejected here. A null topology observer is not
        // checked, but it makes the block constructor throw ArgumentNullException in
        // CreateDesignTimeBlock.
        _systemModel = systemModel ?? throw new ArgumentNullException(nameof(systemModel));
        _externalDaliManager = externalDaliManager ?? throw new ArgumentNullException(nameof(externalDaliManager));
        _topologyObserver = topologyObserver;
    }

    internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner,
                                                             string targetId,
                                                             double posX,
                                                             double posY,
                                                             Guid tabView,
                                                             Guid blockId,
                                                             WorkflowScheduleModes scheduleMode,
                                                             Guid scheduleInstance) {
        // The block is built before the layout lookup. A non-empty targetId that is not a Guid
        // already throws inside the block constructor.
        var val = new DaliGroupDesignTimeBlock(owner, ManufacturedType, targetId, posX, posY, tabView, blockId,
            _topologyObserver, _systemModel, _externalDaliManager, scheduleMode, scheduleInstance);

        // If no layout is found, the block keeps the display name it set for itself.
        if (Guid.TryParse(targetId, out Guid id)) {
            Layout layout = GetLayoutByTargetId(id);
            if (layout != null) {
                val.TargetDisplayName =
                    CreateBlockTargetDisplayName(layout.Name, val.TargetDisplayName);
            }
        }

        return val;
    }
}
