using Torverex.Base.Collections;
using Torverex.Contracts.Internal.Common;
using System;
using System.Collections.Generic;

namespace SympholightCore.Workflow.Engine
{
    /// <summary>
    /// Represents a scheduler for executing blocks in a workflow runtime.
    /// </summary>
    public sealed class WorkflowScheduler
    {
        /// <summary>
        /// Null once Deinitialize has run; every member checks it, so calls after Deinitialize
        /// become no-ops that report false.
        /// </summary>
        private WorkflowSchedulerThread? _schedulerThread;

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkflowScheduler"/> class.
        /// </summary>
        public WorkflowScheduler()
        {
            // This thread is never started or hooked to IsActiveChanged; Initialize replaces it
            // with a new one that is.
            _schedulerThread = new WorkflowSchedulerThread();
        }

        /// <summary>
        /// Gets a value indicating whether the scheduler thread is active.
        /// </summary>
        public bool IsActive =>
            _schedulerThread != null &&
            _schedulerThread.IsActive;

        /// <summary>
        /// Occurs when the active state of 
        /// the scheduler thread is changed.
        /// </summary>
        public event EventHandler<ValueEventArgs<bool>>? IsActiveChanged;

        /// <summary>
        /// Initializes the scheduler thread.
        /// </summary>
        public void Initialize()
        {
            // Replaces any earlier thread without stopping it, so callers should Deinitialize
            // before initializing again.
            _schedulerThread = new WorkflowSchedulerThread();
            _schedulerThread.IsActiveChanged += SchedulerThreadIsActiveChanged;
            _schedulerThread.Start();
        }

        /// <summary>
        /// Stops the thread and waits for it to end before unhooking and disposing it, so the final
        /// inactive event still reaches subscribers.
        /// </summary>
        public void Deinitialize()
        {
            if (_schedulerThread != null)
            {
                _schedulerThread.Stop();
                _schedulerThread.IsActiveChanged -= SchedulerThreadIsActiveChanged;
                _schedulerThread.Dispose();
                _schedulerThread = null;
            }
        }

        /// <summary>
        /// Pauses the scheduler thread.
        /// </summary>
        public void Pause()
        {
            // Stopping keeps the thread object, so Resume can start a fresh worker and replay the
            // blocks held during the pause.
            _schedulerThread?.Stop();
        }

        /// <summary>
        /// Resumes the pass scheduling of the workflow runtime.
        /// </summary>
        public void Resume()
        {
            _schedulerThread?.Start();
        }

        /// <summary>
        /// Schedules the block.
        /// </summary>
        /// <param name="block">The block to schedule.</param>
        /// <returns>
        /// True if the block has been scheduled, false if the workflow runtime isn't started.
        /// </returns>
        internal bool ScheduleBlock(RuntimeBlock block)
        {
            return
                _schedulerThread != null &&
                _schedulerThread.ScheduleBlock(block);
        }

        /// <summary>
        /// Schedules the blocks.
        /// </summary>
        /// <param name="blocks">The blocks.</param>
        /// <returns>
        /// True if any of the block has been scheduled, false if the workflow runtime isn't started.
        /// </returns>
        internal bool ScheduleBlocks(IList<RuntimeBlock> blocks)
        {
            // Reads the field once so a concurrent Deinitialize cannot null it between the check
            // and the call.
            var thread = _schedulerThread;
            return thread != null && thread.ScheduleBlocks(blocks);
        }

        private void SchedulerThreadIsActiveChanged(
            object? sender, ValueEventArgs<bool> e)
        {
            IsActiveChanged?.Invoke(this, e);
        }
    }
}
