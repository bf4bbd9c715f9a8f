/*
 * Builds the runtime block for twelve-button glass touch blocks, taking the device target from the
 * matching design-time block.
 */
using System;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Interfaces;
using SympholightCore.Workflow.Blocks.Endpoints.Model;
using SympholightCore.Workflow.Blocks.Interfaces.Engine;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Endpoints.Engine
{
    internal sealed class GlassTouchT12RuntimeBlockFactory : DeviceBasedRuntimeBlockFactory
    {
        public GlassTouchT12RuntimeBlockFactory(IDevicesManager devicesManager, IDesignTimeWorkflowModel designTimeWorkflow, FunctionalInterfaceProvider interfaceProvider) 
            : base(GlassTouchT12Block.Type, devicesManager, designTimeWorkflow, interfaceProvider)
        {
        }

        #region Implementation of RuntimeBlockFactory

        /// <summary>
        /// Returns null when the id does not resolve to a GlassTouchT12DesignTimeBlock. A null or
        /// empty TargetId becomes Guid.Empty, and any other text goes through the Guid constructor,
        /// which throws FormatException when it is not a valid GUID.
        /// </summary>
        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            GlassTouchT12RuntimeBlock runtimeBlock = null;

            if (_designTimeWorkflow.FindBlockByBlockId(blockId) is GlassTouchT12DesignTimeBlock designtimeBlock)
            {
                var targetId = string.IsNullOrEmpty(designtimeBlock.TargetId) ? Guid.Empty : new Guid(designtimeBlock.TargetId);
                // The design-time block supplies only the target; every other argument comes from
                // the caller or the factory's own fields.
                runtimeBlock = new GlassTouchT12RuntimeBlock(owner, notifyInitialized, ManufacturedType, _devicesManager, _interfaceProvider, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance, targetId);
            }

            return runtimeBlock;
        }

        #endregion
    }
}
