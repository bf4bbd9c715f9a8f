/*
 * Builds SequenceCueControlRuntimeBlock instances for the SequenceCueControlBlock type. It finds
 * the design-time block by id, takes its target id, and passes it along with the shared
 * RuntimeContent to the new block. When no design-time block matches the id, null is returned
 * instead of a block.
 */
using System;
using Torverex.Content.Model;
using SympholightCore.Workflow.Blocks.Sequencer.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Sequencer.Engine
{
	/// <summary>
	/// Provides instances of SequenceCueControlRuntimeBlock.
	/// </summary>
	internal sealed class SequenceCueControlRuntimeBlockFactory : RuntimeBlockFactory
	{
		private readonly RuntimeContent _runtimeContent;
		private readonly IDesignTimeWorkflowModel _designTimeWorkflow;

		public SequenceCueControlRuntimeBlockFactory( RuntimeContent runtimeContent
			, IDesignTimeWorkflowModel designTimeWorkflow
		)
			: base( SequenceCueControlBlock.Type )
		{
			_runtimeContent = runtimeContent;
			_designTimeWorkflow = designTimeWorkflow;
		}

		internal override RuntimeBlock CreateRuntimeBlock( RuntimeWorkflowModel owner
			, INotifyInitialized notifyInitialized
			, Guid blockId
			, object designTimeBlockIdentificator
			, WorkflowScheduleModes scheduleMode
			, Guid scheduleInstance
		)
		{
			SequenceCueControlRuntimeBlock block = null;
			// The lookup uses blockId only; designTimeBlockIdentificator goes to the block
			// unchanged and plays no part in selecting the design-time block.
			var designTimeBlock = _designTimeWorkflow.FindBlockByBlockId( blockId );
			if( designTimeBlock != null )
			{
				block = new SequenceCueControlRuntimeBlock( owner
					, notifyInitialized
					, _runtimeContent
					, blockId
					, designTimeBlockIdentificator
					, scheduleMode
					, scheduleInstance
					, designTimeBlock.TargetId
				);
			}
			return block;
		}

	}
}
