using System;
using Mathos.Parser;
using SympholightCore.Workflow.Blocks.Mathematics.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Mathematics.Engine
{
	#region Factory

	/// <summary>
	/// Factory for creating run time <see cref="DivisionRuntimeBlock"/>s.
	/// </summary>
	internal class DivisionRuntimeBlockFactory : RuntimeBlockFactory
	{
		/// <summary>
		/// The singleton instance.
		/// </summary>
		public static DivisionRuntimeBlockFactory Instance = new DivisionRuntimeBlockFactory(DivisionBlock.Type);

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="manufacturedType"></param>
		public DivisionRuntimeBlockFactory(IBlockType manufacturedType) : base(manufacturedType)
		{
		}

		/// <summary>
		/// Creates new runtime block.
		/// </summary>
		/// <param name="owner">The owner.</param>
		/// <param name="notifyInitialized">The callback when initialization is done.</param>
		/// <param name="blockId">The block unique identifier.</param>
		/// <param name="designTimeBlockIdentificator">The block's identifier in the targeted design time workflow.</param>
		/// <returns></returns>
		internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner,
			INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator,
            WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
		{
			// Every call returns a new block; the factory instance itself is shared.
			return new DivisionRuntimeBlock(owner, notifyInitialized, blockId, designTimeBlockIdentificator,
                scheduleMode, scheduleInstance);
		}
	}

	#endregion
}
