#region Usings

using System;

using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;

#endregion Usings

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
	/// <summary>
	/// Factory class for the concatenate-block
	/// </summary>
	internal sealed class StringBuilderRuntimeBlockFactory : RuntimeBlockFactory
	{
		#region Singleton

		/// <summary>
		/// Singleton-instance
		/// </summary>
		public static StringBuilderRuntimeBlockFactory Instance = new StringBuilderRuntimeBlockFactory();

		/// <summary>
		/// Initializes a new instance of the <see cref="StringBuilderRuntimeBlockFactory"/> class
		/// </summary>
		private StringBuilderRuntimeBlockFactory()
			: 
            base(StringBuilderBlock.Type)
		{
		}

		#endregion Singleton

		#region Methods

        /// <summary>
        /// Creates a <see cref="RuntimeBlock"/> instance handled by this factory
        /// </summary>
        /// <param name="owner">Reference to the runtime workflow model</param>
        /// <param name="notifyInitialized">Reference to the <see cref="INotifyInitialized"/> instance</param>
        /// <param name="blockId">The id of the runtime block</param>
        /// <param name="designTimeBlockIdentificator">The id of the according design time block</param>
        /// <param name="scheduleMode">The execution mode</param>
        /// <param name="scheduleInstance">The id (instance-id) of the schedule</param>
        /// <returns>A runtime block instance</returns>
        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            // Each call returns a new block; the factory itself is a shared singleton and holds no
            // per-block state.
            return new StringBuilderRuntimeBlock(owner, notifyInitialized, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance);
        }

		#endregion Methods
	}
}
