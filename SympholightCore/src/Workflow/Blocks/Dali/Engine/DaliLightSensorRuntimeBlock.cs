/*
 * Turns DALI light sensor readings into output port values for a workflow. Readings arrive through
 * the base class handlers and are kept as the last value, range, event value and resolution.
 * SetValueOutPorts then writes them as percent, raw absolute value or lux, depending on the chosen
 * value type, and may fire the new-value event port. The lux range comes from attributes of the
 * target system device, with a fallback of 0 to 800, and is refreshed when those attributes change
 * in the system model. Changing the value type re-renders the stored reading without an event, and
 * changing the target clears the stored reading.
 */
using System;
using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.EventArgs;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Interfaces.Dali;
using SympholightCore.DaliSL;
using SympholightCore.Workflow.Blocks.Dali.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Dali.Engine
{
    internal sealed class DaliLightSensorRuntimeBlock : DaliInputRuntimeBlock
    {
        #region Private Fields

        private readonly RuntimeEventOutPort _newValueEventPort;
        private readonly ISystemModel _systemModel;

        private DaliLightSensorValueType _valueOutType = DaliLightSensorValueType.Percent;
        /// <summary>
        /// The last reading and its raw range and resolution, as copied from the most recent signal
        /// that differed from the previous one.
        /// </summary>
        private ulong _lastValue;
        private ulong _lastValueMin;
        private ulong _lastValueMax;
        private ushort _lastEventValue;
        private byte _lastResolution;
        /// <summary>
        /// When true, a repeated identical reading updates the ports but does not fire the
        /// new-value event.
        /// </summary>
        private bool _doEventingOnlyChanges;
        private ulong _luxMin;
        private ulong _luxMax;

        /// <summary>
        /// Kept apart from the base class target Guid. It is compared in SetTargetDeviceId to skip
        /// the device lookup when the target has not changed.
        /// </summary>
        private Guid _targetId;
        private ISystemDevice _systemDevice;

        #endregion

        public DaliLightSensorRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, ISystemModel systemModel, IDevicesManager devicesManager,
            ExternalDaliManager externalDaliManager, Guid blockId, object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode, Guid scheduleInstance, Guid targetId) :
            base(owner, notifyInitialized, DaliLightSensorBlock.Type, devicesManager, externalDaliManager,  blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, targetId)
        {
            _systemModel = systemModel;
            // Set these values to suppress unnecessary events on property values setting and to force event on first time set
            _targetId = Guid.Empty;
            _systemDevice = null;

            // The reset has to come before SetTargetDeviceId, because the reset sets lux to 0 to
            // 800 and SetTargetDeviceId then replaces that range with the device's own attributes.
            // With the target Guid.Empty, SetTargetDeviceId returns at once and the 0 to 800
            // default stays.
            ResetLastValues();
            SetTargetDeviceId(targetId);

            // Get ports that have additional behavior 
            _newValueEventPort = GetPort(DaliLightSensorBlock.NewValueEventOut) as RuntimeEventOutPort;
        }

        public override bool IsSystemDeviceType(ISystemDeviceType type)
        {
            return type == DaliOsmInputTypes.DaliLightSensor || type == DaliStdInputTypes.DaliStdInputLightSensor;
        }

        #region State Machine

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // Subscribed only once the block is initialized, and removed again in OnDestroy before
            // the base teardown.
            _systemModel.AttributeChanged += Handle_systemModelAttributeChanged;
        }

        protected override void OnDestroy()
        {
            _systemModel.AttributeChanged -= Handle_systemModelAttributeChanged;
            base.OnDestroy();
        }

        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
        {
            waitingForBlocks = null;
            // Running the block produces nothing and waits on no other block. All outputs are
            // driven by input signals and by property or attribute changes.
            return true;
        }

        protected override void HandleOsmDeviceInputChanged(DaliOsmInputSignalEventArgs e)
        {
            if (e.SignalType == DaliOsmInputSignalEventArgs.InputSignalType.LightSensor)
            {
                SetInternalEventValues(e);
            }
        }

        protected override void HandleStdDeviceInputChanged(DaliStdInputSignalEventArgs e)
        {
            // Only standard-input signals whose instance type is 4 update the block, and all
            // others are ignored.
            if (e.InstanceType == 4)
            {
                SetInternalEventValues(e);
            }
        }

        protected override void OnPropertyChanged(RuntimeBlockProperty property)
        {
            base.OnPropertyChanged(property);

            if (property.Descriptor.Identifier == DaliLightSensorBlock.ValueOutType.Identifier)
            {
                // The stored reading is written again in the new unit right away, without firing
                // the new-value event.
                _valueOutType = ((RuntimeBlockProperty<DaliLightSensorValueType>) property).Value;
                SetValueOutPorts(false);
            }

            if (property.Descriptor.Identifier == DaliLightSensorBlock.DoValueEventOnlyOnChanges.Identifier)
            {
                // Takes effect from the next incoming signal.
                _doEventingOnlyChanges = ((RuntimeBlockProperty<bool>) property).Value;
            }
        }

        /// <summary>
        /// Resets stored readings, keeping the value type, so the ports are not left showing the
        /// previous sensor's values. A target that fails to parse becomes Guid.Empty.
        /// </summary>
        protected override void OnTargetIdChanged(string newTargetId, string oldTargetId)
        {
            // The base call updates the signal subscription for the new target.
            base.OnTargetIdChanged(newTargetId, oldTargetId);
            ResetLastValues();
            Guid targetGuid;
            Guid.TryParse(newTargetId, out targetGuid);
            SetTargetDeviceId(targetGuid);
            // Writes the cleared reading to the ports without an event. In Percent mode the value
            // becomes 0, because the stored max is now 0.
            SetValueOutPorts(false);
        }

        private void Handle_systemModelAttributeChanged(object sender, AttributeEventArgs e)
        {
            // Without a matching light sensor device there are no lux attributes to follow.
            if (_systemDevice == null)
            {
                return;
            }
            var device = e.Attribute.Owner as ISystemDevice;
            if (device != null && device.ID == _systemDevice.ID)
            {
                if (e.Attribute.Descriptor == DaliStdInputLightSensorType.AttributeLuxMin ||
                    e.Attribute.Descriptor == DaliStdInputLightSensorType.AttributeLuxMax ||
                    e.Attribute.Descriptor == DaliOsmInputTypes.AttributeLsLuxMin ||
                    e.Attribute.Descriptor == DaliOsmInputTypes.AttributeLsLuxMax)
                {
                    UpdateLuxMinMax();
                    // Fires the new-value event even when only-changes eventing is on, since the
                    // lux range itself has changed.
                    SetValueOutPorts(true);
                }
            }
        }

        #endregion

        #region Private State Machine

        private void SetTargetDeviceId(Guid targetId)
        {
            if (_targetId == targetId)
            {
                return; // no change
            }

            _targetId = targetId;
            if (_targetId == Guid.Empty)
            {
                _systemDevice = null;
            }
            else
            {
                // Only light sensor device types are kept. Any other device type leaves
                // _systemDevice null, and the lux range falls back to 0 to 800.
                var systemDevice = _systemModel.GetDevice(_targetId);
                if (DaliStdInputTypes.IsDaliStdInputLightSensorDeviceType(systemDevice.Type) ||
                    DaliOsmInputTypes.IsDaliOsmInputLightSensorDeviceType(systemDevice.Type))
                {
                    _systemDevice = systemDevice;
                }
                else
                {
                    _systemDevice = null;
                }
            }

            UpdateLuxMinMax();
        }

        private void UpdateLuxMinMax()
        {
            if (_systemDevice != null)
            {
                if (DaliStdInputTypes.IsDaliStdInputLightSensorDeviceType(_systemDevice.Type))
                {
                    // The attribute values are unboxed as uint and then widened to ulong. A boxed
                    // value of any other type would throw an InvalidCastException.
                    _luxMin = (uint)_systemDevice.GetAttributeValue(DaliStdInputLightSensorType.AttributeLuxMin);
                    _luxMax = (uint)_systemDevice.GetAttributeValue(DaliStdInputLightSensorType.AttributeLuxMax);
                    return;
                }

                if (DaliOsmInputTypes.IsDaliOsmInputLightSensorDeviceType(_systemDevice.Type))
                {
                    _luxMin = (uint)_systemDevice.GetAttributeValue(DaliOsmInputTypes.AttributeLsLuxMin);
                    _luxMax = (uint)_systemDevice.GetAttributeValue(DaliOsmInputTypes.AttributeLsLuxMax);
                    return;
                }
            }

            // Also reached when the device is neither of the two light sensor types.
            _luxMin = 0;
            _luxMax = 800;
        }

        private void SetInternalEventValues(DaliInputSignalEventArgs e)
        {
            // Only the event value and the raw value decide whether the reading changed. A signal
            // that differs only in range or resolution leaves all the stored fields as they were.
            bool changed = (_lastEventValue != e.EventValue || _lastValue != e.Value);
            if (changed)
            {
                _lastValue = e.Value;
                _lastValueMin = e.ValueMin;
                _lastValueMax = e.ValueMax;
                _lastEventValue = e.EventValue;
                _lastResolution = e.Resolution;
            }

            // The event fires once, in SetValueOutPorts, after the ports are updated.
            bool doFireEvent = !_doEventingOnlyChanges || changed;
            // With only-changes eventing off, every accepted signal fires the event, including
            // repeats of the same reading.
            SetValueOutPorts(doFireEvent);
        }

        private void SetValueOutPorts(bool doFireNewValuePortEvent)
        {
            // Set resolution
            SetOutPortValue(DaliLightSensorBlock.ResolutionOut, _lastResolution);

            switch (_valueOutType)
            {
                case DaliLightSensorValueType.Percent:
                    // A zero max, for example straight after a reset, gives 0 instead of dividing
                    // by zero.
                    if(_lastValueMax == 0)
                    {
                        SetOutPortValue(DaliLightSensorBlock.ValueOut, 0);
                    }
                    else 
                    {
                        // For example, value 300 with max 600 gives 50. A value above the max is
                        // capped at 100.
                        double percentValue = _lastValue / ((double)_lastValueMax) * 100;
                        if (percentValue > 100.0)
                        {
                            percentValue = 100.0;
                        }
                        SetOutPortValue(DaliLightSensorBlock.ValueOut, percentValue);
                    }
                    
                    // In Percent mode the range ports always show 0 to 100, whatever the raw range
                    // is.
                    SetOutPortValue(DaliLightSensorBlock.ValueMinOut, 0);
                    SetOutPortValue(DaliLightSensorBlock.ValueMaxOut, 100);
                    
                    break;
                case DaliLightSensorValueType.Absolute:
                    // The value is capped at the raw max but not raised to the raw min.
                    ulong value = _lastValue > _lastValueMax ? _lastValueMax : _lastValue;

                    SetOutPortValue(DaliLightSensorBlock.ValueOut, value);
                    SetOutPortValue(DaliLightSensorBlock.ValueMinOut, _lastValueMin);
                    SetOutPortValue(DaliLightSensorBlock.ValueMaxOut, _lastValueMax);
                    break;
                case DaliLightSensorValueType.Lux:
                    if (_lastValueMax == 0)
                    {
                        // With no raw range known, the value shows the bottom of the lux range.
                        SetOutPortValue(DaliLightSensorBlock.ValueOut, _luxMin);
                    }
                    else
                    { 
                        /*Gain*/
                        double value1 = (_luxMax - _luxMin) / (double)(_lastValueMax);

                        double value2 = _lastValue * value1;

                        /*Lux*/
                        double value3 = _luxMin + value2;

                        if (value3 > _luxMax)
                        {
                            value3 = _luxMax;
                        }

                        SetOutPortValue(DaliLightSensorBlock.ValueOut, value3);
                    }

                    SetOutPortValue(DaliLightSensorBlock.ValueMinOut, _luxMin);
                    SetOutPortValue(DaliLightSensorBlock.ValueMaxOut, _luxMax);
                    break;
            }

            if (doFireNewValuePortEvent)
            {
                // No event is fired when the block has no new-value port.
                _newValueEventPort?.FireEvent();
            }
        }

        /// <summary>
        /// The lux range goes back to its 0 to 800 default along with the reading. The value type
        /// and the only-changes flag are kept.
        /// </summary>
        private void ResetLastValues()
        {
            _luxMin = 0;
            _luxMax = 800;
            _lastEventValue = 0;
            _lastValue = 0;
            _lastValueMin = 0;
            _lastValueMax = 0;
            _lastResolution = 0;
        }

        #endregion
    }
}
