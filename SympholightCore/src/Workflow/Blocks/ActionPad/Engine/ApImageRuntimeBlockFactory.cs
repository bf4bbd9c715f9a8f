/*
 * Builds ApImageRuntimeBlock instances for the ApImageBlock type, handing each one the
 * RuntimeContent and MediaManager given at construction. The block's target id is taken from the
 * design-time block with the same block id. When no such design-time block exists, null is
 * returned instead of a block.
 */
using System;

using Torverex.Content.Model;
using SympholightCore.Workflow.Blocks.ActionPad.Model;
using SympholightCore.Workflow.Blocks.ContentModel.Engine;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

using MediaManager = Torverex.Content.MediaLibrary.MediaManager;

namespace SympholightCore.Workflow.Blocks.ActionPad.Engine
{
    internal sealed class ApImageRuntimeBlockFactory : RuntimeBlockFactory
    {
        /// <summary>
        /// These three references are shared by every block this factory creates; each block gets
        /// the same instances, not copies.
        /// </summary>
        private readonly RuntimeContent            _runtimeContent;
        private readonly IDesignTimeWorkflowModel  _designTimeWorkflow;
        private readonly MediaManager              _mediaManager;


        public ApImageRuntimeBlockFactory(RuntimeContent            runtimeContent,
                                          IDesignTimeWorkflowModel  designTimeWorkflow,
                                          MediaManager              mediaManager) :
            base(ApImageBlock.Type)
        {
            _runtimeContent = runtimeContent;
            _designTimeWorkflow = designTimeWorkflow;
            _mediaManager = mediaManager;
        }


        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner,
                                                        INotifyInitialized notifyInitialized,
                                                        Guid blockId,
                                                        object designTimeBlockIdentificator,
                                            WorkflowScheduleModes scheduleMode,
                                                       Guid scheduleInstance)
        {
            ApImageRuntimeBlock imageRuntimeBlock = null;
            // The lookup goes by blockId only; designTimeBlockIdentificator is passed through to
            // the block unchanged and plays no part in finding it.
            var designTimeBlock = _designTimeWorkflow.FindBlockByBlockId(blockId);
            if (designTimeBlock != null)
            {
                imageRuntimeBlock = new ApImageRuntimeBlock(owner,
                                                            notifyInitialized,
                                                            _runtimeContent,
                                                            blockId,
                                                            designTimeBlockIdentificator,
                                                            designTimeBlock.TargetId,
                                                            scheduleMode,
                                                            scheduleInstance, 
                                                            _mediaManager);

            }

            // Callers receive null when the design-time model has no block with this id, so they
            // must check the result before use.
            return imageRuntimeBlock;
        }
    }
}
