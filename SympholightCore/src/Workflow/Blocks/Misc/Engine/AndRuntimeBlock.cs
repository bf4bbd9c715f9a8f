/*
 * Computes a logical AND over the block's boolean data inputs and writes it, optionally inverted,
 * to its boolean output port. RunInternal reads every boolean port except the output, plus bool
 * properties other than the invert and input-count ones. If any input reports blocks it still
 * waits for, no output is written and those blocks are returned instead. The invert flag is cached
 * in a field: it is read once in the constructor and refreshed in OnPropertyChanged. Any other
 * property change reschedules the block so the result is recomputed.
 */
using System;
using System.Collections.Generic;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    internal sealed class AndRuntimeBlock : RuntimeBlock
    {
        private readonly RuntimeDataPort<bool> _outPort;

        /// <remarks>Is set when the runtime block is created. After this only updated by changes of the <see cref="RuntimeBlockProperty"/>.</remarks>
        private bool _invertOutput;

        public AndRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            : base(owner, notifyInitialized, AndBlock.Type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, null)
        {
            // The cast assumes the invert property is always a BoolRuntimeBlockProperty; the
            // cached value stays in effect until OnPropertyChanged sees a new one.
            var invertOutputProperty = (BoolRuntimeBlockProperty)GetProperty(AndBlock.PropertyInvertOutput);
            _invertOutput = invertOutputProperty.Value;

            _outPort = GetPort(AndBlock.Output);
        }

        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
        {
            waitingForBlocks = null;

            // Starts at true, the identity of AND, so a block with no ready inputs yields true.
            // For example, inputs true and false give false, and inputs true and true give true.
            bool computedValue = true;

            for (int i = 0; i < Ports.Count; i++)
            {
                // The `as` cast filters out event ports and ports of other data types, and the
                // output port is skipped explicitly, because it is also a bool data port.
                var port = Ports[i] as RuntimeDataPort<bool>;
                if (port != null && port != _outPort)
                {
                    List<RuntimeBlock> currentWaitingForBlocks;
                    bool currentValue;
                    port.GetValue(port, out currentValue, out currentWaitingForBlocks);

                    // Only inputs that already have a value take part in the AND. Inputs still
                    // waiting contribute their blocking blocks instead.
                    if (currentWaitingForBlocks == null)
                    {
                        computedValue = computedValue && currentValue;
                    }
                    else
                    {
                        // The list is created only on the first waiting input, so null later means
                        // every input was ready; the check below depends on this.
                        if (waitingForBlocks == null)
                        {
                            waitingForBlocks = new List<RuntimeBlock>();
                        }

                        waitingForBlocks.AddRange(currentWaitingForBlocks);
                    }
                }
            }

            for (int i = 0; i < Properties.Count; i++)
            {
                var property = Properties[i] as BoolRuntimeBlockProperty;
                if (property != null && property.Descriptor != AndBlock.PropertyInvertOutput)
                {
                    // The input-count property is excluded here, so only the remaining bool
                    // properties act as extra AND operands.
                    if (property.Descriptor != AndBlock.PropertyNumberOfInputPorts)
                    {
                        computedValue = computedValue && property.Value;
                    }

                }
            }

            // When any input is still waiting, the output keeps its previous value and the waiting
            // blocks go back to the caller through the out parameter.
            if (waitingForBlocks == null)
            {
                if (_invertOutput)
                {
                    computedValue = !computedValue;
                }

                _outPort.SetValueFromOwner(this, computedValue);
            }

            return true;
        }

        protected override void OnPropertyChanged(RuntimeBlockProperty property)
        {
            // Changing the invert flag only updates the cached field and does not reschedule. The
            // new flag therefore takes effect on the next run started by something else.
            if (AndBlock.PropertyInvertOutput == property.Descriptor)
                _invertOutput = (bool)property.Value;
            else
                Owner.ScheduleBlock(this);
        }
    }
}
