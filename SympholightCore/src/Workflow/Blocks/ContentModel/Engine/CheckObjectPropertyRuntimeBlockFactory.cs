/*
 * Creates the runtime blocks for CheckObjectPropertyBlock.Type and gives each one the
 * RuntimeContent that was passed to this factory, so every block built by one factory works
 * against the same content model.
 */
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Common;
using SympholightCore.Workflow.Blocks.ContentModel.Engine;
using SympholightCore.Workflow.Blocks.ContentModel.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;
using System;

namespace SympholightCore.Workflow.Blocks.ContentModel.Engine
{
    internal sealed class CheckObjectPropertyRuntimeBlockFactory : RuntimeBlockFactory
    {
        #region Constructors

        public CheckObjectPropertyRuntimeBlockFactory(RuntimeContent runtimeContent)
            : base(CheckObjectPropertyBlock.Type)
        {
            _runtimeContent = runtimeContent;
        }

        #endregion
        #region Protected Methods and Properties

        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            // The design-time identifier and the schedule settings are passed through unchanged;
            // the stored content model is the only thing added.
            return new CheckObjectPropertyRuntimeBlock(owner, notifyInitialized, blockId, designTimeBlockIdentificator, _runtimeContent, scheduleMode, scheduleInstance);
        }

        #endregion

        #region Private Methods and Properties

        /// <summary>
        /// Set once in the constructor and never replaced; it is not checked for null here.
        /// </summary>
        private readonly RuntimeContent _runtimeContent;

        #endregion
    }
}
