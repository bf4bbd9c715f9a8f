using System;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    /// <summary>
    /// Needs no shared manager, because each sender block owns its own UdpClient.
    /// </summary>
    internal sealed class NetworkSenderRuntimeBlockFactory : RuntimeBlockFactory
    {
        public NetworkSenderRuntimeBlockFactory()
            : base(NetworkSenderBlock.Type)
        {   
        }

        internal override RuntimeBlock CreateRuntimeBlock(
            RuntimeWorkflowModel owner,
            INotifyInitialized notifyInitialized,
            Guid blockId, object designTimeBlockIdentificator,
            WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            return new NetworkSenderRuntimeBlock(owner, notifyInitialized, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance);
        }
    }
}
