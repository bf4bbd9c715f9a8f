/*
 * Compares comparand A, read from a port, with comparand B, read from a port or else from a
 * property, using the selected operator, and writes the boolean result to the condition-met output
 * port. The created, removed, connected, disconnected and changed callbacks keep the cached
 * operator and output port current and ask the owning workflow to schedule this block again. When
 * the block runs, RunInternal decides whether to evaluate at all, and CompareDynamicTypes fetches
 * both values, converts B to A's runtime type and applies the operator.
 */
using System;
using System.Collections.Generic;
using SympholightCore.Workflow.Blocks.Data;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    internal sealed class CheckConditionRuntimeBlock : EventTriggeredRuntimeBlock
    {
        /// <summary>
        /// Cached output port that receives the result; it is cleared when that port is removed and
        /// set again when a port with the condition-met descriptor is created.
        /// </summary>
        private RuntimeDataPort<bool> _outPort;
        /// <summary>
        /// Cached operator used by every comparison; it is read once here and updated only when the
        /// operator property changes.
        /// </summary>
        private CompareOperator _currentOperator;

        public CheckConditionRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            : base(owner, notifyInitialized, CheckConditionBlock.Type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance)
        {
            _currentOperator = GetPropertyValue<CompareOperator, CompareOperator>(CheckConditionBlock.PropertyCompareOperator);
            _outPort = GetPort<bool, bool>(CheckConditionBlock.PortConditionMet);
        }

        protected override void OnPortRemoved(RuntimePort port)
        {
            base.OnPortRemoved(port);
            // Removing the output port only clears the cache; removing any other port can
            // reschedule.
            if (port == _outPort)
            {
                _outPort = null;
            }
            else
            {
                // Rescheduling waits until ports and properties together number at least three,
                // the same check used by every created and removed callback.
                if (Ports.Count + Properties.Count >= 3)
                {
                    Owner.ScheduleBlock(this);
                }
            }
        }

        protected override void OnPortCreated(RuntimePort port)
        {
            base.OnPortCreated(port);
            // Matched by descriptor so a re-created output port replaces the cached one.
            if (port.PortDescriptor == CheckConditionBlock.PortConditionMet)
            {
                _outPort = (RuntimeDataPort<bool>)port;
            }

            if (Ports.Count + Properties.Count >= 3)
            {
                Owner.ScheduleBlock(this);
            }
        }

        protected override void OnPropertyCreated(RuntimeBlockProperty property)
        {
            if (Ports.Count + Properties.Count >= 3)
            {
                Owner.ScheduleBlock(this);
            }
        }

        protected override void OnPropertyRemoved(RuntimeBlockProperty property)
        {
            if (Ports.Count + Properties.Count >= 3)
            {
                Owner.ScheduleBlock(this);
            }
        }

        protected override void OnPortConnected(WorkflowConnection<RuntimePort> connection)
        {
            Owner.ScheduleBlock(this);
        }

        protected override void OnPortDisconnected(RuntimePort ownPort, RuntimePort targetPort)
        {
            Owner.ScheduleBlock(this);
        }

        protected override void OnPropertyChanged(RuntimeBlockProperty property)
        {
            // Only the operator and comparand B properties affect the result, so other property
            // changes do not reschedule.
            if (property.Descriptor == CheckConditionBlock.PropertyCompareOperator)
            {
                // The cache is updated before scheduling so the next run uses the new operator.
                _currentOperator = ((RuntimeBlockProperty<CompareOperator>)property).Value;
                Owner.ScheduleBlock(this);
            }
            else if (property.Descriptor.Equals(CheckConditionBlock.ComparandB.PropertyDescriptor))
            {
                Owner.ScheduleBlock(this);
            }
        }

        protected override bool RunInternal(object initiator, object initiatorDescriptor,
            RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks,
            ref bool blockRequestedReschedule)
        {
            // Stays false unless a comparison is actually made, so a missing comparand A port
            // reports false.
            var valueAPortComputed = false;
            waitingForBlocks = null;

            var valueAPort = GetPortById(CheckConditionBlock.ComparandA.Identifier) as RuntimeDataPort;
            var initiatorPort = initiator as RuntimeDataPort;
            // An update arriving from a data port in passive mode counts as a trigger even in
            // event-based mode.
            var isOnUpdateOfPassivePort = initiatorPort != null && initiatorPort.CurrentPortMode == PortMode.Passive;

            // we need to trigger block run with event because we can't watch two params at once in condition block (ex. variable changed on distant server)
            if (GetPropertyValue<bool, bool>(EventTriggeredBlock.IsEventBased) && initiatorDescriptor != EventTriggeredBlock.RunEvent && !isOnUpdateOfPassivePort)
            {
                // In event-based mode, a run not started by the run event or by a passive port
                // update returns true without writing the output.
                return true;
            }

            if (valueAPort != null)
            {
                valueAPortComputed = CompareDynamicTypes(ref waitingForBlocks, valueAPort);
            }

            return valueAPortComputed;
        }

        /// <summary>
        /// Returns true only after writing the output; it returns false without writing when
        /// comparand B is missing, an upstream block is still pending, or conversion fails.
        /// </summary>
        private bool CompareDynamicTypes(ref List<RuntimeBlock> waitingForBlocks, RuntimeDataPort valueAPort)
        {
            var valueBPort = GetPort(CheckConditionBlock.ComparandB.Identifier) as RuntimeDataPort;
            var valueBProperty = GetProperty(CheckConditionBlock.ComparandB.PropertyDescriptor);
            // Neither a comparand B port nor a comparand B property exists, so there is nothing to
            // compare.
            if (valueBPort == null && valueBProperty == null)
            {
                return false;
            }

            valueAPort.GetValue(valueAPort, out var valueA, out var waitingForBlocksA);
            object valueB = null;
            List<RuntimeBlock> waitingForBlocksB = null;
            if (valueBPort != null)
            {
                valueBPort.GetValue(valueBPort, out valueB, out waitingForBlocksB);
            }

            // If either value is still waiting on other blocks, both lists are merged into
            // waitingForBlocks for the caller, and no result is written.
            if ((waitingForBlocksA != null && waitingForBlocksA.Count > 0) || (waitingForBlocksB != null && waitingForBlocksB.Count > 0))
            {
                waitingForBlocks = new List<RuntimeBlock>();
                if (waitingForBlocksA != null)
                {
                    waitingForBlocks.AddRange(waitingForBlocksA);
                }

                if (waitingForBlocksB != null)
                {
                    waitingForBlocks.AddRange(waitingForBlocksB);
                }

                return false;
            }

            var resultOut = false;

            if (valueA != null)
            {
                // A comparand B port takes precedence over the comparand B property.
                object valueBNormalized = valueBPort != null ? valueB : valueBProperty.GetValue();

                var valueAComparable = valueA as IComparable;                
                object valueBNormalizedType;
                // B is converted to A's type; for example, A = 5 (int) and B = "7" (string) gives
                // 7, so SmallerThan yields true.
                if (valueBNormalized != null && valueA.GetType() != valueBNormalized.GetType())
                {
                    try
                    {
                        // A value that cannot be converted, such as "abc" to int, throws and ends
                        // the run with false.
                        valueBNormalizedType = Convert.ChangeType(valueBNormalized, valueA.GetType());
                    }
                    catch (Exception)
                    {
                        // skip invalid state, values probably not yet initialized
                        return false;
                    }
                }
                else
                {
                    valueBNormalizedType = valueBNormalized;
                }

                // A value that is not IComparable leaves the result false, as does a null A.
                if (valueAComparable != null)
                {
                    // An operator without a case below leaves the result false.
                    switch (_currentOperator)
                    {
                        case CompareOperator.SmallerThan:
                            resultOut = valueAComparable.CompareTo(valueBNormalizedType) < 0;
                            break;

                        case CompareOperator.GreaterThan:
                            resultOut = valueAComparable.CompareTo(valueBNormalizedType) > 0;
                            break;

                        case CompareOperator.SmallerThanOrEquals:
                            resultOut = valueAComparable.CompareTo(valueBNormalizedType) <= 0;
                            break;

                        case CompareOperator.GreaterThanOrEquals:
                            resultOut = valueAComparable.CompareTo(valueBNormalizedType) >= 0;
                            break;

                        case CompareOperator.Equals:
                            resultOut = valueAComparable.CompareTo(valueBNormalizedType) == 0;
                            break;
                    }
                }
            }

            // The result is written even when it is false because A was null or not comparable.
            _outPort.SetValueFromOwner(this, resultOut);
            return true;
        }
    }
}
