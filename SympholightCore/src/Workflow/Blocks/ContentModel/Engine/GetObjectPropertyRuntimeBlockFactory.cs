/*
 * Creates GetObjectPropertyRuntimeBlock instances for GetObjectPropertyBlock.Type and gives each
 * the RuntimeContent supplied to this factory, so their property-change subscriptions attach to
 * that model.
 */
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Common;
using SympholightCore.Workflow.Blocks.ContentModel.Engine;
using SympholightCore.Workflow.Blocks.ContentModel.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using System;

namespace SympholightCore.Workflow.Blocks.ContentModel.Engine
{
    internal sealed class GetObjectPropertyRuntimeBlockFactory : RuntimeBlockFactory
    {
        #region Constructors

        public GetObjectPropertyRuntimeBlockFactory(RuntimeContent runtimeContent)
            : base(GetObjectPropertyBlock.Type)
        {
            _runtimeContent = runtimeContent;
        }

        #endregion
        #region Protected Methods and Properties

        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            // The content model is inserted between the design-time identifier and the schedule
            // settings to match the block constructor's parameter order.
            return new GetObjectPropertyRuntimeBlock(owner, notifyInitialized, blockId, designTimeBlockIdentificator, _runtimeContent, scheduleMode, scheduleInstance);
        }

        #endregion

        #region Private Methods and Properties

        /// <summary>
        /// Each block subscribes to this model's PropertyChanged event in its constructor, so the
        /// model must be non-null when blocks are created.
        /// </summary>
        private readonly RuntimeContent _runtimeContent;

        #endregion
    }
}
