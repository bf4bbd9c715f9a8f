/*
 * Routes a string from the input port to the outputs registered for that exact string, as a switch
 * statement would. Output ports are tracked as they are created and removed. Each expression maps
 * to its list of ports, and every boolean expression port is also kept in a flat list so the
 * non-matching ones can be reset. On each new input, the matching boolean ports become true, the
 * rest become false, and matching event ports fire. An input with no match drives the default
 * outputs unless it appears in the ignored-cases property. That property is split into a list
 * whenever it or its separator is created or changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    internal sealed class SwitchCaseRuntimeBlock : RuntimeBlock
    {
        private RuntimeDataPort<bool>                                        _defaultOutputBoolPort;
        private RuntimeEventOutPort                                          _defaultOutputEventPort;
        /// <summary>
        /// Keyed by the case expression. One expression may own several ports, for example a
        /// boolean port and an event port for the same case.
        /// </summary>
        private readonly Dictionary<string, List<RuntimePort>>               _expressionPortDictionary = new Dictionary<string, List<RuntimePort>>();
        /// <summary>
        /// Every boolean expression port across all cases, used to set the non-matching ones back
        /// to false after a lookup.
        /// </summary>
        private readonly List<RuntimeDataPort<bool>>                         _boolOutDataPorts         = new List<RuntimeDataPort<bool>>();
        /// <summary>
        /// Inputs listed here produce no default output when they match no case; the list is
        /// rebuilt by UpdateIgnoreCasesList.
        /// </summary>
        private List<string>                                                 _ignoredCasesList         = new List<string>();

        public SwitchCaseRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode, Guid scheduleInstance, string targetId = null)
            : base(owner, notifyInitialized, SwitchCaseBlock.Type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, targetId)
        {
            // These may still be null here. OnPortCreated and OnPortRemoved keep both fields in
            // step with ports added or removed later, and every use goes through a
            // null-conditional call.
            _defaultOutputBoolPort  = GetPort(SwitchCaseBlock.DefaultBooleanPort);
            _defaultOutputEventPort = GetPort(SwitchCaseBlock.DefaultEventPort) as RuntimeEventOutPort;
        }

        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
        {
            waitingForBlocks = null;

            // Only a trigger from the input port starts a lookup; other initiators fall through
            // and the block still reports success.
            if (initiatorDescriptor == SwitchCaseBlock.InputPort)
            {
                var result = GetInPortValue(SwitchCaseBlock.InputPort, out waitingForBlocks);
                // A non-null list means the input value depends on blocks that have not run yet,
                // so the lookup is skipped and the outputs keep their previous values.
                if (waitingForBlocks == null)
                {
                    ExecuteLookup(result);
                }
            }

            return true;
        }

        protected override void OnPropertyChanged(RuntimeBlockProperty property)
        {
            base.OnPropertyChanged(property);
            
            if (property.Descriptor.Equals(SwitchCaseBlock.Seperator) ||
                property.Descriptor.Equals(SwitchCaseBlock.IgnoredCases))
            {
                UpdateIgnoreCasesList();
            }
        }

        private void UpdateIgnoreCasesList()
        {
            _ignoredCasesList.Clear();
            // StringSplitOptions.None keeps empty entries: with separator ";" the text "a;;b"
            // yields "a", "" and "b". An empty entry has no effect, because ExecuteLookup returns
            // before the ignore check for an empty input.
            string[] ignoredCasesTmpArray = GetPropertyValue(SwitchCaseBlock.IgnoredCases).Split(new string[] { GetPropertyValue(SwitchCaseBlock.Seperator) }, StringSplitOptions.None);
            _ignoredCasesList.AddRange(ignoredCasesTmpArray);
        }

        protected override void OnPropertyCreated(RuntimeBlockProperty property)
        {
            base.OnPropertyCreated(property);

            if (property.Descriptor.Equals(SwitchCaseBlock.Seperator) ||
                property.Descriptor.Equals(SwitchCaseBlock.IgnoredCases))
            {
                UpdateIgnoreCasesList();
            }
        }

        protected override void OnPortCreated(RuntimePort port)
        {
            base.OnPortCreated(port);

            // Default ports are matched by identifier first and return early, so they never enter
            // the expression dictionary.
            if (port.Identifier == SwitchCaseBlock.DefaultBooleanPort.Identifier)
            {
                _defaultOutputBoolPort = (RuntimeDataPort<bool>) port;
                return;
            }

            if (port.Identifier == SwitchCaseBlock.DefaultEventPort.Identifier)
            {
                _defaultOutputEventPort = (RuntimeEventOutPort) port;
                return;
            }

            // Ports whose identifier decodes to an expression are grouped under that expression;
            // any other port is left to the base class.
            if (SwitchCaseBlock.GetExpressionFromIdentifier(port.Identifier, out string expression))
            {
                if (!_expressionPortDictionary.ContainsKey(expression))
                {
                    _expressionPortDictionary[expression] = new  List<RuntimePort>();
                }

                _expressionPortDictionary[expression].Add(port);

                if ((port as RuntimeDataPort<bool>) is RuntimeDataPort<bool> portBool)
                {
                    _boolOutDataPorts.Add(portBool);
                }
            }
        }

        protected override void OnPortRemoved(RuntimePort port)
        {
            base.OnPortRemoved(port);

            if (port.Identifier == SwitchCaseBlock.DefaultBooleanPort.Identifier)
            {
                _defaultOutputBoolPort = null;
                return;
            }

            if (port.Identifier == SwitchCaseBlock.DefaultEventPort.Identifier)
            {
                _defaultOutputEventPort = null;
                return;
            }

            if (SwitchCaseBlock.GetExpressionFromIdentifier(port.Identifier, out string expression))
            {
                if (_expressionPortDictionary.TryGetValue(expression, out List<RuntimePort> runtimePort))
                {
                    runtimePort.Remove(port);
                    // Dropping the empty list means a removed case is no longer matched, so such
                    // input takes the default path.
                    if (runtimePort.Count == 0)
                    {
                        _expressionPortDictionary.Remove(expression);
                    }
                }

                if ((port as RuntimeDataPort<bool>) is RuntimeDataPort<bool> portBool)
                {
                    _boolOutDataPorts.Remove(portBool);
                }
            }
        }

        private void ExecuteLookup(string expression)
        {
            // A null or empty input does nothing at all: neither the default nor the case outputs
            // change.
            if (string.IsNullOrEmpty(expression))
            {
                // NOP
            }
            else
            {
                if (_expressionPortDictionary.TryGetValue(expression, out List<RuntimePort> runtimePorts))
                {
                    // The default boolean is cleared before the case outputs are set, so only one
                    // path reports true.
                    _defaultOutputBoolPort?.SetValueFromOwner(this, false);

                    // Copy of all boolean case ports. Matched ones are removed as they are set
                    // true, and what remains is set false below. With cases "A" and "B" and input
                    // "A", A becomes true, B false and the default false.
                    var dataPorts = new HashSet<RuntimeDataPort<bool>>(_boolOutDataPorts);
                    foreach (var runtimePort in runtimePorts)
                    {
                        if ((runtimePort as RuntimeDataPort<bool>) is RuntimeDataPort<bool> dataPort)
                        {
                            dataPorts.Remove(dataPort);
                            dataPort.SetValueFromOwner(this, true);
                        }
                        else
                        {
                            // Fire event ports
                            (runtimePort as RuntimeEventOutPort)?.FireEvent();
                        }
                    }

                    foreach (var dataPort in dataPorts)
                    {
                        dataPort.SetValueFromOwner(this, false);
                    }
                }
                else
                {
                    // No case matched. Every boolean output is cleared first, so after an ignored
                    // input all of them read false and no event fires.
                    _defaultOutputBoolPort?.SetValueFromOwner(this, false);

                    foreach (var dataPort in _boolOutDataPorts)
                    {
                        dataPort.SetValueFromOwner(this, false);
                    }

                    // Like the dictionary lookup above, this compares strings exactly, so "a" does
                    // not match "A".
                    if (!_ignoredCasesList.Contains(expression))
                    {
                        // Fire defaults
                        _defaultOutputBoolPort?.SetValueFromOwner(this, true);
                        _defaultOutputEventPort?.FireEvent();
                    }
                }
            }
        }
    }
}
