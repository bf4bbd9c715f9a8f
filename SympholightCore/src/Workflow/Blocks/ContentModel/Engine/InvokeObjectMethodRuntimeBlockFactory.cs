/*
 * Supplies InvokeObjectMethodRuntimeBlock instances for InvokeObjectMethodBlock.Type through the
 * shared Instance. The constructor is private and the factory holds no state, so one object serves
 * every caller.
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
    internal sealed class InvokeObjectMethodRuntimeBlockFactory : RuntimeBlockFactory
    {
        #region Constructors

        private InvokeObjectMethodRuntimeBlockFactory()
            :base(InvokeObjectMethodBlock.Type)
        {
            
        }

        #endregion
        #region Protected Methods and Properties

        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            // The block constructor takes the design-time identifier last, after the schedule
            // settings, so it is passed in a different position from the factory's parameters.
            return new InvokeObjectMethodRuntimeBlock(owner, notifyInitialized, blockId, scheduleMode, scheduleInstance, designTimeBlockIdentificator);
        }

        #endregion

        public static InvokeObjectMethodRuntimeBlockFactory Instance = new InvokeObjectMethodRuntimeBlockFactory();
    }
}
