using System;
using SympholightCore.Workflow.Blocks.Mathematics.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Mathematics.Engine
{
	#region Factory

	/// <summary>
	/// Factory for creating run time <see cref="MathRuntimeBlock"/>s.
	/// </summary>
	internal sealed class MathRuntimeBlockFactory : RuntimeBlockFactory
	{
		/// <summary>
		/// The singleton instance.
		/// </summary>
		public static MathRuntimeBlockFactory Instance = new MathRuntimeBlockFactory();

		/// <summary>
		/// Constructor.
		/// </summary>
		private MathRuntimeBlockFactory()
			: base(MathBlock.Type)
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
			// Every call returns a new block; the constructor is private so only Instance exists.
			return new MathRuntimeBlock(owner, notifyInitialized, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance);
		}
	}

	#endregion
}
