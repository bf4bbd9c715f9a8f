/*
 * Turns a sensor light level into delayed on and off events, using a tolerance band around a
 * target level. RunInternal compares the sensor value with the target and arms or cancels an on
 * countdown and an off countdown. OnTimerElapsed counts the armed countdowns down and fires
 * OutputLightOn or OutputLightOff when one runs out. OnPropertyChanged keeps the elapsed part of a
 * countdown when a delay is edited. When the engine starts or a show file finishes loading, the
 * InitialState property decides which event, if any, is sent first.
 */
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.OldRenderEngine.Engine.Core;
using log4net;
using SympholightCore.Workflow.Blocks.Data;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using System;
using System.Collections.Generic;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    internal class DaylightThresholdValueRuntimeBlock : EventTriggeredRuntimeBlock
    {
        private readonly ILog _log = LogManager.GetLogger("Log", "Workflow Designer");

        private readonly IShowFileManager _showFileManager;
        private readonly EngineCore _engineCore;

        /// <summary>
        /// Configured on and off delays, counted in OnTimerElapsed ticks. The matching Remaining
        /// fields hold what is left of each countdown and are refilled from these values whenever a
        /// countdown is cancelled or completes.
        /// </summary>
        private long _onTimerInterval;
        private long _offTimerInterval;

        private long _onTimerRemaining;
        private long _offTimerRemaining;

        private bool _onTimerActivated;
        private bool _offTimerActivated;

        /// <summary>
        /// Counter value at the last tick that counted down. It starts at 0, so the first call
        /// counts as soon as the counter has reached 1,000,000.
        /// </summary>
        private long _lastTimerElapsed = 0;

        public DaylightThresholdValueRuntimeBlock(
            RuntimeWorkflowModel owner,
            INotifyInitialized notifyInitialized,
            Guid blockId,
            object designTimeBlockIdentifier,
            IShowFileManager showFileManager,
            EngineCore engineCore, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            : base(
                  owner,
                  notifyInitialized,
                  DaylightThresholdValueBlock.Type,
                  blockId,
                  designTimeBlockIdentifier, scheduleMode, scheduleInstance)
        {
            _showFileManager = showFileManager;
            _engineCore = engineCore;

            // Both events are subscribed here and removed in OnDestroy; without the removal, the
            // engine core and show file manager would keep calling into a destroyed block.
            _engineCore.Started += this.HandleEngineStartedOrShowInitialized;
            _showFileManager.FinishLoad += this.HandleEngineStartedOrShowInitialized;

            _onTimerInterval = this.GetPropertyValue<long, long>(DaylightThresholdValueBlock.OnDelay);
            _onTimerRemaining = this._onTimerInterval;
            _offTimerInterval = this.GetPropertyValue<long, long>(DaylightThresholdValueBlock.OffDelay);
            _offTimerRemaining = this._offTimerInterval;

            _onTimerActivated = false;
            _offTimerActivated = false;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            this._engineCore.Started -= this.HandleEngineStartedOrShowInitialized;
            this._showFileManager.FinishLoad -= this.HandleEngineStartedOrShowInitialized;
        }

        protected override bool RunInternal(
            object initiator,
            object initiatorDescriptor,
            RuntimePort remoteInitiator,
            out List<RuntimeBlock> waitingForBlocks,
            ref bool blockRequestedReschedule)
        {
            waitingForBlocks = null;

            long tolerance = this.GetPropertyValue<long, long>(DaylightThresholdValueBlock.Tolerance);

            long targetLightLevel;

            var targetLightLevelPort = this.GetPortById(DaylightThresholdValueBlock.TargetLightLevel.Identifier) as RuntimeDataPort<long>;
            // A connected target-level port takes precedence over the TargetLightLevel property.
            if (targetLightLevelPort != null)
            {
                targetLightLevelPort.GetValue(targetLightLevelPort, out targetLightLevel, out List<RuntimeBlock> waitingFor);
                // If the target is still waiting on other blocks, the run ends here and reports
                // those blocks, and neither countdown is armed or cancelled.
                if (waitingFor != null)
                {
                    //algorithm needs this specific value now so we can report waiting for it
                    waitingForBlocks = new List<RuntimeBlock>(waitingFor);
                    return true;
                }
            }
            else
            {
                // Without a port of type RuntimeDataPort<long>, the target is read from the
                // property with the same identifier and cast to long.
                targetLightLevel = (long)this.GetProperty(DaylightThresholdValueBlock.TargetLightLevel.Identifier).Value;
            }

            var sensorPort = this.GetPortById(DaylightThresholdValueBlock.InputPort.Identifier) as RuntimeDataPort<long>;

            if (sensorPort == null)
                throw new NullReferenceException($"SensorPort of {nameof(DaylightThresholdValueBlock)} is not initialized");

            var currentLightLevel = sensorPort.CurrentValue;

            // Example with target 500 and tolerance 50: a level of 440 is below 450 and arms the
            // on countdown, and the off countdown is cancelled further down because 440 <= 550. A
            // level of 560 arms the off countdown and cancels the on countdown.
            if (currentLightLevel < targetLightLevel - tolerance)
            {
                this._onTimerActivated = true;
            }

            if (currentLightLevel > targetLightLevel + tolerance)
            {
                this._offTimerActivated = true;
            }

            //if values are in the safe range again, we cancel off and set timers
            if (currentLightLevel <= targetLightLevel + tolerance)
            {
                this._offTimerRemaining = this._offTimerInterval;
                this._offTimerActivated = false;
            }

            // Together with the check above, a level inside the band (450 to 550 in the example)
            // cancels and refills both countdowns. A level therefore has to stay outside the band
            // for the whole delay before an event fires.
            if (currentLightLevel >= targetLightLevel - tolerance)
            {
                this._onTimerRemaining = this._onTimerInterval;
                this._onTimerActivated = false;
            }

            return true;
        }

        protected override void OnPropertyChanged(RuntimeBlockProperty property)
        {
            // Time already counted carries over to the new delay. Example: interval 10 with 4
            // remaining means 6 elapsed, so a new interval of 8 leaves 2. A new delay shorter than
            // the elapsed time leaves zero or less, so an armed countdown fires on its next tick.
            if (property.Descriptor == DaylightThresholdValueBlock.OnDelay)
            {
                var elapsedTime = this._onTimerInterval - this._onTimerRemaining;
                this._onTimerInterval = (long)property.GetValue();
                this._onTimerRemaining = this._onTimerInterval - elapsedTime;
            }
            if (property.Descriptor == DaylightThresholdValueBlock.OffDelay)
            {
                var elapsedTime = this._offTimerInterval - this._offTimerRemaining;
                this._offTimerInterval = (long)property.GetValue();
                this._offTimerRemaining = this._offTimerInterval - elapsedTime;
            }
        }

        protected override void OnTimerElapsed(long eventTimeInMicros)
        {
            var currentTicks = HighResolutionCounter.Microseconds;
            // Countdowns advance at most once per 1,000,000 counter units, however often this
            // callback runs, and each passing call subtracts one from each armed countdown.
            if (currentTicks >= _lastTimerElapsed + 1000000)
            {
                _lastTimerElapsed = currentTicks;
                if (this._onTimerActivated)
                {
                    this._onTimerRemaining--;
                    if (this._onTimerRemaining <= 0)
                    {
                        this.TurnOnLight();
                        this._onTimerActivated = false;
                        // After firing, the countdown is disarmed and refilled, so another event
                        // needs RunInternal to arm it again.
                        this._onTimerRemaining = this._onTimerInterval;
                    }
                }

                if (this._offTimerActivated)
                {
                    this._offTimerRemaining--;
                    if (this._offTimerRemaining <= 0)
                    {
                        this.TurnOffLight();
                        this._offTimerActivated = false;
                        this._offTimerRemaining = this._offTimerInterval;
                    }
                }
            }
        }

        private void HandleEngineStartedOrShowInitialized(object sender, EventArgs e)
        {
            // Any InitialState value other than SetLightOff or SetLightOn sends no initial event.
            var initialState = this.GetPropertyValue<DayLightInitialStates, DayLightInitialStates>(DaylightThresholdValueBlock.InitialState);

            switch (initialState)
            {
                case DayLightInitialStates.SetLightOff:
                    this.TurnOffLight();
                    break;
                case DayLightInitialStates.SetLightOn:
                    this.TurnOnLight();
                    break;
            }
        }

        private void TurnOnLight()
        {
            // The event fires only when the output port has at least one connection; otherwise the
            // call does nothing.
            if (this.GetPort(DaylightThresholdValueBlock.OutputLightOn).Connections.Count > 0)
            {
                this.FireEvent(DaylightThresholdValueBlock.OutputLightOn);
            }
        }

        private void TurnOffLight()
        {
            if (this.GetPort(DaylightThresholdValueBlock.OutputLightOff).Connections.Count > 0)
            {
                this.FireEvent(DaylightThresholdValueBlock.OutputLightOff);
            }
        }
    }
}
