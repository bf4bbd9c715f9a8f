/*
 * Builds button runtime blocks from their design-time counterparts. The constructor checks and
 * stores the devices manager, the design-time workflow and the external DALI manager.
 * CreateRuntimeBlock finds the design-time button block by id and converts its target id text to a
 * Guid. It then hands that Guid and the stored services to a new DaliButtonRuntimeBlock.
 */
using System;

using Torverex.Devices.Contracts.Internal.DeviceManagement;

using SympholightCore.DaliSL;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Dali.Engine
{
    internal sealed class DaliButtonRuntimeBlockFactory : RuntimeBlockFactory
    {
        private readonly IDevicesManager _devicesManager;
        private readonly IDesignTimeWorkflowModel _designTimeWorkflow;
        private readonly ExternalDaliManager _externalDaliManager;

        public DaliButtonRuntimeBlockFactory(IDevicesManager devicesManager, IDesignTimeWorkflowModel designTimeWorkflow, ExternalDaliManager externalDaliManager)
            : base(Model.DaliButtonBlock.Type)
        {
            // Each service must be non-null; a missing one throws here instead of at block
            // creation.
            if (devicesManager == null)
            {
                throw new ArgumentNullException(nameof(devicesManager));
            }

            if (designTimeWorkflow == null)
            {
                throw new ArgumentNullException(nameof(designTimeWorkflow));
            }

            if (externalDaliManager == null)
            {
                throw new ArgumentNullException(nameof(externalDaliManager));
            }

            this._devicesManager = devicesManager;
            this._designTimeWorkflow = designTimeWorkflow;
            this._externalDaliManager = externalDaliManager;
        }

        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId,
            object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            DaliButtonRuntimeBlock result = null;

            // A missing block, or a block that is not a button design-time block, makes the test
            // fail and leaves the result null.
            if (this._designTimeWorkflow.FindBlockByBlockId(blockId) is Model.DaliButtonDesignTimeBlock daliInputBlock)
            {
                // A null or empty target id maps to Guid.Empty, while text that is not a valid
                // Guid throws FormatException.
                var targetId = string.IsNullOrEmpty(daliInputBlock.TargetId) ? Guid.Empty : new Guid(daliInputBlock.TargetId);
                result = new DaliButtonRuntimeBlock(owner, notifyInitialized, this._devicesManager, this._externalDaliManager, blockId,
                  designTimeBlockIdentificator, scheduleMode, scheduleInstance, targetId);
            }

            // Null is returned when no matching design-time block exists, so callers must check
            // for it.
            return result;
        }
    }
}
