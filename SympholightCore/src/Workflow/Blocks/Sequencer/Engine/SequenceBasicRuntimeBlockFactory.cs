/*
 * Builds SequenceBasicRuntimeBlock instances for the SequenceBasicBlock type. The design-time
 * workflow is searched by block id to obtain the target id, and the shared RuntimeContent is
 * passed to every block. When no design-time block has that id, null is returned instead of a
 * block.
 */
using System;
using Torverex.Content.Model;
using SympholightCore.Workflow.Blocks.Sequencer.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Sequencer.Engine
{
	/// <summary>
	/// Provides instances of SequenceBasicRuntimeBlock.
	/// </summary>
	internal sealed class SequenceBasicRuntimeBlockFactory : RuntimeBlockFactory
	{
		private readonly RuntimeContent _runtimeContent;
		private readonly IDesignTimeWorkflowModel _designTimeWorkflow;

		public SequenceBasicRuntimeBlockFactory( RuntimeContent runtimeContent
			, IDesignTimeWorkflowModel designTimeWorkflow
		)
			: base( SequenceBasicBlock.Type )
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
			SequenceBasicRuntimeBlock block = null;
			// The lookup uses blockId only; designTimeBlockIdentificator is passed to the block
			// unchanged and plays no part in finding the design-time block.
			var designTimeBlock = _designTimeWorkflow.FindBlockByBlockId( blockId );
			if( designTimeBlock != null )
			{
				block = new SequenceBasicRuntimeBlock( owner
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
