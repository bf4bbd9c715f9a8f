/*
 * Creates SendMailRuntimeBlock instances for the send-mail block type through the shared static
 * Instance; the constructor is private, so other code cannot build another factory. The factory
 * keeps no state, and each call builds a new block from its arguments alone.
 */
using System;

using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    /// <summary>
    /// <see cref="RuntimeBlockFactory"/> for <see cref="SendMailRuntimeBlock"/>s.
    /// </summary>
    sealed class SendMailRuntimeBlockFactory : RuntimeBlockFactory
    {
        public static SendMailRuntimeBlockFactory Instance = new SendMailRuntimeBlockFactory();

        SendMailRuntimeBlockFactory() :
            base(SendMailBlock.Type)
        {
        }

        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized,
                                                          Guid                blockId, Object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            // Unlike the script factory, there is no design-time lookup, so the result is never
            // null.
            return new SendMailRuntimeBlock(owner, notifyInitialized, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance);
        }
    }
}
