/*
 * Creates DmxInputRuntimeBlock instances for the DMX input block type. It looks up the design-time
 * block by id and converts its target id into a device Guid. It then passes the services held by
 * the base factories, together with the factory's own block type, to the new block.
 */
using System;

using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.Dmx;
using Torverex.Devices.Interfaces;

using SympholightCore.Workflow.Blocks.Interfaces.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Interfaces.Engine
{
    internal sealed class DmxInputRuntimeBlockFactory : InterfaceBasedRuntimeBlockFactory<IDmxInterface>
    {
        public DmxInputRuntimeBlockFactory(IDevicesManager devicesManager, IDesignTimeWorkflowModel designTimeWorkflow, FunctionalInterfaceProvider interfaceProvider, IFunctionalInterfaceRepository<IDmxInterface> interfaceRepository)
            : base(DmxInputBlock.Type, devicesManager, designTimeWorkflow, interfaceProvider, interfaceRepository)
        {
        }

        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            DmxInputRuntimeBlock runtimeBlock = null;
            // Returns null when no block has this id or the block found is not a
            // DmxInputDesignTimeBlock.
            DmxInputDesignTimeBlock block = _designTimeWorkflow.FindBlockByBlockId(blockId) as DmxInputDesignTimeBlock;
            if (block != null)
            {
                // A null or empty TargetId becomes Guid.Empty. Any other value is parsed by the
                // Guid constructor, which throws FormatException if the text is not a GUID.
                var deviceId = string.IsNullOrEmpty(block.TargetId) ? Guid.Empty : new Guid(block.TargetId);
                runtimeBlock = new DmxInputRuntimeBlock(owner, notifyInitialized, ManufacturedType, _devicesManager, _interfaceProvider, _interfaceRepository, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance, deviceId);
            }

            return runtimeBlock;
        }
    }
}
