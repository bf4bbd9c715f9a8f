/*
 * Creates RelayRuntimeBlock instances for the relay block type. It finds the matching
 * RelayDesignTimeBlock by id and parses its target id into a device Guid. It returns null when no
 * such block exists. Unlike the other interface factories, it does not pass ManufacturedType,
 * because the relay block supplies RelayBlock.Type to its own base.
 */
using System;

using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.Relay;
using Torverex.Devices.Interfaces;

using SympholightCore.Workflow.Blocks.Interfaces.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Interfaces.Engine
{
    internal sealed class RelayRuntimeBlockFactory : InterfaceBasedRuntimeBlockFactory<IRelayInterface>
    {
        public RelayRuntimeBlockFactory(IDevicesManager devicesManager, IDesignTimeWorkflowModel designTimeWorkflow, FunctionalInterfaceProvider interfaceProvider, IFunctionalInterfaceRepository<IRelayInterface> interfaceRepository)
            : base(RelayBlock.Type, devicesManager, designTimeWorkflow, interfaceProvider, interfaceRepository)
        {
        }

        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            RelayRuntimeBlock runtimeBlock = null;
            // The "as" cast turns a block of another design-time type into null, so no runtime
            // block is built for it.
            RelayDesignTimeBlock block = _designTimeWorkflow.FindBlockByBlockId(blockId) as RelayDesignTimeBlock;
            if (block != null)
            {
                // An empty target becomes Guid.Empty, so the block starts with no device. Text
                // that is not a GUID throws FormatException here.
                var deviceId = string.IsNullOrEmpty(block.TargetId) ? Guid.Empty : new Guid(block.TargetId);
                runtimeBlock = new RelayRuntimeBlock(owner, notifyInitialized, _devicesManager, _interfaceProvider, _interfaceRepository, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance, deviceId);
            }

            return runtimeBlock;
        }
    }
}
