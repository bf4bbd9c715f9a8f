using System;
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Sequencer.LiveModel;
using SympholightCore.Workflow.Blocks.Sequencer.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Sequencer.Engine
{
    /// <summary>
    /// A RuntimeBlockFactory instance creates new RuntimeBlock instances.
    /// </summary>
    sealed class SequencerControlRuntimeBlockFactory : RuntimeBlockFactory
    {
        private readonly LiveModelSequencer _liveModelSequencer;
        private readonly RuntimeContent _runtimeContent;
        
        /// <summary>
        /// The sequencer and runtime content are shared by every block this factory creates.
        /// </summary>
        public SequencerControlRuntimeBlockFactory(LiveModelSequencer liveModelSequencer, RuntimeContent runtimeContent)
            : base(SequencerControlBlock.Type)
        {
            _liveModelSequencer = liveModelSequencer;
            _runtimeContent = runtimeContent;
        }

        /// <summary>
        /// Creates a new runtime block instance.
        /// </summary>
        /// <param name="owner">The runtime workflow model that will own the runtime block and be owned by it.</param>
        /// <param name="notifyInitialized">The object whose <see cref="Initialize"/> method will be invoked by the newly created runtime block when it has been initialized.</param>
        /// <param name="blockId">The id of the design time block that the runtime block will represent.</param>
        /// <param name="designTimeBlockIdentificator">The key the runtime model uses to identify the object representing the design time block.</param>
        /// <param name="scheduleMode">The schedule mode according to which the runtime block will be executed</param>
        /// <param name="scheduleInstance">If the <paramref name="scheduleMode"/> is set to <see cref="WorkflowScheduleModes.RunOncePerRuntimeContentObject"/>, this value must be the identifier of the runtime content object used by the runtime block.</param>
        /// <returns>The new runtime block instance.</returns>
        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            // Each call produces an independent block that subscribes to the shared sequencer
            // events itself.
            SequencerControlRuntimeBlock runtimeBlock = new SequencerControlRuntimeBlock(owner, notifyInitialized, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance, _liveModelSequencer, _runtimeContent);
            return runtimeBlock;
        }
    }
}
