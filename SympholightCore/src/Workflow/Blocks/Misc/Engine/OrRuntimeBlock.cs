/*
 * Computes a logical OR of the block's boolean inputs, optionally inverted, and writes it to the
 * output port. A run reads every boolean data port except the output. It collects upstream blocks
 * that are not ready yet and falls back to boolean properties when no port value is true. The
 * output is written only when nothing is pending. A change to any property other than the invert
 * flag schedules the block again so the output follows.
 */
using System;
using System.Collections.Generic;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    internal sealed class OrRuntimeBlock : RuntimeBlock
    {
        private readonly RuntimeDataPort<bool> _outPort;
        /// <summary>
        /// Cached from the property and kept current by OnPropertyChanged, so RunInternal avoids a
        /// property lookup.
        /// </summary>
        private bool _invertOutput;

        public OrRuntimeBlock(
            RuntimeWorkflowModel owner,
            INotifyInitialized notifyInitialized,
            Guid blockId,
            object designTimeBlockIdentifier,
            WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            : base(owner, notifyInitialized, OrBlock.Type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, null)
        {
            var invertOutputProperty = (BoolRuntimeBlockProperty) this.GetProperty(OrBlock.PropertyInvertOutput);
            _invertOutput = invertOutputProperty.Value;
            _outPort = this.GetPort(OrBlock.Output);
        }

        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
        {
            waitingForBlocks = null;

            var result = false;

            // Every boolean data port other than the output counts as an input, however many ports
            // the block has.
            for (var i = 0; i < Ports.Count; i++)
            {
                var dataPort = Ports[i] as RuntimeDataPort<bool>;
                if (dataPort != null && dataPort != _outPort)
                {
                    List<RuntimeBlock> blockToWaitFor;
                    bool dataPortValue;
                    dataPort.GetValue(dataPort, out dataPortValue, out blockToWaitFor);

                    // A non-null list means the upstream value is not ready yet; its blocks are
                    // gathered so the engine can wait for them, and this input contributes nothing
                    // yet.
                    if (blockToWaitFor == null)
                    {
                        result |= dataPortValue;
                    }
                    else
                    {
                        if (waitingForBlocks == null)
                        {
                            waitingForBlocks = new List<RuntimeBlock>();
                        }
                        waitingForBlocks.AddRange(blockToWaitFor);                        
                    }
                }
            }
            // Boolean properties other than the invert flag and the port count also count as
            // inputs; the first true one stops the search.
            if (!result)
            {
                for (var i = 0; i < Properties.Count; i++)
                {
                    var runtimeBlockProperty = Properties[i] as BoolRuntimeBlockProperty;
                    if (runtimeBlockProperty != null &&
                        runtimeBlockProperty.Descriptor != OrBlock.PropertyInvertOutput &&
                        runtimeBlockProperty.Descriptor != OrBlock.PropertyNumberOfInputPorts)
                    {
                        result = runtimeBlockProperty.Value;
                        if (result)
                        {
                            break;
                        }
                    }
                }
            }
            // If any input is pending, the output keeps its old value until a later run. For
            // example, inputs false and true with invert on give a result of true and an output of
            // false.
            if (waitingForBlocks == null)
            {
                if (_invertOutput)
                {
                    result = !result;
                }
                _outPort.SetValueFromOwner(this, result);
            }
            return true;
        }

        protected override void OnPropertyChanged(RuntimeBlockProperty property)
        {
            // Changing only the invert flag does not reschedule, so the output reflects the new
            // flag on the next run.
            if (OrBlock.PropertyInvertOutput == property.Descriptor)
            {
                _invertOutput = (bool) property.Value;
            }
            else
            {
                Owner.ScheduleBlock(this);
            }
        }
    }
}
