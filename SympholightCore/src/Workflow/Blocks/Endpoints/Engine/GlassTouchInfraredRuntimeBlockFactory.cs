/*
 * Creates the runtime infrared block for a block id. It finds the matching design-time block in
 * the design-time workflow and passes it on, together with the device manager and this factory's
 * block type. The runtime block keeps that design-time block so configuration-mode codes can reach
 * it.
 */
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Interfaces;
using SympholightCore.Workflow.Blocks.Endpoints.Model;
using SympholightCore.Workflow.Blocks.Interfaces.Engine;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using System;

namespace SympholightCore.Workflow.Blocks.Endpoints.Engine
{
    internal sealed class GlassTouchInfraredRuntimeBlockFactory : DeviceBasedRuntimeBlockFactory
    {
        public GlassTouchInfraredRuntimeBlockFactory(IDevicesManager devicesManager, IDesignTimeWorkflowModel designTimeWorkflow, FunctionalInterfaceProvider interfaceProvider) :
            base(GlassTouchInfraredBlock.Type, devicesManager, designTimeWorkflow, interfaceProvider)
        {
        }

        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            RuntimeBlock runtimeBlock = null;

            // Returns null when the id has no block or the block is of another design-time type.
            if (_designTimeWorkflow.FindBlockByBlockId(blockId) is GlassTouchInfraredDesignTimeBlock designTimeBlock)
            {
                // A null or empty TargetId maps to Guid.Empty; any other value must be a valid
                // Guid string, or the Guid constructor throws a FormatException.
                Guid targetIdentifier = string.IsNullOrEmpty(designTimeBlock.TargetId) ? Guid.Empty : new Guid(designTimeBlock.TargetId);

                runtimeBlock = new GlassTouchInfraredRuntimeBlock(owner, notifyInitialized, ManufacturedType, _devicesManager, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance, targetIdentifier, designTimeBlock);
            }

            return runtimeBlock;
        }
    }
}
