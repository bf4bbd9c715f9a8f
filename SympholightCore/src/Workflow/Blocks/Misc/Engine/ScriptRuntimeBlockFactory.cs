/*
 * Builds ScriptRuntimeBlock instances for the script block type and links each one to its block in
 * the design-time workflow. The design-time workflow and script model given to the constructor are
 * kept for the factory's lifetime, and every block it creates shares them. CreateRuntimeBlock
 * looks up the design-time block by id. When it finds the block, it passes that block's TargetId
 * and the shared script model to the new runtime block.
 */
using System;

using SympholightCore.Scripting.Model;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    /// <summary>
    /// <see cref="RuntimeBlockFactory"/> for <see cref="ScriptRuntimeBlock"/>s.
    /// </summary>
    sealed class ScriptRuntimeBlockFactory : RuntimeBlockFactory
    {
        /// <summary>
        /// Searched by block id on each CreateRuntimeBlock call, so it must already contain the
        /// blocks that are being instantiated.
        /// </summary>
        readonly IDesignTimeWorkflowModel _designTimeWorkflow;
        /// <summary>
        /// Handed unchanged to every ScriptRuntimeBlock this factory creates.
        /// </summary>
        readonly ScriptModel              _scriptModel;

        /// <summary>
        /// Initializes a new <see cref="ScriptRuntimeBlockFactory"/> instance.
        /// </summary>
        /// <param name="designTimeWorkflow">Design-time <see cref="IDesignTimeWorkflowModel"/> instance.</param>
        /// <param name="scriptModel">The <see cref="ScriptModel"/> to use.</param>
        public ScriptRuntimeBlockFactory(IDesignTimeWorkflowModel designTimeWorkflow, ScriptModel scriptModel) : base(ScriptBlock.Type)
        {
            _designTimeWorkflow = designTimeWorkflow;
            _scriptModel        = scriptModel;
        }

        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner,
                                                          INotifyInitialized notifyInitialized,
                                                          Guid                blockId,
                                                          object              designTimeBlockIdentificator,
                                                          WorkflowScheduleModes scheduleMode,
                                                          Guid                scheduleInstance)
        {
            RuntimeBlock runtimeBlock = null;
            // If no design-time block has this id, nothing is constructed and the method returns
            // null, so callers must handle a null result.
            var designTimeBlock = _designTimeWorkflow.FindBlockByBlockId(blockId);
            if (designTimeBlock != null)
            {
                // TargetId comes from the design-time block, not from the arguments, which is why
                // the lookup above has to succeed.
                runtimeBlock = new ScriptRuntimeBlock(owner,
                                                      notifyInitialized,
                                                      blockId,
                                                      designTimeBlockIdentificator,
                                                      designTimeBlock.TargetId,
                                                      _scriptModel, scheduleMode, scheduleInstance);
            }

            return runtimeBlock;
        }
    }
}
