/*
 * Creates DryContactChangedRuntimeBlock instances for the dry-contact block type. Each call looks
 * up the design-time block for the given id and turns its target string into a device Guid. It
 * then builds the runtime block with the services shared by the base factories and the interface
 * repository.
 */
using System;

using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.DigitalInput;
using Torverex.Devices.Interfaces;

using SympholightCore.Workflow.Blocks.Interfaces.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Interfaces.Engine
{
    internal sealed class DryContactChangedRuntimeBlockFactory : InterfaceBasedRuntimeBlockFactory<IDigitalInputInterface>
    {
        public DryContactChangedRuntimeBlockFactory(IDevicesManager devicesManager, IDesignTimeWorkflowModel designTimeWorkflow, FunctionalInterfaceProvider interfaceProvider, IFunctionalInterfaceRepository<IDigitalInputInterface> interfaceRepository)
            : base(DryContactChangedBlock.Type, devicesManager, designTimeWorkflow, interfaceProvider, interfaceRepository)
        {
        }

        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            DryContactChangedRuntimeBlock runtimeBlock = null;
            // A missing block, or a block of another design-time type, yields a null result
            // instead of an exception.
            DryContactChangedDesignTimeBlock block = _designTimeWorkflow.FindBlockByBlockId(blockId) as DryContactChangedDesignTimeBlock;
            if (block != null)
            {
                // An empty target maps to Guid.Empty. A non-empty target that is not valid GUID
                // text makes the Guid constructor throw.
                var deviceId = string.IsNullOrEmpty(block.TargetId) ? Guid.Empty : new Guid(block.TargetId);
                runtimeBlock = new DryContactChangedRuntimeBlock(owner, notifyInitialized, ManufacturedType, _devicesManager, _interfaceProvider, _interfaceRepository, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance, deviceId);
            }

            return runtimeBlock;
        }
    }
}
