/*
 * Creates GlassTouchT6RuntimeBlock instances for the runtime workflow. CreateRuntimeBlock looks up
 * the design-time block that shares the block id and turns its target id into a Guid. It then
 * constructs the runtime block with the manufactured type and the device manager and interface
 * provider stored by DeviceBasedRuntimeBlockFactory. When no matching design-time block is found,
 * the method returns null.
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
    internal sealed class GlassTouchT6RuntimeBlockFactory : DeviceBasedRuntimeBlockFactory
    {
        public GlassTouchT6RuntimeBlockFactory(IDevicesManager devicesManager, IDesignTimeWorkflowModel designTimeWorkflow, FunctionalInterfaceProvider interfaceProvider)
            : base(Model.GlassTouchT6Block.Type, devicesManager, designTimeWorkflow, interfaceProvider)
        {
        }
        
        /// <summary>
        /// Creates the runtime block.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <param name="notifyInitialized">The notify initialized.</param>
        /// <param name="blockId">The block id.</param>
        /// <param name="designTimeBlockIdentificator">The design time block id.</param>
        /// <param name="scheduleMode">The scheduling mode.</param>
        /// <param name="scheduleInstance">The instance identifier to schedule with.</param>
        /// <returns>
        /// Instance of a runtime core block.
        /// </returns>
        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner,
                         INotifyInitialized notifyInitialized,
                         Guid blockId,
                         object designTimeBlockIdentificator,
                         WorkflowScheduleModes scheduleMode,
                         Guid scheduleInstance)
        {
            GlassTouchT6RuntimeBlock block = null;

            // The "as" cast gives null when the id is unknown or the block is not a
            // GlassTouchT6DesignTimeBlock. No runtime block is created then, and null is returned.
            var designTimeBlock = _designTimeWorkflow.FindBlockByBlockId(blockId) as GlassTouchT6DesignTimeBlock;
            if (designTimeBlock != null)
            {
                // A null or empty TargetId maps to Guid.Empty. Other text goes to the Guid
                // constructor, which throws FormatException for text that is not a valid GUID.
                var targetId = String.IsNullOrEmpty(designTimeBlock.TargetId)
                                   ? Guid.Empty
                                   : new Guid(designTimeBlock.TargetId);

                block = new GlassTouchT6RuntimeBlock(owner, notifyInitialized, ManufacturedType, _devicesManager, _interfaceProvider, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance, targetId);
            }

            return block;
        }

    }
}
