/*
 * Creates ApIFrame runtime blocks that all share the RuntimeContent and design-time workflow
 * passed to the factory at construction. CreateRuntimeBlock looks up the design-time block by its
 * id to get the TargetId for the new block. It returns null when no design-time block with that id
 * exists.
 */
#region using Directives

using System;

using Torverex.Content.Model;

using SympholightCore.Workflow.Blocks.ActionPad.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

#endregion

namespace SympholightCore.Workflow.Blocks.ActionPad.Engine
{
    internal sealed class ApIFrameRuntimeBlockFactory : RuntimeBlockFactory
	{
		private readonly RuntimeContent _runtimeContent;
		private readonly IDesignTimeWorkflowModel _designTimeWorkflow;

		public ApIFrameRuntimeBlockFactory(RuntimeContent runtimeContent, IDesignTimeWorkflowModel designTimeWorkflow)
			: base(ApIFrameBlock.Type)
		{
			_runtimeContent = runtimeContent;
			_designTimeWorkflow = designTimeWorkflow;
		}

		internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner,
		                                                  INotifyInitialized notifyInitialized, Guid blockId,
		                                                  object designTimeBlockIdentificator,
														  WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
		{
			ApIFrameRuntimeBlock newBlock = null;
			// The design-time block supplies the TargetId; it is the only value taken from it.
			IDesignTimeBlock designTimeBlock = _designTimeWorkflow.FindBlockByBlockId(blockId);
			if (designTimeBlock != null)
			{
				newBlock = new ApIFrameRuntimeBlock(owner, notifyInitialized, _runtimeContent, blockId, designTimeBlockIdentificator, designTimeBlock.TargetId, scheduleMode, scheduleInstance);
			}

			return newBlock;
		}
	}
}
