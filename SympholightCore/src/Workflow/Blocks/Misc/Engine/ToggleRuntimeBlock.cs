/*
 * Each trigger input inverts a boolean state output and fires Triggered when the state becomes
 * true or Released when it becomes false. Changing the initial-state property sets the state
 * directly and fires the same events, while initialization sets it without any event.
 */
using System;
using System.Collections.Generic;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    sealed class ToggleRuntimeBlockFactory : RuntimeBlockFactory
    {
        /// <summary>
        /// A single shared factory, because the private constructor leaves this instance as the
        /// only way to create one.
        /// </summary>
        public static ToggleRuntimeBlockFactory Instance = new ToggleRuntimeBlockFactory();

        ToggleRuntimeBlockFactory()
            : base(ToggleBlock.Type)
        {
        }

        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            return new ToggleRuntimeBlock(owner, notifyInitialized, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance);
        }
    }

    sealed class ToggleRuntimeBlock : RuntimeBlock
    {
        private readonly RuntimeDataPort<bool> _outputPort;
        private readonly RuntimeEventOutPort _triggeredPort;
        private readonly RuntimeEventOutPort _releasedPort;

        public ToggleRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode, Guid scheduleInstance, string targetId = null)
            : base(owner, notifyInitialized, ToggleBlock.Type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, targetId)
        {
            _outputPort = GetPort<bool, bool>(ToggleBlock.StatePort);
            _triggeredPort = (RuntimeEventOutPort)GetPort(ToggleBlock.TriggeredPort);
            _releasedPort = (RuntimeEventOutPort)GetPort(ToggleBlock.ReleasedPort);
        }

        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
        {
            waitingForBlocks = null;

            // Inputs other than the trigger port leave the state unchanged but still report
            // completion.
            if (initiatorDescriptor == ToggleBlock.TriggerPort)
            {
                // The new state is written to the port before the matching event fires.
                bool toggledOutput = !_outputPort.CurrentValue;
                _outputPort.SetValueFromOwner(this, toggledOutput);
                if (toggledOutput)
                {
                    _triggeredPort.FireEvent();
                }
                else
                {
                    _releasedPort.FireEvent();
                }
            }

            return true;
        }

        /// <summary>
        /// An InitialState change replaces the current state and fires the event for the new value
        /// even if it equals the old one. Every property change, this one included, then schedules
        /// the block.
        /// </summary>
        protected override void OnPropertyChanged(RuntimeBlockProperty property)
        {
            if (property.Descriptor.Identifier == ToggleBlock.InitialStateProperty.Identifier)
            {
                var changedOutput = ((RuntimeBlockProperty<bool>)property).Value;
                _outputPort.SetValueFromOwner(this, changedOutput);

                if (changedOutput)
                {
                    _triggeredPort.FireEvent();
                }
                else
                {
                    _releasedPort.FireEvent();
                }
            }

            ScheduleBlock(property);
        }

        /// <summary>
        /// Sets the starting state from the InitialState property without firing either event.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();

            _outputPort.SetValueFromOwner(this, GetPropertyValue<bool, bool>(ToggleBlock.InitialStateProperty));
        }
    }
}
