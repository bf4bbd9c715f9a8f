using SympholightCore.Workflow.Blocks.ActionPad.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.ActionPad.Engine
{
    using System;

    using Torverex.Content.Model;

    using global::SympholightCore.Workflow.Model;

    /// <summary>
    /// This class defines how to create an <see cref="RuntimeBlock"/> from a given <see cref="IDesignTimeBlock"/>.
    /// </summary>
    internal sealed class ApSliderRuntimeBlockFactory : RuntimeBlockFactory
    {
        #region Fields

        private readonly RuntimeContent _runtimeContent;
        private readonly IDesignTimeWorkflowModel _designTimeWorkflow;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of <see cref="ApSliderRuntimeBlockFactory"/>.
        /// </summary>
        /// <param name="runtimeContent">
        /// The <see cref="RuntimeContentObject"/> to pass to a to be created <see cref="ApSliderRuntimeBlock"/>.
        /// </param>
        /// <param name="designTimeWorkflow">
        /// The workflow the workflow block belongs to.
        /// </param>
        public ApSliderRuntimeBlockFactory(RuntimeContent runtimeContent, IDesignTimeWorkflowModel designTimeWorkflow) :
            base(ApSliderBlock.Type)
        {
            // One RuntimeContent and one design-time workflow are shared by every slider block
            // this factory creates.
            this._runtimeContent = runtimeContent;
            this._designTimeWorkflow = designTimeWorkflow;
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Creates an <see cref="ApSliderRuntimeBlock"/> isntance.
        /// </summary>
        /// <param name="owner">
        /// The <see cref="ApSliderRuntimeBlock"/>'s owner workflow.
        /// </param>
        /// <param name="notifyInitialized">
        /// Initialization callback interface for the created block.
        /// </param>
        /// <param name="blockId">
        /// The block id for the created block.
        /// </param>
        /// <param name="designTimeBlockIdentificator">
        /// The design time block id for the created block.
        /// </param>
        /// <param name="scheduleMode">
        /// The schedule mode for the created block.
        /// </param>
        /// <param name="scheduleInstance">
        /// The schedule instance for the created block.
        /// </param>
        /// <returns>
        /// The created block. May be <c>null</c>.
        /// </returns>
        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner,
                                                                 INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator,
                                                                 WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            ApSliderRuntimeBlock block = null;
            // Returns null when the block id is not in the design-time workflow, so callers must
            // handle a missing block.
            var desginTimeApSliderBlock = this._designTimeWorkflow.FindBlockByBlockId(blockId);

            if (desginTimeApSliderBlock != null)
            {
                // The design-time block's TargetId is passed on, which ties the runtime block to
                // its control.
                block = new ApSliderRuntimeBlock(owner, notifyInitialized, this._runtimeContent, blockId,
                                                    designTimeBlockIdentificator, scheduleMode, scheduleInstance, desginTimeApSliderBlock.TargetId);
            }

            return block;
        }

        #endregion
    }
}
