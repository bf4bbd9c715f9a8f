/*
 * Creates MqttReceiverRuntimeBlock instances for the MQTT receiver block type, passing all
 * arguments through. Its constructor is public and it has no static Instance, so callers construct
 * the factory themselves.
 */
namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    using SympholightCore.Workflow.Blocks.Misc.Model;
    using SympholightCore.Workflow.Engine;
    using SympholightCore.Workflow.Model;
    using System;

    public class MqttReceiverRuntimeBlockFactory : RuntimeBlockFactory
    {
        public MqttReceiverRuntimeBlockFactory()
            : base(MqttReceiverBlock.Type)
        {
        }

        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            return new MqttReceiverRuntimeBlock(owner, notifyInitialized, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance);
        }
    }
}
