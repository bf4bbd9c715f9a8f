/*
 * Creates SymplTrace sensor runtime blocks from their design-time counterparts. Each counterpart
 * is found in the design-time workflow by block id, and the new block is given the devices manager
 * held by the base factory.
 */
using System;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Interfaces;
using SympholightCore.Workflow.Blocks.Interfaces.Engine;
using SympholightCore.Workflow.Blocks.SymplTrace.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.SymplTrace.Engine
{
    internal sealed class SymplTraceSensorRuntimeBlockFactory : DeviceBasedRuntimeBlockFactory
    {
        public SymplTraceSensorRuntimeBlockFactory(IDevicesManager devicesManager, IDesignTimeWorkflowModel designTimeWorkflow, FunctionalInterfaceProvider interfaceProvider)
            : base(SymplTraceSensorBlock.Type, devicesManager, designTimeWorkflow, interfaceProvider)
        {
        }

        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            SymplTraceSensorRuntimeBlock runtimeBlock = null;
            // If no block has this id, or the block is of another type, the as-cast yields null
            // and the method returns null without creating anything.
            SymplTraceSensorDesignTimeBlock designTimeBlock = _designTimeWorkflow.FindBlockByBlockId(blockId) as SymplTraceSensorDesignTimeBlock;

            if (designTimeBlock != null)
            {
                // A null or empty TargetId maps to Guid.Empty. Any other value is parsed by the
                // Guid constructor, which throws FormatException for text that is not a GUID.
                var targetId = string.IsNullOrEmpty(designTimeBlock.TargetId) ? Guid.Empty : new Guid(designTimeBlock.TargetId);
                runtimeBlock = new SymplTraceSensorRuntimeBlock(owner, notifyInitialized, _devicesManager, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance, targetId);
            }

            return runtimeBlock;
        }
    }
}
