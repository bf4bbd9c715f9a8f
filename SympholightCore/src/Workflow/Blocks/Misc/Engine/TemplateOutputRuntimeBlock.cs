/*
 * Passes values and events from inside a template workflow outward through two callbacks. When run
 * from its output value port, it hands that port's current value to the data callback. When run
 * from its output event port, it invokes the event callback. Any other initiator does nothing, and
 * the run reports that the block did not execute. The enclosing template block sets the callbacks
 * when it maps one of its own ports to this block, and they must be in place before this block
 * runs.
 */
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using System;
using System.Collections.Generic;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    internal sealed class TemplateOutputRuntimeBlock : RuntimeBlock
    {
        /// <summary>
        /// Each field holds one callback. Registering again replaces the earlier one, and
        /// registering null detaches it.
        /// </summary>
        private Action _eventFired;
        private Action<object> _dataChanged;

        public TemplateOutputRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized,
            Guid blockId, object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode,
            Guid scheduleInstance)
            : base(owner, notifyInitialized, TemplateOutputBlock.Type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance)
        {
        }

        public void RegisterDataPortChangedHandler(Action<object> dataChanged)
        {
            _dataChanged = dataChanged;
        }

        public void RegisterEventFiredHandler(Action eventFired)
        {
            _eventFired = eventFired;
        }

        /// <summary>
        /// The descriptors are compared by reference, because initiatorDescriptor is typed object.
        /// </summary>
        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks,
            ref bool blockRequestedReschedule)
        {
            waitingForBlocks = null;
            var executed = false;

            if (initiatorDescriptor == TemplateOutputBlock.OutputValuePort)
            {
                if (_dataChanged == null)
                    throw new InvalidOperationException("Internal Error: DataPortChanged callback not set.");

                _dataChanged(((RuntimeDataPort)initiator).CurrentValue);
                executed = true;
            }
            else if (initiatorDescriptor == TemplateOutputBlock.OutputEventPort)
            {
                if (_eventFired == null)
                    throw new InvalidOperationException("Internal Error: EventFired callback not set.");

                _eventFired();
                executed = true;
            }
            return executed;
        }
    }
}
