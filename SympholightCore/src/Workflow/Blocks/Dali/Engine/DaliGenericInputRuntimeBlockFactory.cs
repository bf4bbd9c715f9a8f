/*
 * Builds DaliGenericInputRuntimeBlock instances for the workflow engine, registered under
 * DaliGenericInputBlock.Type. The constructor stores the devices manager, the design-time workflow
 * and the DALI manager, and rejects null for any of them. CreateRuntimeBlock then looks up the
 * design-time block by id, reads its target id and hands the stored services to the new runtime
 * block.
 */
using System;
using SympholightCore.DaliSL;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using SympholightCore.Workflow.Blocks.Dali.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Dali.Engine
{
    internal sealed class DaliGenericInputRuntimeBlockFactory : RuntimeBlockFactory
    {
        /// <summary>
        /// Devices manager
        /// </summary>
        private readonly IDevicesManager _devicesManager;

        /// <summary>
        /// Design time workflow
        /// </summary>
        private readonly IDesignTimeWorkflowModel _designTimeWorkflow;

        /// <summary>
        /// Standard and extended DALI devices
        /// </summary>
        private readonly ExternalDaliManager _externalDaliManager;

        /// <summary>
        ///     Constructor
        /// </summary>
        public DaliGenericInputRuntimeBlockFactory(
            IDevicesManager devicesManager,
            IDesignTimeWorkflowModel designTimeWorkflow,
            ExternalDaliManager externalDaliManager
        )
            : base(DaliGenericInputBlock.Type)
        {
            // Checking here lets CreateRuntimeBlock use the stored services without further null
            // checks.
            if (devicesManager == null)
            {
                throw new ArgumentNullException("devicesManager");
            }
            if (designTimeWorkflow == null)
            {
                throw new ArgumentNullException("designTimeWorkflow");
            }
            if (externalDaliManager == null)
            {
                throw new ArgumentNullException("externalDaliManager");
            }

            _devicesManager = devicesManager;
            _designTimeWorkflow = designTimeWorkflow;
            _externalDaliManager = externalDaliManager;
        }

        internal override RuntimeBlock CreateRuntimeBlock(
            RuntimeWorkflowModel owner,
            INotifyInitialized notifyInitialized,
            Guid blockId,
            object designTimeBlockIdentificator,
            WorkflowScheduleModes scheduleMode,
            Guid scheduleInstance)
        {
            DaliGenericInputRuntimeBlock workflowBlock = null;
            // The "as" cast gives null both when no block has this id and when the block is of
            // another type. Either way no runtime block is created and null is returned.
            DaliGenericInputDesignTimeBlock designTimeBlock = _designTimeWorkflow.FindBlockByBlockId(blockId) as DaliGenericInputDesignTimeBlock;
            if (designTimeBlock != null)
            {
                // A null or empty target id maps to Guid.Empty. Any other text must parse as a
                // GUID, or the Guid constructor throws FormatException and no block is made.
                Guid targetRefId = string.IsNullOrEmpty(designTimeBlock.TargetId)
                    ? Guid.Empty
                    : new Guid(designTimeBlock.TargetId);
                // The block type passed here is DaliGenericInputBlock.Type, the same one given to
                // the base constructor.
                workflowBlock = new DaliGenericInputRuntimeBlock(
                    DaliGenericInputBlock.Type,
                    owner,
                    notifyInitialized,
                    _devicesManager,
                    _externalDaliManager,
                    blockId,
                    designTimeBlockIdentificator,
                    scheduleMode,
                    scheduleInstance,
                    targetRefId);
            }
            return workflowBlock;
        }
    }
}
