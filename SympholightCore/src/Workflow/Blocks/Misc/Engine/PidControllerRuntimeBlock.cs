/*
 * Drives a PID calculator from workflow events. A target level and a sensor input arrive through
 * ports or properties, and timer ticks compute a new output value and push it to the output port.
 * Creating, connecting or changing ports and properties either rebuilds or retunes a single
 * PidControllerCalculator. That calculator sits behind one lock, which every handler and the timer
 * take before touching it. The calculator exists only once min output, max output and expert mode
 * are all known; until then events and ticks do nothing. Output is produced only while the block
 * is enabled and after a sensor value has arrived.
 */
using System;
using System.Collections.Generic;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Misc.Engine {
    internal class PidControllerRuntimeBlock : EventTriggeredRuntimeBlock {

        #region Member Variables

        /// <summary>
        /// Guards _calculator and _receivedSensorValue, which are reached from run events, property
        /// callbacks and timer ticks on possibly different threads.
        /// </summary>
        private readonly object _calculatorAccess = new object();
        /// <summary>
        /// Null until UpdateCalculator finds all required settings; replaced, never patched, when
        /// output limits or expert mode change.
        /// </summary>
        private PidControllerCalculator _calculator;
        /// <summary>
        /// Set by the first input port event and not cleared here; until then timer ticks only
        /// reset the calculator's timer.
        /// </summary>
        private bool _receivedSensorValue;

        #endregion

        #region Construction

        public PidControllerRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentifier
                                         , WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            : base(owner, notifyInitialized, PidControllerBlock.Type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance) { }

        #endregion

        #region Event Triggered Runtime Block

        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator,
                                            out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule) {
            waitingForBlocks = null;
            // _calculator may be null here when the properties are not all present yet; the
            // event is then ignored.
            lock (this._calculatorAccess) {
                // Dropping the value costs nothing, because UpdateCalculator reads the current
                // target and input values when it finally builds a calculator.
                if (this._calculator == null)
                    return true;
                // Descriptors are compared by reference, so only the exact static descriptor
                // instances of the block model match.
                if (initiatorDescriptor == PidControllerBlock.TargetLightLevel.PortDescriptor) {
                    var targetValuePort = (RuntimeDataPort<Double>)initiator;
                    this._calculator.SetPoint = targetValuePort.CurrentValue;
                } else if (initiatorDescriptor == PidControllerBlock.InputPort) {
                    var inputPort = (RuntimeDataPort<Double>)initiator;
                    this._calculator.ProcessVariable = inputPort.CurrentValue;
                    // Marks that a real sensor reading exists, which OnTimerElapsed requires
                    // before it calculates.
                    this._receivedSensorValue = true;
                } else if (initiatorDescriptor == DeactivatableBlock.Enable) {
                    // Any Enable event, whatever value it carries, resets the calculator.
                    this._calculator.Reset();
                }
            }
            return true;
        }

        protected override void OnPortCreated(RuntimePort port) {
            base.OnPortCreated(port);
            // A new or connected port may be the input or target source, so the calculator is
            // rebuilt to read its value.
            this.UpdateCalculator();
        }

        protected override void OnPortConnected(WorkflowConnection<RuntimePort> connection) {
            base.OnPortConnected(connection);
            this.UpdateCalculator();
        }

        protected override void OnPropertyCreated(RuntimeBlockProperty property) {
            base.OnPropertyCreated(property);
            // A rebuild follows each relevant property as it appears, so the calculator comes into
            // being as soon as the last required one exists; the target level is matched with
            // Equals instead of by reference.
            if (property.Descriptor == PidControllerBlock.MinOutputLevel || 
                property.Descriptor == PidControllerBlock.MaxOutputLevel || 
                property.Descriptor == PidControllerBlock.ExpertMode ||
                property.Descriptor == PidControllerBlock.GainProportional ||
                property.Descriptor == PidControllerBlock.GainIntegral || 
                property.Descriptor == PidControllerBlock.GainDerivative ||
                property.Descriptor == PidControllerBlock.Gain || 
                property.Descriptor == PidControllerBlock.Attack ||
                property.Descriptor.Equals(PidControllerBlock.TargetLightLevel.PropertyDescriptor))
                this.UpdateCalculator();
        }

        protected override void OnPropertyChanged(RuntimeBlockProperty property) {
            base.OnPropertyChanged(property);
            lock (this._calculatorAccess) {
                // Output limits go to the calculator constructor and the expert mode selects the
                // gains, so changing them needs a full rebuild, which also resets integral state.
                if (property.Descriptor == PidControllerBlock.MinOutputLevel || 
                    property.Descriptor == PidControllerBlock.MaxOutputLevel ||
                    property.Descriptor == PidControllerBlock.ExpertMode)
                    this.UpdateCalculator();
                else if (this._calculator != null) {
                    // A missing expert mode property counts as simple mode.
                    var expertMode = this.GetProperty<Boolean, Boolean>(PidControllerBlock.ExpertMode)?.Value == true;
                    // Only gains of the current mode are applied, so changing Gain in expert mode
                    // has no effect until expert mode is switched off, which rebuilds from Gain
                    // and Attack. Simple mode scales the integers: Gain 500 gives a proportional
                    // gain of 0.5, Attack 25 an integral gain of 0.25.
                    if (expertMode && property.Descriptor == PidControllerBlock.GainProportional)
                        this._calculator.GainProportional = this.GetPropertyValue<Double, Double>(PidControllerBlock.GainProportional);
                    else if (expertMode && property.Descriptor == PidControllerBlock.GainIntegral)
                        this._calculator.GainIntegral = this.GetPropertyValue<Double, Double>(PidControllerBlock.GainIntegral);
                    else if (expertMode && property.Descriptor == PidControllerBlock.GainDerivative)
                        this._calculator.GainDerivative = this.GetPropertyValue<Double, Double>(PidControllerBlock.GainDerivative);
                    else if (!expertMode && property.Descriptor == PidControllerBlock.Gain)
                        this._calculator.GainProportional = this.GetPropertyValue<Int64, Int64>(PidControllerBlock.Gain) * 0.001;
                    else if (!expertMode && property.Descriptor == PidControllerBlock.Attack)
                        this._calculator.GainIntegral = this.GetPropertyValue<Int64, Int64>(PidControllerBlock.Attack) / 100.0;
                    else if (property.Descriptor.Equals(PidControllerBlock.TargetLightLevel.PropertyDescriptor))
                        this._calculator.SetPoint = ((DoubleRuntimeBlockProperty) property).Value;

                }
            }
        }

        protected override void OnTimerElapsed(Int64 eventTimeInMicros) {
            lock (this._calculatorAccess) {
                if (this._calculator != null) {
                    // Both conditions must hold before the calculator may advance; otherwise the
                    // else branch below keeps time from accumulating.
                    if (this.Enabled && this._receivedSensorValue) {
                        var currentValue = this._calculator.SetPoint;
                        // no adjustment when input value equals target value
                        var newInputValue = this.GetCurrentInPortValue<Double, Double>(PidControllerBlock.InputPort);
                        // A deadband of one unit: with set point 300 and input 299.5 the
                        // difference 0.5 skips the calculation and resets the timer, while input
                        // 298 gives 2 and runs it. The check reads the input port now, whereas
                        // Calculate works on the ProcessVariable stored by the last input event.
                        if (System.Math.Abs(currentValue - newInputValue) >= 1) {

                            var calculationValue = this._calculator.Calculate();
                            var adjustValuePort = this.GetPort<Double, Double>(PidControllerBlock.OutputPort);
                            // The port is written only when the result differs from its current
                            // value, so an unchanged result causes no port update.
                            if ((adjustValuePort != null) && (System.Math.Abs(adjustValuePort.CurrentValue - calculationValue) > Double.Epsilon)) {
                                adjustValuePort.SetValueFromOwner(this, calculationValue);
                            }

                        } else {
                            // when correct set do not make time progress
                            // -> full adjustment after new adjustment!
                            this._calculator.ResetTimer();
                        }
                    } else {
                        // disabled or no sensor value yet --> do not make time progress
                        // -> full adjustment after new adjustment!
                        this._calculator.ResetTimer();
                    }
                }
            }
        }

        #endregion

        #region Calculation

        /// <summary>
        /// Re-creates the client calculator according to the settings of the attached properties (when all there).
        /// </summary>
        private void UpdateCalculator() {
            // Monitor locks are reentrant, so OnPropertyChanged can call this while already
            // holding the lock on the same thread. The old calculator is dropped first, so any
            // rebuild discards its accumulated state, and missing settings leave no calculator at
            // all.
            lock (this._calculatorAccess) {
                this._calculator = null;
                var minOutputLevel = this.GetProperty<Double, Double>(PidControllerBlock.MinOutputLevel)?.Value;
                var maxOutputLevel = this.GetProperty<Double, Double>(PidControllerBlock.MaxOutputLevel)?.Value;
                var expertMode = this.GetProperty<Boolean, Boolean>(PidControllerBlock.ExpertMode)?.Value;
                if (minOutputLevel != null && maxOutputLevel != null && expertMode != null) {
                    Double? gainProportional;
                    Double? gainIntegral;
                    Double? gainDerivative;
                    if (expertMode.Value) {
                        gainProportional = this.GetProperty<Double, Double>(PidControllerBlock.GainProportional)?.Value;
                        gainIntegral = this.GetProperty<Double, Double>(PidControllerBlock.GainIntegral)?.Value;
                        gainDerivative = this.GetProperty<Double, Double>(PidControllerBlock.GainDerivative)?.Value;
                    }
                    else {
                        // In simple mode the derivative gain stays zero, and if Gain or Attack is
                        // missing the calculator is still built, with zero proportional and
                        // integral gain.
                        gainProportional = 0;
                        gainDerivative = gainIntegral = gainProportional;
                        var gain = this.GetProperty<Int64, Int64>(PidControllerBlock.Gain)?.Value;
                        var attack = this.GetProperty<Int64, Int64>(PidControllerBlock.Attack)?.Value;
                        if ((gain != null) && (attack != null)) {
                            gainProportional = gain.Value * 0.001;
                            gainIntegral = attack.Value / 100.0;
                        }
                    }
                    // In expert mode any missing gain property yields null here and leaves no
                    // calculator.
                    if (gainProportional != null && gainIntegral != null && gainDerivative != null)
                        this._calculator = new PidControllerCalculator(gainProportional.Value, gainIntegral.Value, gainDerivative.Value, minOutputLevel.Value, maxOutputLevel.Value);
                }

                if (this._calculator != null) {
                    // Seeding set point and process variable lets the new calculator act on the
                    // next tick without waiting for fresh events.
                    this._calculator.SetPoint = this.GetTargetValue();
                    this._calculator.ProcessVariable = this.GetCurrentInPortValue<Double, Double>(PidControllerBlock.InputPort);
                }
            }
        }

        private Double GetTargetValue() {
            Double targetLightLevel;
            // The target comes from the property when the block has one, otherwise from the target
            // port's current value.
            if (this.GetProperty(PidControllerBlock.TargetLightLevel.PropertyDescriptor) is RuntimeBlockProperty<Double> targetLightLevelProperty)
                targetLightLevel = targetLightLevelProperty.Value;
            else {
                var targetLightLevelPort = (RuntimeDataPort<Double>)this.GetPort(PidControllerBlock.TargetLightLevel.PortDescriptor);
                targetLightLevel = targetLightLevelPort.CurrentValue;
            }
            return targetLightLevel;
        }

        #endregion

    }
}
