/*
 * Drives one numeric output that ramps linearly between a lower and an upper bound over a set fade
 * time, plus an inverted output mirrored inside those bounds. Bounds, fade time and an external
 * preset value can arrive as properties or as data ports, and every route ends in the same Update
 * methods, which keep lower ≤ upper and recompute the step per tick. Triggers in RunInternal (bool
 * ports, dedicated events, a single toggle event, and reset and jump events) only change the fade
 * direction. The value itself moves in OnTimerElapsed, one step per timer tick. SetResult and
 * StopFading are the only places that publish the outputs, the is-fading flags and the stopped
 * events, and neither writes to a port while the block is disabled.
 */
using System;
using System.Collections.Generic;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    internal sealed class TimeFadeRuntimeBlock : RuntimeBlock
    {
        /// <summary>
        /// None is the enum default, so a new block starts idle.
        /// </summary>
        private enum FadeDirection
        {
            None,
            Up,
            Down
        }

# region PropertyTraits

        /// <summary>
        /// These selectors are read each time a trigger arrives: which inputs may start a fade,
        /// what a repeated trigger in the same direction does, and what a trigger in the opposite
        /// direction does.
        /// </summary>
        private readonly RuntimeBlockProperty<FadeTriggerPortSet> _currentPortSetProperty;
        private readonly RuntimeBlockProperty<FadeRetriggerBehavior> _currentRetriggerBehaviorProperty;
        private readonly RuntimeBlockProperty<FadeToOppositeDirectionBehavior> _currentFadeToOppositeDirectionBehaviorProperty;

        private readonly RuntimeDataPort<bool> _fadeUpBoolInPort;
        private readonly RuntimeDataPort<bool> _fadeDownBoolInPort;

        private readonly RuntimeDataPort<bool> _isFadingUpPort;
        private readonly RuntimeDataPort<bool> _isFadingDownPort;

        private readonly RuntimeEventOutPort _fadeUpStoppedEventPort;
        private readonly RuntimeEventOutPort _fadeDownStoppedEventPort;

        /// <summary>
        /// These outputs are written only through SetResult, so the inverted value always matches
        /// the result that was published with it.
        /// </summary>
        private readonly RuntimeDataPort _resultPort;
        private readonly RuntimeDataPort _invertedResultPort;

#endregion



        private FadeDirection _currentFadeDirection;
        /// <summary>
        /// Remembers which fade ended most recently and decides where the single toggle event goes
        /// next.
        /// </summary>
        private FadeDirection _lastFadeDirection;

        /// <summary>
        /// The bounds and the fade time start from the descriptors' initial values and are then
        /// replaced from properties or ports; the Update methods keep _lowerTargetValue no greater
        /// than _upperTargetValue.
        /// </summary>
        private double _lowerTargetValue;
        private double _upperTargetValue;
        private double _totalFadeTime;
        /// <summary>
        /// The output returns to this value on reset or when the block is enabled again;
        /// UpdateExternalValue clamps it into the bounds that apply when it is set.
        /// </summary>
        private double _externalValue;

        /// <summary>
        /// _stepSize is the amount added or removed on each timer tick, derived in
        /// UpdateFadeConfiguration; _currentValue mirrors the last value passed to SetResult, even
        /// while the block is disabled.
        /// </summary>
        private double _stepSize;
        private double _currentValue;

        public TimeFadeRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, IBlockType type, Guid blockId, object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode, Guid scheduleInstance, string targetId = null)
            : base(owner, notifyInitialized, type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, targetId)
        {
            _currentPortSetProperty = GetProperty(TimeFadeBlock.TriggerPortSetProperty);
            _currentRetriggerBehaviorProperty = GetProperty(TimeFadeBlock.RetriggerBehaviorProperty);
            _currentFadeToOppositeDirectionBehaviorProperty = GetProperty(TimeFadeBlock.FadeToOppositeDirectionBehaviorProperty);

            _fadeUpBoolInPort = GetPort(TimeFadeBlock.FadeUpBoolInPort);
            _fadeDownBoolInPort = GetPort(TimeFadeBlock.FadeDownBoolInPort);

            _isFadingUpPort = GetPort(TimeFadeBlock.IsFadingUpPort);
            _isFadingDownPort = GetPort(TimeFadeBlock.IsFadingDownPort);

            _fadeUpStoppedEventPort = (RuntimeEventOutPort) GetPort(TimeFadeBlock.FadeUpStoppedEventPort);
            _fadeDownStoppedEventPort = (RuntimeEventOutPort) GetPort(TimeFadeBlock.FadeDownStoppedEventPort);

            _resultPort = GetPort(TimeFadeBlock.ResultValuePort);
            _invertedResultPort = GetPort(TimeFadeBlock.InvertedResultValuePort);

            // Starting as Down means the first single toggle event fades up, unless the value
            // already sits at or above the upper bound.
            _lastFadeDirection = FadeDirection.Down;
            _lowerTargetValue = (double)TimeFadeBlock.MinValueInterchangeableInput.PropertyDescriptor.GetInitialValue();
            _upperTargetValue = (double)TimeFadeBlock.MaxValueInterchangeableInput.PropertyDescriptor.GetInitialValue();
            _totalFadeTime = (double)TimeFadeBlock.FadeTimeInterchangeableInput.PropertyDescriptor.GetInitialValue();
            _externalValue = (double)TimeFadeBlock.ExternalValueInterchangeableInput.PropertyDescriptor.GetInitialValue();
            
            // Publishes the preset as the starting value; SetResult also sets _currentValue, which
            // the first fade steps from.
            SetResult(_externalValue);
        }

#region Overrides

        protected override void OnPropertyCreated(RuntimeBlockProperty property)
        {
            base.OnPropertyCreated(property);

            // Property-backed inputs reach the Update methods without throwOnError, so a bound set
            // on the wrong side of the other one, or a fade time of zero or less, is ignored and
            // the earlier value stays.
            if (property.Descriptor.Identifier == TimeFadeBlock.MinValueInterchangeableInput.PropertyDescriptor.Identifier)
            {
                UpdateLowerTargetValue(((RuntimeBlockProperty<double>) property).Value);
            }
            else if (property.Descriptor.Identifier == TimeFadeBlock.MaxValueInterchangeableInput.PropertyDescriptor.Identifier)
            {
                UpdateUpperTargetValue(((RuntimeBlockProperty<double>) property).Value);
            }
            else if (property.Descriptor.Identifier == TimeFadeBlock.FadeTimeInterchangeableInput.PropertyDescriptor.Identifier)
            {
                UpdateTimeSpanValue(((RuntimeBlockProperty<double>) property).Value);
            }
            else if (property.Descriptor.Identifier == TimeFadeBlock.ExternalValueInterchangeableInput.PropertyDescriptor.Identifier)
            {
                UpdateExternalValue(((RuntimeBlockProperty<double>)property).Value);
            }
        }

        protected override void OnPropertyChanged(RuntimeBlockProperty property)
        {
            base.OnPropertyChanged(property);

            // This is the same dispatch as in OnPropertyCreated, used for properties edited later;
            // invalid values are again dropped without an error.
            if (property.Descriptor.Identifier == TimeFadeBlock.MinValueInterchangeableInput.PropertyDescriptor.Identifier)
            {
                UpdateLowerTargetValue(((RuntimeBlockProperty<double>) property).Value);
            }
            else if (property.Descriptor.Identifier == TimeFadeBlock.MaxValueInterchangeableInput.PropertyDescriptor.Identifier)
            {
                UpdateUpperTargetValue(((RuntimeBlockProperty<double>) property).Value);
            }
            else if (property.Descriptor.Identifier == TimeFadeBlock.FadeTimeInterchangeableInput.PropertyDescriptor.Identifier)
            {
                UpdateTimeSpanValue(((RuntimeBlockProperty<double>) property).Value);
            }
            else if (property.Descriptor.Identifier == TimeFadeBlock.ExternalValueInterchangeableInput.PropertyDescriptor.Identifier)
            {
                UpdateExternalValue(((RuntimeBlockProperty<double>)property).Value);
            }
        }

        protected override void OnPortCreated(RuntimePort port)
        {
            base.OnPortCreated(port);

            // The port-backed variant reads the port's current value when the port is created; it
            // passes no throwOnError, so invalid starting values are ignored.
            if (port.PortDescriptor.Identifier == TimeFadeBlock.MinValueInterchangeableInput.PortDescriptor.Identifier)
            {
                UpdateLowerTargetValue(((RuntimeDataPort<double>) port).CurrentValue);
            }
            else if (port.PortDescriptor.Identifier == TimeFadeBlock.MaxValueInterchangeableInput.PortDescriptor.Identifier)
            {
                UpdateUpperTargetValue(((RuntimeDataPort<double>) port).CurrentValue);
            }
            else if (port.PortDescriptor.Identifier == TimeFadeBlock.FadeTimeInterchangeableInput.PortDescriptor.Identifier)
            {
                UpdateTimeSpanValue(((RuntimeDataPort<double>) port).CurrentValue);
            }
            else if (port.PortDescriptor.Identifier == TimeFadeBlock.ExternalValueInterchangeableInput.PortDescriptor.Identifier)
            {
                UpdateExternalValue(((RuntimeDataPort<double>)port).CurrentValue);
            }
        }

        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
        {
            // This block never waits on other blocks.
            waitingForBlocks = null;

            // Descriptors are compared by reference. Values arriving over ports go through the
            // same Update methods but with throwOnError set, so a lower bound of 20 while the
            // upper is 10 raises an ArgumentException instead of being dropped.
            if (initiatorDescriptor == TimeFadeBlock.MinValueInterchangeableInput.PortDescriptor)
            {
                UpdateLowerTargetValue(((RuntimeDataPort<double>)initiator).CurrentValue, true);
                return true;
            }
            else if (initiatorDescriptor == TimeFadeBlock.MaxValueInterchangeableInput.PortDescriptor)
            {
                UpdateUpperTargetValue(((RuntimeDataPort<double>)initiator).CurrentValue, true);
                return true;
            }
            else if (initiatorDescriptor == TimeFadeBlock.FadeTimeInterchangeableInput.PortDescriptor)
            {
                UpdateTimeSpanValue(((RuntimeDataPort<double>)initiator).CurrentValue, true);
                return true;
            }
            else if (initiatorDescriptor == TimeFadeBlock.ExternalValueInterchangeableInput.PortDescriptor)
            {
                UpdateExternalValue(((RuntimeDataPort<double>)initiator).CurrentValue);
                return true;
            }

            // Each trigger kind below acts only when the port-set property enables it; otherwise
            // control falls through to the final return true and the trigger has no effect.
            if (initiatorDescriptor == TimeFadeBlock.FadeUpBoolInPort ||
                initiatorDescriptor == TimeFadeBlock.FadeDownBoolInPort)
            {
                if (_currentPortSetProperty.Value == FadeTriggerPortSet.BoolDataPorts ||
                    _currentPortSetProperty.Value == FadeTriggerPortSet.All)
                {
                    // A direction is chosen only when exactly one input is true; up=true with
                    // down=true, or both false, stops any fade in progress.
                    if (_fadeUpBoolInPort.CurrentValue && !_fadeDownBoolInPort.CurrentValue)
                    {
                        TriggerFadeUp();
                    }
                    else if (_fadeDownBoolInPort.CurrentValue && !_fadeUpBoolInPort.CurrentValue)
                    {
                        TriggerFadeDown();
                    }
                    else
                    {
                        StopFading();
                    }

                    return true;
                }
            }
            else if (initiatorDescriptor == TimeFadeBlock.FadeUpEventPort)
            {
                if (_currentPortSetProperty.Value == FadeTriggerPortSet.DedicatedEvents ||
                    _currentPortSetProperty.Value == FadeTriggerPortSet.All)
                {
                    TriggerFadeUp();
                    return true;
                }
            }
            else if (initiatorDescriptor == TimeFadeBlock.FadeDownEventPort)
            {
                if (_currentPortSetProperty.Value == FadeTriggerPortSet.DedicatedEvents ||
                    _currentPortSetProperty.Value == FadeTriggerPortSet.All)
                {
                    TriggerFadeDown();
                    return true;
                }
            }
            else if (initiatorDescriptor == TimeFadeBlock.PauseEventPort)
            {
                if (_currentPortSetProperty.Value == FadeTriggerPortSet.DedicatedEvents ||
                    _currentPortSetProperty.Value == FadeTriggerPortSet.All)
                {
                    StopFading();
                    return true;
                }
            }
            
            else if (initiatorDescriptor == TimeFadeBlock.SingleFadeEventPort)
            {
                if (_currentPortSetProperty.Value == FadeTriggerPortSet.SingleEvent ||
                    _currentPortSetProperty.Value == FadeTriggerPortSet.All)
                {
                    // Toggle: while idle, fade down if the last fade to end went up or the value
                    // is already at or above the upper bound, otherwise fade up; during a fade in
                    // either direction the event pauses it.
                    switch (_currentFadeDirection)
                    {
                        case FadeDirection.None:
                            if (_lastFadeDirection == FadeDirection.Up ||
                                _currentValue >= _upperTargetValue)
                            {
                                TriggerFadeDown();
                            }
                            else
                            {
                                TriggerFadeUp();
                            }
                            break;
                        case FadeDirection.Up:
                            StopFading();
                            break;
                        case FadeDirection.Down:
                            StopFading();
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    return true;
                }
            }
            else if (initiatorDescriptor == TimeFadeBlock.ResetEventPort)
            {
                // Reset, immediate-up and immediate-down act whatever the port-set property says;
                // reset ends any fade first and then returns the output to the external preset.
                StopFading();

                SetResult(_externalValue);
            }
            else if (initiatorDescriptor == TimeFadeBlock.ImmediateUpEventPort)
            {
                // Jumps to the upper bound and ends any running fade, which fires that direction's
                // stopped event.
                SetResult(_upperTargetValue);

                StopFading();
            }
            else if (initiatorDescriptor == TimeFadeBlock.ImmediateDownEventPort)
            {
                // Jumps to the lower bound, then ends any running fade the same way.
                SetResult(_lowerTargetValue);

                StopFading();
            }

            return true;
        }

        protected override void OnEnabledChanged(bool newEnabledState)
        {
            base.OnEnabledChanged(newEnabledState);

            // Enabling republishes the external preset rather than the value a fade had reached,
            // and overwrites _currentValue with it; disabling ends any running fade.
            if (newEnabledState)
            {
                SetResult(_externalValue);
            }
            else
            {
                StopFading();
            }
        }

        protected override void OnTimerElapsed(long eventTimeInMicros)
        {
            base.OnTimerElapsed(eventTimeInMicros);

            // Ticks are skipped while the block is disabled or after a failed run, and the fade
            // direction stays as it was.
            if (!Enabled || ExecutionFailed)
            {
                // wait for the next cycle, or reset
                return;
            }

            // Each tick moves the value one _stepSize toward the target and clamps the last step.
            // For example, with range 0..100, step 30 and value 90 fading up, 90+30 ≥ 100, so the
            // output becomes exactly 100 and the fade stops.
            switch (_currentFadeDirection)
            {
                case FadeDirection.None:
                    // nothing to do, we're done
                    break;
                case FadeDirection.Up:
                    if (_currentValue + _stepSize >= _upperTargetValue)
                    {
                        // done
                        // The final value is written before StopFading, so any listener reacting
                        // to the stopped event already sees it.
                        SetResult(_upperTargetValue);
                        StopFading();
                    }
                    else
                    {
                        SetResult(_currentValue + _stepSize);
                    }
                    break;
                case FadeDirection.Down:
                    // This mirrors the upward case; with step 30 at value 20 and a lower bound of
                    // 0, the output lands exactly on 0.
                    if (_currentValue - _stepSize <= _lowerTargetValue)
                    {
                        // done
                        SetResult(_lowerTargetValue);
                        StopFading();
                    }
                    else
                    {
                        SetResult(_currentValue - _stepSize);
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Clearing the direction directly, rather than through StopFading, ends the fade without
        /// writing the is-fading ports or firing stopped events.
        /// </summary>
        protected override void OnDestroy()
        {
            // stop fading in case workflow is deactivated while fading
            _currentFadeDirection = FadeDirection.None;

            base.OnDestroy();
        }

#endregion



        /// <summary>
        /// Rejects a lower bound above the current upper one. Because the check uses the old upper
        /// bound, moving both bounds upward must set the upper one first: with 0..10, a lower bound
        /// of 20 is refused until the upper bound is at least 20.
        /// </summary>
        private void UpdateLowerTargetValue(double newValue, bool throwOnError = false)
        {
            if (newValue > _upperTargetValue)
            {
                if (throwOnError)
                {
                    throw new ArgumentException(string.Format(SympholightCore.Properties.Resources.ArgumentExceptionFadeLowerBoundAboveUpper, Id), TimeFadeBlock.MinValueInterchangeableInput.PortDescriptor.Identifier);
                }

                // ignore update
            }
            else
            {
                _lowerTargetValue = newValue;
                UpdateFadeConfiguration();
            }
        }

        /// <summary>
        /// Runs the same check against the current lower bound; each accepted value recomputes the
        /// step size.
        /// </summary>
        private void UpdateUpperTargetValue(double newValue, bool throwOnError = false)
        {
            if (newValue < _lowerTargetValue)
            {
                if (throwOnError)
                {
                    throw new ArgumentException(string.Format(SympholightCore.Properties.Resources.ArgumentExceptionFadeHigherBoundBelowLower, Id), TimeFadeBlock.MinValueInterchangeableInput.PortDescriptor.Identifier);
                }

                // ignore update
            }
            else
            {
                _upperTargetValue = newValue;
                UpdateFadeConfiguration();
            }
        }

        /// <summary>
        /// Fade times of zero or less are rejected; accepted values are floored at 0.1, so 0.05
        /// becomes 0.1 and the fade finishes in a single step.
        /// </summary>
        private void UpdateTimeSpanValue(double newValue, bool throwOnError = false)
        {
            if (newValue <= 0)
            {
                if (throwOnError)
                {
                    throw new ArgumentException(string.Format(SympholightCore.Properties.Resources.ArgumentExceptionFadeTimeTooLow, Id), TimeFadeBlock.MinValueInterchangeableInput.PortDescriptor.Identifier);
                }

                // ignore update
            }
            else
            {
                _totalFadeTime = Math.Max(0.1d, newValue);
                UpdateFadeConfiguration();
            }
        }

        /// <summary>
        /// Clamps the value into the current bounds (150 with 0..100 becomes 100), ends any running
        /// fade, and makes the clamped value both the new preset and the current output.
        /// </summary>
        private void UpdateExternalValue(double newValue)
        {
            if (newValue < _lowerTargetValue)
            {
                newValue = _lowerTargetValue;
            }
            else if (newValue > _upperTargetValue)
            {
                newValue = _upperTargetValue;
            }

            StopFading();
            _externalValue = newValue;
            SetResult(newValue);
        }

        /// <summary>
        /// Splits the range into _totalFadeTime × 10 equal steps, one per timer tick: range 0..100
        /// with fade time 2 gives 2000/100 = 20 steps of 5. Changing a bound or the time during a
        /// fade changes the step from the next tick on.
        /// </summary>
        private void UpdateFadeConfiguration()
        {
            _stepSize = (_upperTargetValue - _lowerTargetValue) / ((_totalFadeTime * 1000) / 100d);
        }
        
        /// <summary>
        /// Starts, keeps or changes a fade toward the upper bound, depending on the current
        /// direction and on the retrigger and opposite-direction properties.
        /// </summary>
        private void TriggerFadeUp()
        {
            switch (_currentFadeDirection)
            {
                case FadeDirection.None:
                    // Already at the top, so nothing fades; recording Up still makes the next
                    // single toggle event fade down.
                    if (_currentValue >= _upperTargetValue)
                    {
                        _lastFadeDirection = FadeDirection.Up;
                    }
                    else
                    {
                        // was idle, now need to fade up
                        _lastFadeDirection = FadeDirection.None;
                        _currentFadeDirection = FadeDirection.Up;
                        // Raises the is-fading-up flag; StopFading clears it later and fires the
                        // up-stopped event.
                        _isFadingUpPort.SetValueFromOwner(this, true);
                    }

                    break;
                case FadeDirection.Up:
                    // A repeated upward trigger either keeps going, pauses where the value stands,
                    // or jumps to the upper bound and stops.
                    switch (_currentRetriggerBehaviorProperty.Value)
                    {
                        case FadeRetriggerBehavior.ContinueFading:
                            // nothing to do, keep fading as before
                            break;
                        case FadeRetriggerBehavior.Pause:
                            // done
                            StopFading();
                            break;
                        case FadeRetriggerBehavior.SkipToEnd:
                            // done
                            SetResult(_upperTargetValue);
                            StopFading();
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                    break;
                case FadeDirection.Down:
                    switch (_currentFadeToOppositeDirectionBehaviorProperty.Value)
                    {
                        case FadeToOppositeDirectionBehavior.Ignore:
                            // nothing to do, keep fading as before
                            break;
                        case FadeToOppositeDirectionBehavior.Pause:
                            // done
                            StopFading();
                            break;
                        case FadeToOppositeDirectionBehavior.SwitchDirection:
                            // StopFading first closes out the downward fade, clearing
                            // is-fading-down and firing its stopped event; the upward fade then
                            // starts from the current value.
                            StopFading();
                            _lastFadeDirection = FadeDirection.Down;
                            _currentFadeDirection = FadeDirection.Up;
                            _isFadingUpPort.SetValueFromOwner(this, true);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Mirrors TriggerFadeUp toward the lower bound; at or below that bound nothing fades and
        /// Down is recorded for the toggle logic.
        /// </summary>
        private void TriggerFadeDown()
        {
            switch (_currentFadeDirection)
            {
                case FadeDirection.None:
                    if (_currentValue <= _lowerTargetValue)
                    {
                        _lastFadeDirection = FadeDirection.Down;
                    }
                    else
                    {
                        // was idle, now need to fade down
                        _lastFadeDirection = FadeDirection.None;
                        _currentFadeDirection = FadeDirection.Down;
                        _isFadingDownPort.SetValueFromOwner(this, true);
                    }

                    break;
                case FadeDirection.Up:
                    switch (_currentFadeToOppositeDirectionBehaviorProperty.Value)
                    {
                        case FadeToOppositeDirectionBehavior.Ignore:
                            // nothing to do, keep fading as before
                            break;
                        case FadeToOppositeDirectionBehavior.Pause:
                            // done
                            StopFading();
                            break;
                        case FadeToOppositeDirectionBehavior.SwitchDirection:
                            // Closes out the upward fade, with its flag and stopped event, before
                            // the downward fade starts from the current value.
                            StopFading();
                            _lastFadeDirection = FadeDirection.Up;
                            _currentFadeDirection = FadeDirection.Down;
                            _isFadingDownPort.SetValueFromOwner(this, true);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                    break;
                case FadeDirection.Down:
                    // A repeated downward trigger has the same three choices as the upward case,
                    // with SkipToEnd jumping to the lower bound.
                    switch (_currentRetriggerBehaviorProperty.Value)
                    {
                        case FadeRetriggerBehavior.ContinueFading:
                            // nothing to do, keep fading as before
                            break;
                        case FadeRetriggerBehavior.Pause:
                            // done
                            StopFading();
                            break;
                        case FadeRetriggerBehavior.SkipToEnd:
                            // done
                            SetResult(_lowerTargetValue);
                            StopFading();
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// _currentValue is always updated so that fading continues from it, but ports are written
        /// only while the block is enabled. The inverted output mirrors the value inside the
        /// bounds: range 0..100 with value 30 gives 70.
        /// </summary>
        private void SetResult(double value)
        {
            _currentValue = value;

            if (Enabled)
            {
                _resultPort.SetValueFromOwner(this, value);
                _invertedResultPort.SetValueFromOwner(this, (_lowerTargetValue + _upperTargetValue) - value);
            }
        }

        /// <summary>
        /// Records the direction that is ending, for the toggle logic, and goes idle. Called while
        /// already idle, it records None and publishes nothing; flags and stopped events go out
        /// only while the block is enabled.
        /// </summary>
        private void StopFading()
        {
            _lastFadeDirection = _currentFadeDirection;
            _currentFadeDirection = FadeDirection.None;

            if (Enabled)
            {
                switch (_lastFadeDirection)
                {
                    case FadeDirection.None:
                        break;
                    case FadeDirection.Up:
                        _isFadingUpPort.SetValueFromOwner(this, false);
                        _fadeUpStoppedEventPort.FireEvent();
                        break;
                    case FadeDirection.Down:
                        _isFadingDownPort.SetValueFromOwner(this, false);
                        _fadeDownStoppedEventPort.FireEvent();
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
    }
}
