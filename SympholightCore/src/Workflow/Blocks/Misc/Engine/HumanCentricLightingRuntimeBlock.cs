/*
 * Drives lighting outputs from daily schedules: each output holds a list of time/value entries,
 * and each run sets its port to the value linearly interpolated for the current time of day,
 * wrapping past midnight. Color temperature and intensity are fixed outputs, and further outputs
 * are paired from "Dynamic" ports and properties as they are created. In live preview mode the
 * clock is replaced by a slider position, a fraction of a day, which a timer-driven player
 * advances by a fixed step per tick, looping over a start-to-end window or stopping at its end.
 */
namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    using System;
    using System.Collections.Generic;
    using SympholightCore.Workflow.Model;
    using SympholightCore.Workflow.Engine;
    using SympholightCore.Workflow.Model.DataTypes;

    using Torverex.Base.Utils;
    using SympholightCore.Workflow.Blocks.Misc.Model;

    internal sealed class HumanCentricLightingRuntimeBlock : RuntimeBlock
    {
        private const int SecondsPerDay = 24 * 60 * 60; //86,400
        private readonly OutputDataSet _colorTemperatureDataSet;
        private readonly OutputDataSet _intensityDataSet;
        /// <summary>
        /// Keyed by the index parsed from a dynamic identifier; each entry pairs that index's out
        /// port with its values property, and either half may still be null until both have been
        /// created.
        /// </summary>
        private readonly Dictionary<int, OutputDataSet> _dynamicDataSets = new Dictionary<int, OutputDataSet>();

        private readonly DoubleRuntimeBlockProperty _schedulingInterval;
        private readonly DoubleRuntimeBlockProperty _previewInterval;
        private readonly IDateTimeProvider _dateTimeProvider;
        /// <summary>
        /// High-resolution counter reading, in microseconds, of the last time the timer scheduled a
        /// run; the timer compares against it to throttle scheduling.
        /// </summary>
        private long _lastExecutionTime;

        private bool _isLivePreviewEnabled;
        /// <summary>
        /// Slider positions are fractions of a day from 0 to 1, converted to a time of day by
        /// GetLivePreviewTime; for example 0.5 becomes 43,200 seconds, which is 12:00.
        /// </summary>
        private double _livePreviewPosition;
        private bool _isDaytimeLoop;
        private bool _livePreviewPlayerActive;
        private double _sliderStepSize;
        private double _livePreviewStartPosition;
        /// <summary>
        /// Starts at 1 so a preview that is not a daytime loop runs to the end of the day.
        /// </summary>
        private double _livePreviewEndPosition = 1;

        public HumanCentricLightingRuntimeBlock(
            RuntimeWorkflowModel owner,
            INotifyInitialized notifyInitialized,
            Guid blockId,
            object designTimeBlockIdentifier,
            WorkflowScheduleModes scheduleMode,
            Guid scheduleInstance,
            IDateTimeProvider dateTimeProvider)
            : base(
                owner,
                notifyInitialized,
                HumanCentricLightingBlock.Type,
                blockId,
                designTimeBlockIdentifier,
                scheduleMode,
                scheduleInstance,
                null)
        {
            _dateTimeProvider = dateTimeProvider;

            _schedulingInterval = (DoubleRuntimeBlockProperty)GetProperty(HumanCentricLightingBlock.PropertySchedulingInterval);
            _previewInterval = (DoubleRuntimeBlockProperty)GetProperty(HumanCentricLightingBlock.PropertyLivePreviewExecutionIntervalTime);

            _colorTemperatureDataSet = new OutputDataSet
            {
                OutPort = GetPort(HumanCentricLightingBlock.ColorTemperature),
                Values = (TimeValuePairArrayRuntimeBlockProperty)GetProperty(HumanCentricLightingBlock.PropertyColorTemperatureValues),
            };
            _intensityDataSet = new OutputDataSet
            {
                OutPort = GetPort(HumanCentricLightingBlock.Intensity),
                Values = (TimeValuePairArrayRuntimeBlockProperty)GetProperty(HumanCentricLightingBlock.PropertyIntensityValues),
            };

            // Starting from the current counter value means the first timer-driven run waits a
            // full interval.
            _lastExecutionTime = HighResolutionCounter.Microseconds;
            // The block always starts with the preview and its player switched off.
            SetPropertyValue(HumanCentricLightingBlock.PropertyEnableLivePreview, false);
            SetPropertyValue(HumanCentricLightingBlock.PropertyLivePreviewPlayerActive, false);
        }

        protected override bool RunInternal(
            object initiator,
            object initiatorDescriptor,
            RuntimePort remoteInitiator,
            out List<RuntimeBlock> waitingForBlocks,
            ref bool blockRequestedReschedule)
        {
            // The block reads no input ports, so it never waits on other blocks.
            waitingForBlocks = null;

           

            if (!_isDaytimeLoop)
            {
                // Outside a daytime loop the step is recomputed on every run, so a changed
                // roundtrip time takes effect without restarting the player; with a roundtrip of
                // 60, the step is 1/60/10 = 1/600 of a day per timer tick.
                _sliderStepSize = (1.0 / GetPropertyValue(HumanCentricLightingBlock.PropertyLivePreviewPlayerRoundtripTime) / 10.0);
            }

            // The descriptors are compared by reference, so only the exact preview on and off
            // objects select these branches.
            if (initiatorDescriptor == HumanCentricLightingBlock.PreviewModeOff)
            {
                StopLivePreviewPlayer();
                _livePreviewPlayerActive = false;
            }
            else if (initiatorDescriptor == HumanCentricLightingBlock.PreviewModeOn)
            {
                PrepareLivePreviewPlayerStart(true);
                _livePreviewPlayerActive = true;
            }

            // Outputs use the slider time while the preview is enabled and the provider's clock
            // otherwise.
            CalculateOutputValue(_colorTemperatureDataSet, _isLivePreviewEnabled);
            CalculateOutputValue(_intensityDataSet, _isLivePreviewEnabled);
            foreach (OutputDataSet dataset in _dynamicDataSets.Values)
            {
                CalculateOutputValue(dataset, _isLivePreviewEnabled);
            }
            return true;
        }

        protected override void OnPortCreated(RuntimePort port)
        {
            base.OnPortCreated(port);

            // Dynamic ports and properties can arrive in either order, so whichever comes first
            // creates the entry and the other fills in its half.
            if (port.Identifier.StartsWith("Dynamic", StringComparison.Ordinal))
            {
                int idx = HumanCentricLightingBlock.ParseIndexFromDynamicIdentifier(port.Identifier);

                if (!_dynamicDataSets.TryGetValue(idx, out var dataset))
                {
                    dataset = new OutputDataSet();
                    _dynamicDataSets.Add(idx, dataset);
                }

                // Only the exact out-port identifier for this index is attached; other "Dynamic"
                // ports with the same index still create the entry but leave OutPort unset.
                if (port.Identifier == HumanCentricLightingBlock.CreateDynamicOutPortIdentifier(idx))
                    dataset.OutPort = (RuntimeDataPort)port;
            }
        }

        protected override void OnPortRemoved(RuntimePort port)
        {
            base.OnPortRemoved(port);

            if (port.Identifier.StartsWith("Dynamic", StringComparison.Ordinal))
            {
                int idx = HumanCentricLightingBlock.ParseIndexFromDynamicIdentifier(port.Identifier);
                // Removing either the port or the values property drops the whole entry, so that
                // output is no longer calculated.
                _dynamicDataSets.Remove(idx);
            }
        }

        protected override void OnPropertyCreated(RuntimeBlockProperty property)
        {
            base.OnPropertyCreated(property);

            if (property.Identifier.StartsWith("Dynamic", StringComparison.Ordinal))
            {
                int idx = HumanCentricLightingBlock.ParseIndexFromDynamicIdentifier(property.Identifier);

                if (!_dynamicDataSets.TryGetValue(idx, out var dataset))
                {
                    dataset = new OutputDataSet();
                    _dynamicDataSets.Add(idx, dataset);
                }

                if (property.Identifier == HumanCentricLightingBlock.CreateDynamicValuesIdentifier(idx))
                    dataset.Values = (TimeValuePairArrayRuntimeBlockProperty)property;
            }
        }

        protected override void OnPropertyRemoved(RuntimeBlockProperty property)
        {
            base.OnPropertyRemoved(property);

            if (property.Identifier.StartsWith("Dynamic", StringComparison.Ordinal))
            {
                int idx = HumanCentricLightingBlock.ParseIndexFromDynamicIdentifier(property.Identifier);
                _dynamicDataSets.Remove(idx);
            }
        }

        protected override void OnPropertyChanged(RuntimeBlockProperty property)
        {
            base.OnPropertyChanged(property);

            if (property.Descriptor == HumanCentricLightingBlock.PropertyEnableLivePreview)
            {
                // Acts only on a real change, so setting the same value again neither restarts nor
                // resets the player.
                if (_isLivePreviewEnabled != (bool)property.GetValue())
                {
                    _isLivePreviewEnabled = (bool)property.GetValue();
                    if (_isLivePreviewEnabled)
                    {
                        // Enabling moves the slider to the window start but leaves the player
                        // inactive.
                        PrepareLivePreviewPlayerStart(false);
                    }
                    else
                    {
                        // Disabling stops the player, puts the slider back to the window start and
                        // schedules a run so the outputs switch back to clock time.
                        SetPropertyValue(HumanCentricLightingBlock.PropertyLivePreviewPlayerActive, false);
                        SetPropertyValue(HumanCentricLightingBlock.PropertyPositionLivePreview, _livePreviewStartPosition);
                        ScheduleBlock(property);
                    }
                }

            }
            else if (property.Descriptor == HumanCentricLightingBlock.PropertyPositionLivePreview)
            {
                // Keeps the field in step with the property, since the timer advances from the
                // field.
                if (Math.Abs(_livePreviewPosition - (double)property.GetValue()) > double.Epsilon)
                {
                    _livePreviewPosition = (double)property.GetValue();
                }
            }
            else if (property.Descriptor == HumanCentricLightingBlock.PropertyIsDaytimeLoop)
            {
                _isDaytimeLoop = (bool)property.Value;
                // Switching the loop mode recomputes the window and step, and moves the slider to
                // the new start.
                PrepareLivePreviewPlayerStart(false);
            }
            else if (property.Descriptor == HumanCentricLightingBlock.PropertyPreviewStartTime ||
                     property.Descriptor == HumanCentricLightingBlock.PropertyPreviewEndTime)
            {
                PrepareLivePreviewPlayerStart(false);
            }
            else if (property.Descriptor == HumanCentricLightingBlock.PropertyLivePreviewPlayerActive)
            {
                _livePreviewPlayerActive = (bool)property.Value;
                if (_isLivePreviewEnabled)
                {
                    // Stopping the player returns the slider to the window start; starting it
                    // schedules a run at once.
                    if (!_livePreviewPlayerActive)
                    {
                        SetPropertyValue(HumanCentricLightingBlock.PropertyPositionLivePreview, _livePreviewStartPosition);
                    }
                    else
                    {
                        ScheduleBlock(property);
                    }
                }
            }

            // While previewing, the fixed datasets are bound again to the changed values property
            // and their ports, so the interpolation uses the new entries.
            if (_isLivePreviewEnabled)
            {
                if (property.Descriptor == HumanCentricLightingBlock.PropertyColorTemperatureValues)
                {
                    _colorTemperatureDataSet.OutPort = GetPort(HumanCentricLightingBlock.ColorTemperature);
                    _colorTemperatureDataSet.Values = (TimeValuePairArrayRuntimeBlockProperty)property;
                }
                else if (property.Descriptor == HumanCentricLightingBlock.PropertyIntensityValues)
                {
                    _intensityDataSet.OutPort = GetPort(HumanCentricLightingBlock.Intensity);
                    _intensityDataSet.Values = (TimeValuePairArrayRuntimeBlockProperty)property;
                }
            }    
        }

        protected override void OnTimerElapsed(long eventTimeInMicros)
        {
            base.OnTimerElapsed(eventTimeInMicros);

            // The scheduling interval is multiplied by 1e6 to match the microsecond counter; in
            // preview mode the preview interval replaces it further down.
            double interval = _schedulingInterval.Value * 1e6;

            if (_isLivePreviewEnabled)
            {
                if (_livePreviewPlayerActive)
                {
                    _livePreviewPosition += _sliderStepSize;

                    // Clamping to 1 lets the check below catch the end of the day even when the
                    // step overshoots.
                    if (_livePreviewPosition > 1)
                    {
                        _livePreviewPosition = 1;
                    }

                    SetPropertyValue(HumanCentricLightingBlock.PropertyPositionLivePreview, _livePreviewPosition);

                    // If the preview has reached its ending
                    if (Math.Abs(_livePreviewPosition - _livePreviewEndPosition) < (_sliderStepSize + double.Epsilon) ||
                        Math.Abs((_livePreviewPosition - 1)) < double.Epsilon)
                    {
                        // Restarts the preview if is a daytime loop
                        if (_isDaytimeLoop && (_livePreviewStartPosition < _livePreviewEndPosition))
                        {
                            SetPropertyValue(HumanCentricLightingBlock.PropertyPositionLivePreview, _livePreviewStartPosition);
                        }
                        else if (_isDaytimeLoop && (_livePreviewStartPosition > _livePreviewEndPosition))
                        {
                            // A window that crosses midnight, say start 0.75 and end 0.25, jumps
                            // from 1 to 0 and keeps playing, then returns to 0.75 once it comes
                            // within a step of 0.25.
                            if (Math.Abs(_livePreviewPosition - 1) < double.Epsilon)
                            {
                                SetPropertyValue(HumanCentricLightingBlock.PropertyPositionLivePreview, 0.0d);
                            }
                            else if (Math.Abs(_livePreviewPosition - _livePreviewEndPosition) < (_sliderStepSize + double.Epsilon))
                            {
                                SetPropertyValue(HumanCentricLightingBlock.PropertyPositionLivePreview, _livePreviewStartPosition);
                            }
                        }
                        else
                        {
                            // Stops the live preview
                            SetPropertyValue(HumanCentricLightingBlock.PropertyLivePreviewPlayerActive, false);
                        }
                    }
                }

                interval = _previewInterval.Value * 1e6;
            }

            var now = HighResolutionCounter.Microseconds;
            // A run is scheduled only when a full interval has passed since the last one, however
            // often the timer fires.
            if (now >= _lastExecutionTime + interval)
            {
                _lastExecutionTime = now;
                ScheduleBlock(_schedulingInterval);
            }
        }

        private void StopLivePreviewPlayer()
        {
            SetPropertyValue(HumanCentricLightingBlock.PropertyLivePreviewPlayerActive, false);
            SetPropertyValue(HumanCentricLightingBlock.PropertyEnableLivePreview, false);
            SetPropertyValue(HumanCentricLightingBlock.PropertyPositionLivePreview, 0.0d);

            // Resets the end so a later preview that is not a loop covers the whole day again.
            _livePreviewEndPosition = 1;
        }

        private void PrepareLivePreviewPlayerStart(bool setLivePreviewEnabled)
        {
            if (_isDaytimeLoop)
            {
                _livePreviewStartPosition = TimeToLivePreviewPosition(GetPropertyValue(HumanCentricLightingBlock.PropertyPreviewStartTime));
                _livePreviewEndPosition = TimeToLivePreviewPosition(GetPropertyValue(HumanCentricLightingBlock.PropertyPreviewEndTime));
                double daytimeLength;

                // An end earlier than the start means the window crosses midnight; start 0.75 and
                // end 0.25 give length 1 - 0.5 = 0.5.
                if (_livePreviewEndPosition < _livePreviewStartPosition)
                {
                    daytimeLength = 1 - (_livePreviewStartPosition - _livePreviewEndPosition);
                }
                else
                {
                    daytimeLength = _livePreviewEndPosition - _livePreviewStartPosition;
                }

                // The step spreads the window over the roundtrip time; length 0.5 with a roundtrip
                // of 60 gives 0.5 / 60 / 10, about 0.00083 per tick.
                _sliderStepSize = daytimeLength / GetPropertyValue(HumanCentricLightingBlock.PropertyLivePreviewPlayerRoundtripTime) / 10.0;
            }
            else
            {
                _sliderStepSize = (1.0 / GetPropertyValue(HumanCentricLightingBlock.PropertyLivePreviewPlayerRoundtripTime) / 10.0);
                _livePreviewStartPosition = 0.0;
                _livePreviewEndPosition = 1;
            }

            SetPropertyValue(HumanCentricLightingBlock.PropertyPositionLivePreview, _livePreviewStartPosition);

            // Only the preview-on path starts the player and enables the preview; property-driven
            // callers just reposition the slider.
            if (setLivePreviewEnabled)
            {
                SetPropertyValue(HumanCentricLightingBlock.PropertyLivePreviewPlayerActive, true);
                SetPropertyValue(HumanCentricLightingBlock.PropertyEnableLivePreview, true);
            }
        }

        private void CalculateOutputValue(OutputDataSet dataSet, bool isLivePreviewEnabled)
        {
            // A dataset with no values property or no entries leaves its port unchanged.
            var values = dataSet.Values?.Value;
            if (values == null || values.Length == 0)
                return;

            // Helper function. It calculates an output value by linear interpolation between the two values property entries around the current time of day.
            TimeValuePair before = null, after = null;
            // Example: entries 06:00 = 2700 and 12:00 = 6500 at 09:00 give t1 = 21,600,000 ms, t2
            // = 43,200,000 ms and T = 10,800,000 ms, so the value is 2700 + 3800 * 0.5 = 4600.
            var timeOfDay = isLivePreviewEnabled ? GetLivePreviewTime() : _dateTimeProvider.Now.TimeOfDay;

            foreach (var item in values)
            {
                // Entry seconds are ignored, so only hour and minute count.
                var itemTime = new TimeSpan(item.Time.Hour, item.Time.Minute, 0);

                // Find a pair of elements where now >= before and now <= after (are VALUE pairs (which have a TIME property) in the MAP.)
                if (timeOfDay > itemTime)
                {
                    // This OK as long as the MAP TimeSpans (eg. VALUEs/00:00:00, 9:00:00, 12:00:00, 18:00:00/VALUE) are in order 00:00 -> 23:59
                    before = item;
                }
                else
                {
                    after = item;
                    break;
                }
            }

            // If current time is larger than the last item in the MAP, process as if we were in the next 24h daypart
            if (after == null)
            {
                // Example: entries 06:00 and 18:00 at 22:00 give before 18:00 and after 06:00; t2
                // becomes 30 hours, and T = 4 hours of the 12-hour span.
                after = values[0];
            }

            // This is for the times between 18:00:00 -> 00:00:00. The last "before"-value will be listed as the "after" value in the MAP. Process as if in the downward ramp into the next day.
            if (before == null)
            {
                // Example: at 03:00 with entries 06:00 and 18:00, before becomes 18:00, and T = 3
                // - 18 = -15 hours, which becomes 9 hours below.
                before = values[values.Length - 1];
            }

            var before_t1 = new TimeSpan(before.Time.Hour, before.Time.Minute, 0);
            var after_t2 = new TimeSpan(after.Time.Hour, after.Time.Minute, 0);

            var t1 = before_t1.TotalMilliseconds;
            var t2 = after_t2.TotalMilliseconds;

            if (t2 < t1)
                t2 += 24 * 3600 * 1000;	// in next day

            var timeDiff = t2 - t1;

            var v1 = before.Value;
            var v2 = after.Value;
            var valueDiff = v2 - v1;

            var value = v1;
            // With a single entry, before and after are the same item, the time difference is zero
            // and the output is that entry's value.
            if (Math.Abs(timeDiff) > 0)
            {
                var slope = valueDiff / timeDiff;
                var T = timeOfDay.TotalMilliseconds - t1;

                if (T < 0)
                    T += 24 * 3600 * 1000; // in next day

                var offset = slope * T;
                value += offset;
            }

            dataSet.OutPort.SetValueFromOwner(this, value);
        }

        private static double TimeToLivePreviewPosition(DateTime time)
        {
            var seconds = (double)time.TimeOfDay.TotalSeconds;
            // Scales the time of day in seconds by a fixed factor to give a slider position.
            return (0.000011574074074074073 * seconds);
        }

        private TimeSpan GetLivePreviewTime()
        {
            return TimeSpan.FromSeconds(_livePreviewPosition * SecondsPerDay);
        }

        /// <summary>
        /// Pairs one out port with the values property whose interpolated value is written to it.
        /// </summary>
        private sealed class OutputDataSet
        {
            public RuntimeDataPort OutPort;
            public TimeValuePairArrayRuntimeBlockProperty Values;
        }
    }

    internal sealed class HumanCentricLightingRuntimeBlockFactory : RuntimeBlockFactory
    {
        private readonly IDateTimeProvider _dateTimeProvider;

        public HumanCentricLightingRuntimeBlockFactory(IDateTimeProvider dateTimeProvider) :
            base(HumanCentricLightingBlock.Type)
        {
            _dateTimeProvider = dateTimeProvider;
        }

        internal override RuntimeBlock CreateRuntimeBlock(
            RuntimeWorkflowModel owner,
            INotifyInitialized notifyInitialized,
            Guid blockId,
            object designTimeBlockIdentificator,
            WorkflowScheduleModes scheduleMode,
            Guid scheduleInstance)
        {
            // Every block made by this factory shares the factory's date-time provider.
            return new HumanCentricLightingRuntimeBlock(owner,
                                                        notifyInitialized,
                                                        blockId,
                                                        designTimeBlockIdentificator,
                                                        scheduleMode,
                                                        scheduleInstance,
                                                        _dateTimeProvider
                                                        );
        }
    }
}
