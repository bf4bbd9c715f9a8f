/*
 * Builds serial-port runtime blocks for the workflow engine from their design-time blocks.
 * CreateRuntimeBlock looks the block up by id and, when it is a SerialPortDesignTimeBlock, passes
 * its port descriptor sets and parsed target id to the SerialPortRuntimeBlock constructor.
 */
using System;

using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.Serial;
using Torverex.Devices.Interfaces;

using SympholightCore.Workflow.Blocks.Interfaces.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Interfaces.Engine
{
    internal sealed class SerialPortRuntimeBlockFactory : InterfaceBasedRuntimeBlockFactory<ISerialInterface>
    {
        /// <summary>
        /// Registers this factory for SerialPortBlock.Type and hands the shared services to the
        /// base class.
        /// </summary>
        public SerialPortRuntimeBlockFactory(IDevicesManager devicesManager, IDesignTimeWorkflowModel designTimeWorkflow, FunctionalInterfaceProvider interfaceProvider, global::Torverex.Devices.Contracts.Internal.Interfaces.IFunctionalInterfaceRepository<ISerialInterface> interfaceRepository)
            : base(SerialPortBlock.Type, devicesManager, designTimeWorkflow, interfaceProvider, interfaceRepository)
        {
        }

        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, Object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            SerialPortRuntimeBlock runtimeBlock = null;
            
            if (_designTimeWorkflow.FindBlockByBlockId(blockId) is SerialPortDesignTimeBlock designTimeBlock)
            {
                // A null or empty TargetId becomes Guid.Empty; any other text must parse as a
                // Guid, or the Guid constructor throws FormatException.
                var targetId = String.IsNullOrEmpty(designTimeBlock.TargetId) ? Guid.Empty : new Guid(designTimeBlock.TargetId);
                runtimeBlock = new SerialPortRuntimeBlock(owner, notifyInitialized, ManufacturedType, _devicesManager, _interfaceProvider, _interfaceRepository, blockId, designTimeBlockIdentificator, designTimeBlock.PortDescriptorSets, scheduleMode, scheduleInstance, targetId);
            }
            // Null when no block has that id or the block is not a serial-port design-time block.
            return runtimeBlock;
        }
    }
}
