/*
 * Creates DaylightThresholdValueRuntimeBlock instances for the DaylightThresholdValueBlock type.
 * It is built with a show file manager and an engine core and hands the same two objects to every
 * block it creates. Each of those blocks subscribes to their Started and FinishLoad events and
 * unsubscribes in OnDestroy.
 */
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.OldRenderEngine.Engine.Core;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using System;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    internal sealed class DaylightThresholdValueRuntimeBlockFactory : RuntimeBlockFactory
    {
        private readonly IShowFileManager _showFileManager;
        private readonly EngineCore _engineCore;

        public DaylightThresholdValueRuntimeBlockFactory(IShowFileManager showFileManager, EngineCore engineCore)
            : base(DaylightThresholdValueBlock.Type)
        {
            this._showFileManager = showFileManager;
            this._engineCore = engineCore;
        }

        internal override RuntimeBlock CreateRuntimeBlock(
            RuntimeWorkflowModel owner,
            INotifyInitialized notifyInitialized,
            Guid blockId,
            object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            return new DaylightThresholdValueRuntimeBlock(owner, notifyInitialized, blockId, designTimeBlockIdentificator, this._showFileManager, this._engineCore, scheduleMode, scheduleInstance);
        }
    }
}
