/*
 * Turns an event arriving on one of several input ports into a value written to the Output data
 * port. The run reacts only to event-in ports whose identifier carries the input-port prefix. For
 * a bool output, the value comes from the port's display name; otherwise it comes from the value
 * property selected by the port's numeric id. Runs started any other way leave the output
 * unchanged.
 */
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;
using System;
using System.Collections.Generic;
using SympholightCore.Workflow.Blocks.Misc.Model;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    internal sealed class EventToValueRuntimeBlock : RuntimeBlock
    {
        public EventToValueRuntimeBlock(
            RuntimeWorkflowModel owner,
            INotifyInitialized notifyInitialized,
            Guid blockId,
            object designTimeBlockIdentifier,
            WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            : base(
                  owner,
                  notifyInitialized,
                  EventToValueBlock.Type,
                  blockId,
                  designTimeBlockIdentifier,
                  scheduleMode, scheduleInstance,
                  null)
        {
        }

        /// <summary>
        /// Descriptor for the input port count, defaulting to 2, readable at design time and at
        /// runtime.
        /// </summary>
        public static readonly Int64BlockPropertyDescriptor PropertyNumberOfInputPorts =
            new Int64BlockPropertyDescriptor(
                nameof(PropertyNumberOfInputPorts),
                "Number Of Input Ports",
                2,
                WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "The number of input ports.");

        protected override bool RunInternal(
            object initiator,
            object initiatorDescriptor,
            RuntimePort remoteInitiator,
            out List<RuntimeBlock> waitingForBlocks,
            ref bool blockRequestedReschedule)
        {
            waitingForBlocks = null;

            if (initiator is RuntimeEventInPort inPort && EventToValueBlock.IsInputPortPrefix(inPort.Identifier))
            {
                // A missing port, or an Output port that is not a RuntimeDataPort, throws here
                // instead of silently dropping the event.
                var outputPort = this.GetPort("Output") as RuntimeDataPort;
                if (outputPort == null)
                    throw new ArgumentNullException("Output port with ID 'Output'not found.", nameof(outputPort));

                object value;
                if (outputPort.DataType == BoolDataType.Instance)
                {
                    // Only a display name exactly equal to "True" (ordinal, so case-sensitive)
                    // yields true; any other name yields false.
                    value = string.Equals(inPort.PortDescriptor.DisplayName, bool.TrueString, StringComparison.Ordinal);
                }
                else
                {
                    // The number in the port identifier selects the value property, so event port
                    // n writes the value of value property n. A negative id is rejected with an
                    // exception.
                    int propertyId = EventToValueBlock.GetIdFromIdentifier(inPort.Identifier);
                    if (propertyId < 0)
                        throw new ArgumentOutOfRangeException("propertiesId", "Input port identifier '" + inPort.Identifier + "' is invalid");

                    var valueProperty = this.GetProperty(EventToValueBlock.CreateValuePropertyIdentifier(propertyId));
                    if (valueProperty == null)
                        throw new ArgumentNullException("Value property with ID '" + inPort.Identifier + "' not found.", nameof(valueProperty));

                    value = valueProperty.Value;
                }

                // The value is written through the owner path, with this block as the owner.
                outputPort.SetValueFromOwner(this, value);
            }

            return true;
        }
    }
}
