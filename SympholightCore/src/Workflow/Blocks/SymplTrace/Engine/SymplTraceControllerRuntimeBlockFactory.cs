/*
 * Builds the runtime SymplTrace controller block for a design-time block. It looks up the
 * design-time block by id, turns its target id into a Guid and passes the factory's device
 * manager, interface provider and repository to the new runtime block.
 */
using System;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.SymplTrace;
using Torverex.Devices.Interfaces;
using SympholightCore.Workflow.Blocks.Interfaces.Engine;
using SympholightCore.Workflow.Blocks.SymplTrace.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.SymplTrace.Engine
{
    internal sealed class SymplTraceControllerRuntimeBlockFactory : InterfaceBasedRuntimeBlockFactory<ISymplTraceController>
    {
        public SymplTraceControllerRuntimeBlockFactory(IDevicesManager devicesManager, IDesignTimeWorkflowModel designTimeWorkflow,
            FunctionalInterfaceProvider interfaceProvider, IFunctionalInterfaceRepository<ISymplTraceController> interfaceRepository)
            : base(SymplTraceControllerBlock.Type, devicesManager, designTimeWorkflow, interfaceProvider, interfaceRepository)
        {
        }

        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            RuntimeBlock result = null;
            // The result is null if no block has this id or the block is not a SymplTrace
            // controller design-time block, and the caller then gets null.
            var block = _designTimeWorkflow.FindBlockByBlockId(blockId) as SymplTraceControllerDesignTimeBlock;

            if (block != null)
            {
                // A null or empty target id becomes Guid.Empty; any other string must be a valid
                // Guid, since the Guid constructor throws a FormatException otherwise.
                Guid targetId = string.IsNullOrEmpty(block.TargetId) ? Guid.Empty : new Guid(block.TargetId);
                result = new SymplTraceControllerRuntimeBlock(owner, notifyInitialized, _devicesManager, _interfaceProvider, _interfaceRepository, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance, targetId);
            }

            return result;
        }
    }
}
