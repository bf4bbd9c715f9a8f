using System;
using Autofac;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Blocks;

namespace SympholightCore.Workflow.Engine
{
    /// <summary>
    /// A runtime block that can be asynchronously triggered by other events (not the daisy chain).
    /// </summary>
    internal abstract class EventTriggeredRuntimeBlock : RuntimeBlock
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EventTriggeredRuntimeBlock" /> class.
        /// </summary>
        /// <param name="owner">The owner of the block.</param>
        /// <param name="notifyInitialized">Provides a callback for the initialization process.</param>
        /// <param name="type">The type of the block.</param>
        /// <param name="blockId">The GUID of the block.</param>
        /// <param name="designTimeBlockIdentifier">The design-time block identifier (for debugging purposes).</param>
        /// <param name="scheduleMode">The schedule mode.</param>
        /// <param name="scheduleInstance">The schedule instance GUID.</param>
        protected EventTriggeredRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, IBlockType type, Guid blockId, object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            : base(owner, notifyInitialized, type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, null)
        {
        }

        /// <summary>
        /// Determines whether the block is executed by a Run port activity instead of a daisy chain activity.
        /// </summary>
        protected bool DoExecuteByRunPortActivity()
        {
            // A block that has a Run port is driven by that port rather than by the daisy chain.
            return GetPort(EventTriggeredBlock.RunEvent) != null;
        }

        /// <summary>
        /// Resumes the block execution after it has been paused.
        /// </summary>
        internal override void ResumeAfterPause()
        {
            // Event-based blocks stay idle after a pause and wait for their next event; only
            // blocks that are not event-based continue through the base resume.
            bool isEventBased = this.GetPropertyValue(EventTriggeredBlock.IsEventBased);
            if (!isEventBased)
            {
                base.ResumeAfterPause();
            }
        }
    }
}
