/*
 * Builds NetworkReceiverRuntimeBlock instances for the NetworkReceiverBlock type.
 */
using System;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    internal sealed class NetworkReceiverRuntimeBlockFactory : RuntimeBlockFactory
    {
        private readonly UdpClientManager _udpClientManager;

        public NetworkReceiverRuntimeBlockFactory(UdpClientManager udpClientManager)
            : base(NetworkReceiverBlock.Type)
        {   
            // One UdpClientManager is held here and handed to every receiver block this factory
            // creates, so all of them register with the same manager.
            _udpClientManager = udpClientManager;
        }

        internal override RuntimeBlock CreateRuntimeBlock(
            RuntimeWorkflowModel owner,
            INotifyInitialized notifyInitialized,
            Guid blockId, object designTimeBlockIdentificator,
            WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            return new NetworkReceiverRuntimeBlock(owner, notifyInitialized, blockId, designTimeBlockIdentificator, _udpClientManager, scheduleMode, scheduleInstance);
        }
    }
}
