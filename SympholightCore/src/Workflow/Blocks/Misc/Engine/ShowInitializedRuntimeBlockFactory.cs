/*
 * Creates ShowInitializedRuntimeBlock instances and passes each one the show file manager and
 * engine core given to this factory's constructor. Every block the factory creates shares these
 * two services. Each block subscribes to their FinishLoad and Started events in its constructor
 * and unsubscribes in OnDestroy. Both services must therefore be available before the first block
 * is created.
 */
using System;

using Torverex.Contracts.Internal.ShowManagement;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.OldRenderEngine.Engine.Core;

using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    /// <summary>
    /// <see cref="RuntimeBlockFactory"/> for <see cref="ShowInitializedRuntimeBlock"/>s.
    /// </summary>
    sealed class ShowInitializedRuntimeBlockFactory : RuntimeBlockFactory
    {
        /// <summary>
        /// Kept only so it can be forwarded to each new block, which subscribes to its FinishLoad
        /// event.
        /// </summary>
        readonly IShowFileManager _showFileManager;
        /// <summary>
        /// Kept only so it can be forwarded to each new block, which subscribes to its Started
        /// event.
        /// </summary>
        readonly EngineCore _engineCore;

        public ShowInitializedRuntimeBlockFactory(IShowFileManager showFileManager, EngineCore engineCore) :
            base(ShowInitializedBlock.Type)
        {
            _showFileManager = showFileManager;
            _engineCore = engineCore;
        }

        // Override for creation of business runtime block instance from model instance
        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner,
                                                          INotifyInitialized notifyInitialized,
                                                          Guid                blockId, Object designTimeBlockIdentificator,
                                                          WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            // Each call creates a new block with its own subscriptions; nothing is cached by the
            // factory.
            return new ShowInitializedRuntimeBlock(owner, notifyInitialized, blockId, designTimeBlockIdentificator, _showFileManager, _engineCore, scheduleMode, scheduleInstance);
        }
    }
}
