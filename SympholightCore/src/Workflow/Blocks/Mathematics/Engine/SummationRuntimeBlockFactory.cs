using System;
using SympholightCore.Workflow.Blocks.Mathematics.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Mathematics.Engine
{
	#region Factory

	/// <summary>
	/// Factory for creating run time <see cref="SummationRuntimeBlock"/>.
	/// </summary>
	internal class SummationRuntimeBlockFactory : RuntimeBlockFactory
	{
		/// <summary>
		/// The singleton instance.
		/// </summary>
		public static SummationRuntimeBlockFactory Instance = new SummationRuntimeBlockFactory(SummationBlock.Type);

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="manufacturedType"></param>
		public SummationRuntimeBlockFactory(IBlockType manufacturedType) : base(manufacturedType)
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
			return new SummationRuntimeBlock(owner, notifyInitialized, blockId, designTimeBlockIdentificator,
                scheduleMode, scheduleInstance);
		}
	}

	#endregion
}
