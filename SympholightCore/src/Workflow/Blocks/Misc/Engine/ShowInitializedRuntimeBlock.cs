using System;
using System.Collections.Generic;

using Torverex.Contracts.Internal.ShowManagement;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.OldRenderEngine.Engine.Core;

using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    /// <summary>
    /// <see cref="RuntimeBlock"/> implementation for the <see cref="ShowInitializedBlock"/>.
    /// </summary>
    sealed class ShowInitializedRuntimeBlock : RuntimeBlock
    {
        readonly IShowFileManager _showFileManager;
        readonly EngineCore _engineCore;
        readonly RuntimeEventOutPort _triggerPort;

        bool _hasTriggered;

        /// <summary>
        /// Initializes a new <see cref="ShowInitializedRuntimeBlock" /> instance.
        /// </summary>
        public ShowInitializedRuntimeBlock(RuntimeWorkflowModel owner,
                                     INotifyInitialized notifyInitialized,
                                     Guid blockId,
                                     Object designTimeBlockIdentifier, IShowFileManager showFileManager, EngineCore engineCore, WorkflowScheduleModes scheduleMode, Guid scheduleInstance) :
            base(owner, notifyInitialized, ShowInitializedBlock.Type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance)
        {
            _showFileManager = showFileManager;
            _engineCore = engineCore;
            // The handlers below run on engine or show-manager events, outside the workflow
            // scheduler.
            _triggerPort = (RuntimeEventOutPort) GetPort(ShowInitializedBlock.ShowInitialized);

            // the event is only triggered once, on whichever of the following events comes first

            // subscribe for engine started event
            _engineCore.Started += HandleEngineStartedOrShowInitialized;

            // same for show finish load
            _showFileManager.FinishLoad += HandleEngineStartedOrShowInitialized;
        }

        /// <summary>
        /// Unsubscribes from both events. Without this, the engine core and show file manager would
        /// keep a destroyed block alive and keep calling it.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            _engineCore.Started -= HandleEngineStartedOrShowInitialized;
            _showFileManager.FinishLoad -= HandleEngineStartedOrShowInitialized;
        }

        /// <summary>
        ///   Runs the block.
        /// </summary>
        /// <returns>
        ///   Boolean. True if the block needs to be scheduled again, false otherwhise.
        /// </returns>
        protected override Boolean RunInternal(Object       initiator, Object initiatorDescriptor, RuntimePort remoteInitiator,
                                               out List<RuntimeBlock> waitingForBlocks, ref Boolean blockRequestedReschedule)
        {
            // The block does its work only through event handlers, so a scheduled run has nothing
            // to do.
            waitingForBlocks = null;
            return true;
        }

        // event cb
        void HandleEngineStartedOrShowInitialized(object sender, EventArgs e) {

            // Both events can arrive, and possibly on different threads. The atomic section with
            // the flag makes the output fire at most once. If FireEvent returns false, a later
            // event retries.
            ExecuteAtomicaly(() => {
                if (!_hasTriggered)
                    _hasTriggered = _triggerPort.FireEvent();
            });
        }
    }
}
