/*
 * Runs a timed sequence of stages. Each stage has a hold time in seconds, a value source (a
 * property or an input data port), a boolean state port and a started event port. A trigger starts
 * the sequence at the first stage. The timer callback compares the wall clock with the current
 * stage's end time and, once that has passed, moves to the next stage: it publishes the stage's
 * value on the shared output port, sets only that stage's state port true and fires its started
 * event. After the last stage, the elapsed event fires and the block goes idle. The TriggerIndices
 * property defines which numbered ports form the stages and in what order, and the retrigger
 * property decides what a trigger does while a sequence is running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Base.Utils;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    internal sealed class MultiDelayRuntimeBlock : RuntimeBlock
    {
        #region fields

        #region ports

        /// <summary>
        /// Fired once when the last stage ends. It is reassigned in OnPortCreated if the port is
        /// created again.
        /// </summary>
        private RuntimeEventOutPort _elapsedPort;

        /// <summary>
        /// Single output shared by all stages; it carries the value of whichever stage is current.
        /// </summary>
        private RuntimeDataPort _valueOutPort;

        #endregion

        #region properties

        private readonly RuntimeBlockProperty<RetriggerBehavior> _retriggerBehaviorProperty;

        #endregion

        #region state
        /// <summary>
        /// Stages in the order given by TriggerIndices; CreateMappings rebuilds the whole list.
        /// </summary>
        private readonly List<TriggerPointPorts> _holdTimes = new List<TriggerPointPorts>();
        /// <summary>
        /// Maps the numeric suffix of a port or property identifier to a position in _holdTimes.
        /// Example: indices [3, 7, 1] map 3→0, 7→1 and 1→2, so "HoldTime7" updates the second
        /// stage, and stages run in array order rather than numeric order.
        /// </summary>
        private readonly Dictionary<int, int> _identifierIndexToHoldTimesIndex = new Dictionary<int, int>();
        /// <summary>
        /// Wall-clock end of the current stage. It is DateTime.MaxValue when the stage's hold time
        /// was NaN or infinite, so that stage never ends by time.
        /// </summary>
        private DateTime _intervalEndTime;
        private int _currentIndex;
        /// <summary>
        /// Set by a LoopOnce trigger during a run; it makes the sequence restart once after it
        /// finishes.
        /// </summary>
        private bool _loopOnce;
        /// <summary>
        /// True while a sequence is running. The timer callback and live value forwarding do
        /// nothing while it is false.
        /// </summary>
        private bool _isEnabled;
        #endregion

        #endregion

        #region constructors

        public MultiDelayRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized,
            Guid blockId, object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode,
            Guid scheduleInstance, string targetId = null)
            : base(owner, notifyInitialized, MultiDelayBlock.Type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, targetId)
        {
            // Ports are fetched by descriptor here, and OnPortCreated reassigns these fields if
            // the ports are created later or again.
            _elapsedPort = (RuntimeEventOutPort)GetPort(MultiDelayBlock.ElapsedPort);
            _valueOutPort = (RuntimeDataPort)GetPort(MultiDelayBlock.ValueOutPort);

            _retriggerBehaviorProperty = GetProperty<RetriggerBehavior, RetriggerBehavior>(MultiDelayBlock.RetriggerBehaviorProperty);
        }

        #endregion

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Cleared after base teardown, so a later timer callback finds the block idle and does
            // nothing.
            _isEnabled = false;
        }

        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
        {
            waitingForBlocks = null;
            if (initiatorDescriptor == MultiDelayBlock.TriggerPort)
            {
                switch (_retriggerBehaviorProperty.Value)
                {
                    // Restart clears the current stage's state port, then begins the sequence
                    // again from stage 0.
                    case RetriggerBehavior.Restart:
                        if (_isEnabled && _holdTimes.Count > _currentIndex)
                        {
                            _holdTimes[_currentIndex].StatePort.SetValueFromOwner(this, false);
                        }
                        StartTriggeringSequenceFromStart();
                        break;
                    // While running, RestartLastTrigger only restarts the current stage's timer
                    // (now plus its hold time) and fires its started event again. The stage,
                    // output value and state ports stay as they are. When idle, it behaves like a
                    // normal start.
                    case RetriggerBehavior.RestartLastTrigger:
                        if (_isEnabled && _holdTimes.Count > _currentIndex)
                        {
                            _intervalEndTime = DateTime.Now.AddSeconds(_holdTimes[_currentIndex].HoldTime);
                            _holdTimes[_currentIndex].StartedPort?.FireEvent();
                        }
                        else
                        {
                            StartTriggeringSequenceFromStart();
                        }
                        break;
                    // With LoopOnce, an idle block starts right away. A trigger during a run is
                    // remembered and restarts the sequence once after it ends, and several
                    // triggers in one run still give only one restart.
                    case RetriggerBehavior.LoopOnce:
                        if (!_isEnabled)
                        {
                            StartTriggeringSequenceFromStart();
                            _loopOnce = false;
                        }
                        else
                        {
                            _loopOnce = true;
                        }
                        break;
                    // With Ignore, triggers that arrive while a sequence is running are dropped.
                    case RetriggerBehavior.Ignore:
                        if (!_isEnabled)
                        {
                            StartTriggeringSequenceFromStart();
                        }
                        break;
                }
            }
            else if (initiatorDescriptor is DataPortDescriptor descriptor)
            {
                if (descriptor.Identifier.StartsWith("HoldTime", StringComparison.Ordinal))
                {
                    double value = ((RuntimeDataPort<double>)initiator).CurrentValue;

                    // A negative hold time throws before the assignment below, so the stage keeps
                    // its previous hold time. NaN passes this check and is only caught when its
                    // stage starts.
                    if (value < 0)
                        throw new ArgumentOutOfRangeException(
                            descriptor.DisplayName, value,
                            "The value was not within the given range. Using previous value.");

                    var identifierIndex = descriptor.Identifier.Substring("HoldTime".Length);

                    // A suffix that does not parse or is not in the current mappings is ignored. A
                    // new hold time takes effect the next time its stage starts; the running end
                    // time is not recomputed.
                    if (int.TryParse(identifierIndex, out var index) && 
                        _identifierIndexToHoldTimesIndex.TryGetValue(index, out var internalIndex) && 
                        _holdTimes.Count > internalIndex)
                    {
                        _holdTimes[internalIndex].HoldTime = value;
                    }
                }
                else if (descriptor.Identifier.StartsWith("InputValue", StringComparison.Ordinal) && _isEnabled)
                {
                    var identifierIndex = descriptor.Identifier
                        .Substring("InputValue".Length);
                    if (int.TryParse(identifierIndex, out var index) && 
                        _identifierIndexToHoldTimesIndex.TryGetValue(index, out var internalIndex) &&
                        internalIndex == _currentIndex &&
                        _holdTimes.Count > _currentIndex)
                    {
                        _valueOutPort.SetValueFromOwner(this, _holdTimes[internalIndex].ValueInPort.CurrentValue);
                    }
                }
            }
            
            // The block never asks to be rescheduled; stage changes come from OnTimerElapsed.
            blockRequestedReschedule = false;
            return true;
        }

        protected override void OnPropertyCreated(RuntimeBlockProperty property)
        {
            base.OnPropertyCreated(property);

            // A new TriggerIndices value rebuilds all stages, reading each stage's current
            // property or port values.
            if (property.Descriptor == MultiDelayBlock.TriggerIndices)
            {
                CreateMappings(property);
                return;
            }

            // Skipped while no mappings exist yet, because there is no stage to update.
            if (property.Descriptor.Identifier.StartsWith("HoldTime", StringComparison.Ordinal) && _identifierIndexToHoldTimesIndex.Count > 0)
            {
                var identifierIndex = GetIndexFromIdentifier(property.Descriptor.Identifier, "HoldTime");
                
                if (_identifierIndexToHoldTimesIndex.TryGetValue(identifierIndex, out var internalIndex))
                {
                    _holdTimes[internalIndex].HoldTime = ((DoubleRuntimeBlockProperty)property).Value;
                }
            }
            else if (property.Descriptor.Identifier.StartsWith("InputValue", StringComparison.Ordinal) && _identifierIndexToHoldTimesIndex.Count > 0)
            {
                var identifierIndex = GetIndexFromIdentifier(property.Descriptor.Identifier, "InputValue");

                if (_identifierIndexToHoldTimesIndex.TryGetValue(identifierIndex, out var internalIndex))
                {
                    // A value property replaces any port as the stage's value source.
                    // OnPortCreated does the reverse, so whichever of the two was created last is
                    // used.
                    var hold = _holdTimes[internalIndex];
                    hold.ValueInPort = null;
                    hold.ValueInProperty = property;
                }
            }
        }

        protected override void OnPropertyChanged(RuntimeBlockProperty property)
        {
            base.OnPropertyChanged(property);

            if (property.Descriptor == MultiDelayBlock.TriggerIndices)
            {
                CreateMappings(property);
                return;
            }

            if (property.Descriptor.Identifier.StartsWith("HoldTime", StringComparison.Ordinal) && _identifierIndexToHoldTimesIndex.Count > 0)
            {
                var identifierIndex = GetIndexFromIdentifier(property.Descriptor.Identifier, "HoldTime");

                if (identifierIndex >= 0 && _identifierIndexToHoldTimesIndex.ContainsKey(identifierIndex))
                {
                    _holdTimes[_identifierIndexToHoldTimesIndex[identifierIndex]].HoldTime = ((DoubleRuntimeBlockProperty)property).Value;
                }
            }
            else if (property.Descriptor.Identifier.StartsWith("InputValue", StringComparison.Ordinal) && _identifierIndexToHoldTimesIndex.Count > 0)
            {
                var identifierIndex = GetIndexFromIdentifier(property.Descriptor.Identifier, "InputValue");

                // This looks the identifier suffix up in the mappings, like the HoldTime branch.
                if (identifierIndex >= 0 && _identifierIndexToHoldTimesIndex.TryGetValue(identifierIndex, out var internalIndex) &&
                    internalIndex == _currentIndex && _isEnabled)
                {
                    // The new value goes straight to the output only while running and only for
                    // the current stage. The property is read as Int64 here.
                    _valueOutPort.SetValueFromOwner(this, ((Int64RuntimeBlockProperty)property).Value);
                }
            }
        }

        protected override void OnPortCreated(RuntimePort port)
        {
            base.OnPortCreated(port);

            // The value-out and elapsed ports are only re-cached; they are not stage ports.
            if (port.PortDescriptor == MultiDelayBlock.ValueOutPort)
            {
                _valueOutPort = (RuntimeDataPort)port;
                return;
            }

            if (port.PortDescriptor == MultiDelayBlock.ElapsedPort)
            {
                _elapsedPort = (RuntimeEventOutPort)port;
                return;
            }

            if (port.PortDescriptor.Identifier.StartsWith("HoldTime", StringComparison.Ordinal))
            {
                var runtimeDataPort = (RuntimeDataPort<double>)port;
                var identifierIndex = GetIndexFromIdentifier(runtimeDataPort.PortDescriptor.Identifier, "HoldTime");

                // A newly created hold-time port supplies the stage's hold time from its current
                // value.
                if (_identifierIndexToHoldTimesIndex.TryGetValue(identifierIndex, out var internalIndex) && 
                    internalIndex >= 0 && 
                    internalIndex < _holdTimes.Count)
                {
                    _holdTimes[internalIndex].HoldTime = runtimeDataPort.CurrentValue;
                }
            }
            else if (port.PortDescriptor.Identifier.StartsWith("InputValue", StringComparison.Ordinal))
            {
                var runtimeDataPort = (RuntimeDataPort)port;
                var identifierIndex = GetIndexFromIdentifier(runtimeDataPort.PortDescriptor.Identifier, "InputValue");

                if (_identifierIndexToHoldTimesIndex.TryGetValue(identifierIndex, out var internalIndex) &&
                    internalIndex >= 0 && 
                    internalIndex < _holdTimes.Count)
                {
                    var hold = _holdTimes[internalIndex];
                    hold.ValueInPort = runtimeDataPort;
                    hold.ValueInProperty = null;
                }
            }
        }

        /// <summary>
        /// Advances the sequence once the current stage's end time has passed. Example: with hold
        /// times [2, 0, 5], stage 1 starts after about 2 s. Its zero hold makes this method call
        /// itself at once, so stage 2 starts without waiting for a tick as soon as the clock is
        /// past the end time, and it then runs for 5 s.
        /// </summary>
        protected override void OnTimerElapsed(long eventTimeInMicros)
        {
            if (_isEnabled && DateTime.Now > _intervalEndTime)
            {
                _currentIndex++;

                if (_currentIndex < _holdTimes.Count)
                {
                    DateTime nextIntervalEndTime = DateTime.MaxValue;
                    
                    // A NaN or infinite hold time marks the block as failed and logs an error. The
                    // stage is still entered, but with no end time, so it stays active until a
                    // retrigger.
                    if (!double.IsNaN(_holdTimes[_currentIndex].HoldTime) && !double.IsInfinity(_holdTimes[_currentIndex].HoldTime))
                    {
                        nextIntervalEndTime = DateTime.Now.AddSeconds(_holdTimes[_currentIndex].HoldTime);
                    }
                    else
                    {
                        ExecutionFailed = true;
                        _logbook.Error($"Block '{Name}' has an invalid port delay value (NaN or Infinity) at port '{_holdTimes[_currentIndex].ValueInProperty?.Identifier ?? _holdTimes[_currentIndex].ValueInPort?.PortDescriptor.Identifier}'!");
                    }
                    _intervalEndTime = nextIntervalEndTime;
                    
                    // For each new stage the order is: end time, then state ports, then output
                    // value, then the started event.
                    SwitchStatePort();

                    // Failures to fetch the value are swallowed so the sequence keeps advancing,
                    // and the output keeps the previous stage's value.
                    if (_holdTimes[_currentIndex].ValueInPort != null)
                    {
                        try
                        {
                            _valueOutPort.SetValueFromOwner(this, _holdTimes[_currentIndex].ValueInPort.GetCurrentValue());
                        }
                        catch
                        {
                            // Do nothing if the value can not be fetched, 
                            // because the according hold port has most likely been removed
                        }
                    }
                    else if (_holdTimes[_currentIndex].ValueInProperty != null)
                    {
                        try
                        {
                            _valueOutPort.SetValueFromOwner(this, _holdTimes[_currentIndex].ValueInProperty.Value);
                        }
                        catch
                        {
                            // Do nothing if the value can not be fetched, 
                            // because the according property has most likely been removed
                        }
                    }

                    _holdTimes[_currentIndex].StartedPort?.FireEvent();

                    // With a zero or negative hold, the method re-checks at once instead of
                    // waiting for a timer tick, which can chain through several short stages in
                    // one call.
                    if (_holdTimes[_currentIndex].HoldTime <= 0)
                    {
                        OnTimerElapsed(HighResolutionCounter.Microseconds);
                        return;
                    }
                }
                else
                {
                    // Past the last stage, the block goes idle, clears the last state port (all
                    // others are already false), fires elapsed, and rewinds to stage 0.
                    _isEnabled = false;
                    
                    if (_holdTimes.Count > 0)
                    {
                        _holdTimes[_holdTimes.Count - 1].StatePort.SetValueFromOwner(this, false);
                    }

                    _elapsedPort?.FireEvent();
                    _currentIndex = 0;
                    
                    // Handles a pending LoopOnce restart. Exceptions from the restart, such as an
                    // invalid first hold time, are swallowed, and the flag is cleared either way.
                    if (_loopOnce)
                    {
                        try
                        {
                            StartTriggeringSequenceFromStart();
                        }
                        catch
                        {
                            // do nothing
                        }
                        _loopOnce = false;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the current stage's state port true and every other stage's state port false.
        /// </summary>
        private void SwitchStatePort()
        {
            for (int i = 0; i < _holdTimes.Count; i++)
            {
                _holdTimes[i].StatePort.SetValueFromOwner(this, i == _currentIndex);
            }
        }
        
        /// <summary>
        /// Starts at stage 0: sets its end time, publishes its value, switches the state ports and
        /// fires its started event. With no stages, nothing beyond resetting the index happens. A
        /// NaN or infinite first hold time throws ArgumentOutOfRangeException before anything is
        /// output.
        /// </summary>
        private void StartTriggeringSequenceFromStart()
        {
            _currentIndex = 0;
                
            if (_holdTimes.Count > 0 && _currentIndex < _holdTimes.Count)
            {
                if (!double.IsNaN(_holdTimes[_currentIndex].HoldTime) && !double.IsInfinity(_holdTimes[_currentIndex].HoldTime))
                {
                    _intervalEndTime = DateTime.Now.AddSeconds(_holdTimes[_currentIndex].HoldTime);
                    // Only a positive hold marks the run as enabled at this point; a zero or
                    // negative first hold is handled below.
                    if (_holdTimes[_currentIndex].HoldTime > 0)
                    {
                        _isEnabled = true;
                    }
                        
                    if (_holdTimes[_currentIndex].ValueInProperty != null)
                    {
                        _valueOutPort.SetValueFromOwner(this, _holdTimes[_currentIndex].ValueInProperty.Value);
                    }
                    else
                    {
                        _valueOutPort.SetValueFromOwner(this, _holdTimes[_currentIndex].ValueInPort.CurrentValue);
                    }

                    SwitchStatePort();

                    _holdTimes[_currentIndex].StartedPort?.FireEvent();

                    // The immediate call advances only if _isEnabled was already true. _isEnabled
                    // is set afterwards, so that otherwise the next timer tick moves past stage 0.
                    if (_holdTimes[_currentIndex].HoldTime <= 0)
                    {
                        OnTimerElapsed(HighResolutionCounter.Microseconds);
                        _isEnabled = true;
                    }
                }
                else
                {
                    throw new ArgumentOutOfRangeException($"Block '{Name}' has an invalid port delay value (NaN or Infinity) at port '{_holdTimes[_currentIndex].ValueInProperty?.Identifier ?? _holdTimes[_currentIndex].ValueInPort?.PortDescriptor.Identifier}'!");
                }
            }
        }

        /// <summary>
        /// Rebuilds the stages from the int[] TriggerIndices value in array order. A duplicate
        /// index makes Dictionary.Add throw after the earlier stages have already been added.
        /// </summary>
        private void CreateMappings(RuntimeBlockProperty property)
        {
            var indices = ((RuntimeBlockProperty<int[]>)property).Value;
            _holdTimes.Clear();
            _identifierIndexToHoldTimesIndex.Clear();

            for (int i = 0; i < indices.Length; i++)
            {
                _holdTimes.Add(SetTriggerPorts(indices[i]));
                _identifierIndexToHoldTimesIndex.Add(indices[i], i);
            }
        }

        /// <summary>
        /// Hold time and value each come from a property when one exists for the index, and
        /// otherwise from the data port with the same identifier. State and started ports are
        /// always looked up as ports.
        /// </summary>
        private TriggerPointPorts SetTriggerPorts(int index)
        {
            var timeAndValueSet = new TriggerPointPorts();

            var descriptorIdentifier = MultiDelayBlock.CreateHoldTimeInputDescriptorIdentifier(index);
            var prop = (RuntimeBlockProperty<double>)GetProperty(descriptorIdentifier);

            if (prop != null)
            {
                timeAndValueSet.HoldTime = prop.Value;
            }
            else
            {
                var port = (RuntimeDataPort<double>)GetPort(descriptorIdentifier);
                timeAndValueSet.HoldTime = port.CurrentValue;
            }

            descriptorIdentifier = MultiDelayBlock.CreateValueInputDescriptorIdentifier(index);
            var property = GetProperty(descriptorIdentifier);

            if (property != null)
            {
                timeAndValueSet.ValueInProperty = property;
            }
            else
            {
                var port = (RuntimeDataPort)GetPort(descriptorIdentifier);
                timeAndValueSet.ValueInPort = port;
            }

            descriptorIdentifier = MultiDelayBlock.CreateStatePortDescriptorIdentifier(index);
            var statePort = (RuntimeDataPort<bool>)GetPort(descriptorIdentifier);
            timeAndValueSet.StatePort = statePort;

            descriptorIdentifier = MultiDelayBlock.CreateStartedPortDescriptorIdentifier(index);
            var startedPort = (RuntimeEventOutPort)GetPort(descriptorIdentifier);
            timeAndValueSet.StartedPort = startedPort;

            return timeAndValueSet;
        }

        /// <summary>
        /// Parses the text after the prefix; for example, "HoldTime12" with prefix "HoldTime" gives
        /// 12. A non-numeric suffix makes int.Parse throw.
        /// </summary>
        private static int GetIndexFromIdentifier(string identifier, string identifierPrefix)
        {
            var identifierPart = identifier.Substring(identifierPrefix.Length);
            return int.Parse(identifierPart);
        }

        #region helper classes

        /// <summary>
        /// Bundle for one stage. The value is read from whichever of ValueInPort and
        /// ValueInProperty was set; the create callbacks null the other.
        /// </summary>
        private class TriggerPointPorts
        {
            public double HoldTime;

            public RuntimeEventOutPort StartedPort;

            public RuntimeDataPort<bool> StatePort;

            public RuntimeDataPort ValueInPort;

            public RuntimeBlockProperty ValueInProperty;
        }

        #endregion
    }

    internal sealed class MultiDelayRuntimeBlockFactory : RuntimeBlockFactory
    {
        #region singleton

        /// <summary>
        /// Shared factory instance; the private constructor keeps it the only one.
        /// </summary>
        public static MultiDelayRuntimeBlockFactory Instance = new MultiDelayRuntimeBlockFactory();

        #endregion

        #region constructors

        private MultiDelayRuntimeBlockFactory() : base(MultiDelayBlock.Type) { }

        #endregion

        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner,
            INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentificator,
            WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            // targetId is passed as null for every block this factory builds.
            return new MultiDelayRuntimeBlock(owner, notifyInitialized, blockId, designTimeBlockIdentificator, scheduleMode, scheduleInstance, null);
        }
    }
}
