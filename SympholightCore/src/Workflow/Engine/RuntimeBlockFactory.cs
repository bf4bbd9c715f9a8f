using System;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Engine
{
    /// <summary>
    /// Creates the runtime blocks of one block type; registered with the runtime workflow model.
    /// </summary>
    public abstract class RuntimeBlockFactory
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RuntimeBlockFactory"/> class.
        /// </summary>
        /// <param name="manufacturedType">The block type this factory creates.</param>
        protected RuntimeBlockFactory(IBlockType manufacturedType)
        {
            ManufacturedType = manufacturedType ?? throw new ArgumentNullException(nameof(manufacturedType));
        }

        /// <summary>
        /// Gets the block type this factory creates.
        /// </summary>
        public IBlockType ManufacturedType { get; }

        internal abstract RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance);
    }
}
