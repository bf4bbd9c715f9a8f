/*
 * Supplies SetObjectPropertyRuntimeBlock instances for SetObjectPropertyBlock.Type through the
 * shared Instance. The constructor is private, and this factory passes no content model to the
 * blocks it creates.
 */
using System;
using Torverex.Content.Model;
using SympholightCore.Workflow.Blocks.ContentModel.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.ContentModel.Engine
{
    internal sealed class SetObjectPropertyRuntimeBlockFactory : RuntimeBlockFactory
    {
        #region Constructors

        private SetObjectPropertyRuntimeBlockFactory()
            :base(SetObjectPropertyBlock.Type)
        {
            
        }

        #endregion
        #region Protected Methods and Properties

        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator, 
                WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            // The design-time identifier moves to the last position to match the block
            // constructor's parameter order.
            return new SetObjectPropertyRuntimeBlock(owner, notifyInitialized, blockId, scheduleMode, scheduleInstance, designTimeBlockIdentificator);
        }

        #endregion

        public static SetObjectPropertyRuntimeBlockFactory Instance = new SetObjectPropertyRuntimeBlockFactory();
    }
}
