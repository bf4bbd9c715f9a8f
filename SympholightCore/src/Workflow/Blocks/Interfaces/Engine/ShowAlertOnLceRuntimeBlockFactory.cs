/*
 * Builds ShowAlertOnLceRuntimeBlock instances for the ShowAlertOnLceBlock type, passing on the
 * base factory's devices manager and manufactured type. The device target comes from the matching
 * design-time block in the workflow.
 */
using System;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Interfaces;
using SympholightCore.Workflow.Blocks.Interfaces.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Interfaces.Engine
{
    internal sealed class ShowAlertOnLceRuntimeBlockFactory : DeviceBasedRuntimeBlockFactory
    {
        public ShowAlertOnLceRuntimeBlockFactory(IDevicesManager devicesManager, IDesignTimeWorkflowModel designTimeWorkflow, FunctionalInterfaceProvider interfaceProvider)
            : base(ShowAlertOnLceBlock.Type, devicesManager, designTimeWorkflow, interfaceProvider)
        {
        }

        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized,
            Guid blockId, object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            ShowAlertOnLceRuntimeBlock runtimeBlock = null;
            ShowAlertOnLceDesignTimeBlock designTimeBlock =
                _designTimeWorkflow.FindBlockByBlockId(blockId) as ShowAlertOnLceDesignTimeBlock;

            // Returns null when no block has this id or the block is not a
            // ShowAlertOnLceDesignTimeBlock.
            if (designTimeBlock != null)
            {
                // A null or empty target id maps to Guid.Empty. Any other text must parse as a
                // Guid, or the Guid constructor throws FormatException.
                Guid targetId = string.IsNullOrEmpty(designTimeBlock.TargetId)
                    ? Guid.Empty
                    : new Guid(designTimeBlock.TargetId);

                runtimeBlock = new ShowAlertOnLceRuntimeBlock(owner,
                    notifyInitialized,
                    ManufacturedType,
                    _devicesManager,
                    blockId,
                    designTimeBlockIdentificator, scheduleMode, scheduleInstance, targetId);
            }

            return runtimeBlock;
        }

    }
}
