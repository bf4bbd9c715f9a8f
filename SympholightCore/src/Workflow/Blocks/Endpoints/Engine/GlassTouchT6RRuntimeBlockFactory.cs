/*
 * Creates GlassTouchT6RRuntimeBlock instances for the runtime workflow. CreateRuntimeBlock finds
 * the design-time block with the same id and converts its target id to a Guid. It then builds the
 * runtime block with the manufactured type, device manager and interface provider held by
 * DeviceBasedRuntimeBlockFactory. The caller receives null when there is no matching design-time
 * block.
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
    internal sealed class GlassTouchT6RRuntimeBlockFactory : DeviceBasedRuntimeBlockFactory
    {
        public GlassTouchT6RRuntimeBlockFactory(IDevicesManager devicesManager, IDesignTimeWorkflowModel designTimeWorkflow, FunctionalInterfaceProvider interfaceProvider)
            : base(Model.GlassTouchT6RBlock.Type, devicesManager, designTimeWorkflow, interfaceProvider)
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
            GlassTouchT6RRuntimeBlock block = null;

            // The "as" cast yields null when no block has this id or when it is not a
            // GlassTouchT6RDesignTimeBlock. In that case block stays null and is returned as null.
            var designTimeBlock = _designTimeWorkflow.FindBlockByBlockId(blockId) as GlassTouchT6RDesignTimeBlock;
            if (designTimeBlock != null)
            {
                // A null or empty TargetId becomes Guid.Empty. Any other text is parsed by the
                // Guid constructor, which throws FormatException when the text is not a valid
                // GUID.
                var targetId = String.IsNullOrEmpty(designTimeBlock.TargetId)
                                   ? Guid.Empty
                                   : new Guid(designTimeBlock.TargetId);

                block = new GlassTouchT6RRuntimeBlock(owner, notifyInitialized, ManufacturedType, _devicesManager, _interfaceProvider, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance, targetId);
            }

            return block;
        }

    }
}
