/*
 * Forwards one of two inputs, the True input or the False input, to the output port, choosing by
 * the current boolean value of the condition port. Each input may be a connected data port or,
 * when no such port exists, a block property with the same identifier. A change of the condition
 * re-reads the selected input, while a change on the other input is ignored until the condition
 * flips. Property changes reschedule the block so the changed value can be forwarded.
 */
using System;
using System.Collections.Generic;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    internal sealed class SwitchConditionRuntimeBlock : RuntimeBlock
    {
        private readonly RuntimeDataPort<bool> _conditionPort;
        
        public SwitchConditionRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            : base(owner, notifyInitialized, SwitchConditionBlock.Type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, null)
        {
            _conditionPort = GetPort(SwitchConditionBlock.Condition);
        }

        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
        {
            waitingForBlocks = null;

            if (initiatorDescriptor == SwitchConditionBlock.Condition)
            {
               var  outPort           = GetPort(SwitchConditionBlock.Output);
                // The identifier is built from the condition: true selects the "True" input and
                // false the "False" input. A port with that identifier is tried first.
                var dataPort           = (RuntimeDataPort)GetPort(SwitchConditionBlock.CreateInputIdentifier(_conditionPort.CurrentValue ? "True" : "False"));
               if (dataPort != null)
               {
                   // When the value is not available, waitingForBlocks is filled and the output
                   // keeps its old value.
                   if (dataPort.GetValue(dataPort, out object result, out waitingForBlocks))
                    {
                        outPort.SetValueFromOwner(this, result);
                   }
               }
               else
               {
                   // There is no port for the selected input, so its value is taken from the
                   // property of the same identifier.
                   var property = GetProperty(SwitchConditionBlock.CreateInputIdentifier(_conditionPort.CurrentValue ? "True" : "False"));
                   if (property != null)
                   {
                       outPort.SetValueFromOwner(this, property.GetValue());
                   }
               }
            }
            else
            {
                var portId = SwitchConditionBlock.CreateInputIdentifier(_conditionPort.CurrentValue ? "True" : "False");
                
                if (initiatorDescriptor is IPortDescriptor portDesc)
                {
                    // Only the currently selected input is forwarded; a value arriving on the
                    // other input leaves the output unchanged.
                    if (portDesc.Identifier == portId)
                    {
                        // Post again
                        var port = (RuntimeDataPort)initiator;
                        var outPort = GetPort(SwitchConditionBlock.Output);

                        if (port.GetValue(port, out object outValue, out waitingForBlocks))
                        {
                            outPort.SetValueFromOwner(this, outValue);
                        }
                    }
                }
                else
                {
                    // Check to see if it is a property change
                    for (int i = 0; i < Properties.Count; i++)
                    {
                        var property = Properties[i];

                        // Any initiator that is not a port descriptor is handled as a property
                        // change: the selected input's property, if present, is copied to the
                        // output.
                        if (property.Identifier == portId)
                        {
                            var outPort = GetPort(SwitchConditionBlock.Output);
                            outPort.SetValueFromOwner(this, property.Value);
                            break;
                        }
                    }
                }
            }
            
            // The block reports completion only when no upstream block is still pending.
            return waitingForBlocks == null;
        }

        protected override void OnPropertyChanged(RuntimeBlockProperty property)
        {
            base.OnPropertyChanged(property);
            // Scheduling the block makes it run again, so the changed property can reach the
            // output.
            Owner.ScheduleBlock(this);
        }
    }
}
