/*
 * Turns standard DALI input signals into workflow output values and a new-value event. Each
 * accepted device signal is cached in the last-value fields. SetValueOutPorts then copies that
 * cache onto the value, range, event-value and resolution ports, either as raw numbers or scaled
 * to 0–100 percent, and may fire the event port. Property changes switch percent scaling or
 * change-only eventing, and a change in target validity zeroes the outputs. Nothing is written out
 * until a signal has been cached, because SetValueOutPorts does nothing while _isLastValueSet is
 * false.
 */
using System;
using SympholightCore.DaliSL;
using Torverex.Devices.Contracts;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Interfaces.Dali;
using SympholightCore.Workflow.Blocks.Dali.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Dali.Engine
{
    /// <summary>
    /// Generic block to subscribe for DALI events
    /// </summary>
    internal class DaliGenericInputRuntimeBlock : DaliInputRuntimeBlock
    {
        #region Fields
        /// <summary>
        /// New value event out runtime port
        /// </summary>
        private readonly RuntimeEventOutPort _newValueEventPort;

        /// <summary>
        /// Value out in percent
        /// </summary>
        private bool _isValueInPercent;

        /// <summary>
        /// Last value
        /// </summary>
        private ulong _lastValue;

        /// <summary>
        /// Last value min
        /// </summary>
        private ulong _lastValueMin;

        /// <summary>
        /// Last value max
        /// </summary>
        private ulong _lastValueMax;

        /// <summary>
        /// Last event value
        /// </summary>
        private ushort _lastEventValue;

        /// <summary>
        /// Last resolution
        /// </summary>
        private byte _lastResolution;

        /// <summary>
        /// Value was called at least once
        /// </summary>
        private bool _isLastValueSet;

        /// <summary>
        /// New value event fire is done only if value is different than last one
        /// </summary>
        private bool _doEventingOnlyChanges;
        #endregion

        #region Initialization
        /// <summary>
        ///     Constructor
        /// </summary>
        public DaliGenericInputRuntimeBlock(
            IBlockType type,
            RuntimeWorkflowModel owner,
            INotifyInitialized notifyInitialized,
            IDevicesManager devicesManager,
            ExternalDaliManager externalDaliManager,
            Guid blockId,
            object designTimeBlockIdentifier,
            WorkflowScheduleModes scheduleMode,
            Guid scheduleInstance,
            Guid targetId)
            : base(
                owner,
                notifyInitialized,
                type,
                devicesManager,
                externalDaliManager,
                blockId,
                designTimeBlockIdentifier,
                scheduleMode,
                scheduleInstance,
                targetId)
        {
            // The cache starts empty, so the outputs stay untouched until the first accepted
            // signal arrives.
            ResetLastValues();
            // The "as" cast yields null if the port is missing or is of another kind, which is why
            // SetValueOutPorts checks it before firing.
            _newValueEventPort = GetPort(DaliGenericInputBlock.NewValueEventOut) as RuntimeEventOutPort;
        }
        #endregion

        #region Methods
        public override Boolean IsSystemDeviceType(ISystemDeviceType type)
        {
            // Only the generic standard input type is claimed by this block.
            return type == DaliStdInputTypes.DaliStdInputGeneric;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        protected override Boolean RunInternal(
            object initiator,
            object initiatorDescriptor,
            RuntimePort remoteInitiator,
            out System.Collections.Generic.List<RuntimeBlock> waitingForBlocks,
            ref Boolean blockRequestedReschedule
        )
        {
            // Scheduling the block does no work, because its ports are written from device signals
            // and property changes rather than from runs.
            waitingForBlocks = null;
            return true;
        }
        #endregion

        #region Device handling
        /// <summary>
        /// Called on osm device input device changed event
        /// </summary>
        /// <param name="e">Event arguments</param>
        protected override void HandleOsmDeviceInputChanged(DaliOsmInputSignalEventArgs e)
        {
        }

        /// <summary>
        /// Called on std device input device changed event
        /// </summary>
        /// <param name="e">Event arguments</param>
        protected override void HandleStdDeviceInputChanged(DaliStdInputSignalEventArgs e)
        {
            // Signals from other instance types are ignored and leave both the cache and the ports
            // unchanged.
            if (e.InstanceType != DaliInstanceType.Generic &&
                e.InstanceType != DaliInstanceType.Device &&
                e.InstanceType != DaliInstanceType.Group)
            {
                return;
            }

            // Only the event value and the value decide a change, so a signal that differs only in
            // min, max or resolution counts as unchanged. The very first signal always counts as
            // changed because the cache is still unset.
            Boolean isValueChanged =
                _lastEventValue != e.EventValue ||
                _lastValue != e.Value ||
                !_isLastValueSet;

            if (isValueChanged)
            {
                // Range and resolution are refreshed only together with a changed value, so on an
                // unchanged signal the ports keep the earlier ones.
                _lastValue = e.Value;
                _lastValueMin = e.ValueMin;
                _lastValueMax = e.ValueMax;
                _lastEventValue = e.EventValue;
                _lastResolution = e.Resolution;
                _isLastValueSet = true;
            }

            // The event fires once, in SetValueOutPorts, after the output ports are updated.
            Boolean doFireNewValuePortEvent = !_doEventingOnlyChanges || isValueChanged;

            // Ports are rewritten on every accepted signal even when nothing changed, and only the
            // event firing depends on the flag.
            SetValueOutPorts(doFireNewValuePortEvent);
        }
        #endregion

        #region Property changed
        /// <summary>
        /// Called on property changed
        /// </summary>
        /// <param name="property">Property descriptor</param>
        protected override void OnPropertyChanged(RuntimeBlockProperty property)
        {
            base.OnPropertyChanged(property);
            if (property.Descriptor.Identifier == DaliGenericInputBlock.IsValueOutInPercent.Identifier)
            {
                // Switching units rewrites the outputs at once and always fires the event,
                // whatever the change-only setting says.
                _isValueInPercent = ((RuntimeBlockProperty<bool>)property).Value;
                SetValueOutPorts(true);
            }
            else
            if (property.Descriptor.Identifier == DaliLineInputGenericBlock.DoValueEventOnlyOnChanges.Identifier)
            {
                // This flag only takes effect at the next device signal, and nothing is rewritten
                // here.
                _doEventingOnlyChanges = ((RuntimeBlockProperty<bool>)property).Value;
            }
        }
        #endregion

        #region Target validity changing
        /// <summary>
        /// Called on IsTargetValid property changed
        /// </summary>
        /// <param name="isTargetValid">Target valid value</param>
        protected override void OnIsTargetValidChanged(Boolean isTargetValid)
        {
            base.OnIsTargetValidChanged(isTargetValid);
            // The flag is set around the call so that SetValueOutPorts pushes the zeroed cache to
            // the ports without firing the event. It is then cleared so the next signal counts as
            // a change.
            ResetLastValues();
            _isLastValueSet = true;
            SetValueOutPorts(false);
            _isLastValueSet = false;
        }
        #endregion

        #region Support methods
        /// <summary>
        /// Sets value out ports values
        /// </summary>
        /// <param name="doFireNewValuePortEvent">If new value event port is to fire</param>
        private void SetValueOutPorts(Boolean doFireNewValuePortEvent)
        {
            if (_isLastValueSet)
            {
                SetOutPortValue<long, long>(DaliGenericInputBlock.EventValueOut, _lastEventValue);
                SetOutPortValue<long, long>(DaliGenericInputBlock.ResolutionOut, _lastResolution);

                // Percent mode scales the value against the maximum alone, so value 127 with
                // maximum 254 gives 50. The minimum is not subtracted, and the reported range
                // becomes 0 to 100.
                if (_isValueInPercent)
                {
                    // A zero maximum, as after a reset, would make the division give NaN or
                    // infinity, so 0 is written instead.
                    if (_lastValueMax == 0)
                    {
                        SetOutPortValue<double, double>(DaliGenericInputBlock.ValueOut, 0d);
                    }
                    else
                    {
                        SetOutPortValue<double, double>(
                            DaliGenericInputBlock.ValueOut,
                            ((Double)_lastValue / _lastValueMax) * 100);
                    }
                    SetOutPortValue<double, double>(DaliGenericInputBlock.ValueMinOut, 0d);
                    SetOutPortValue<double, double>(DaliGenericInputBlock.ValueMaxOut, 100d);
                }
                else
                {
                    SetOutPortValue<double, double>(DaliGenericInputBlock.ValueOut, _lastValue);
                    SetOutPortValue<double, double>(DaliGenericInputBlock.ValueMinOut, _lastValueMin);
                    SetOutPortValue<double, double>(DaliGenericInputBlock.ValueMaxOut, _lastValueMax);
                }

                if (doFireNewValuePortEvent)
                {
                    if (_newValueEventPort != null)
                    {
                        _newValueEventPort.FireEvent();
                    }
                }
            }
        }

        /// <summary>
        /// Resets last values
        /// </summary>
        private void ResetLastValues()
        {
            // Clearing the set flag turns SetValueOutPorts into a no-op and makes the next signal
            // count as a change.
            _isLastValueSet = false;
            _lastEventValue = 0;
            _lastValue = 0;
            _lastValueMin = 0;
            _lastValueMax = 0;
            _lastResolution = 0;
        }
        #endregion
    }
}
