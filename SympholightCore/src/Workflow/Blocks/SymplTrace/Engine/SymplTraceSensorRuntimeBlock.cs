/*
 * Forwards readings from a SymplTrace sensor box to a workflow block's output ports and turns
 * changes in the box's motion counter into presence and presence-timeout events. The constructor
 * and the live-device, target-id and target-validity callbacks each re-resolve the sensor box from
 * the device and move the SensorDataTransmitted subscription to it. OnDestroy removes that
 * subscription. HandleSensorDataTransmitted records when the motion count last changed, and
 * OnTimerElapsed compares that time with the timeout through the shared _presenceDetected and
 * _lastPresenceTimestamp fields.
 */
using System;
using System.Collections.Generic;
using Torverex.Contracts.Internal.Common;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.SymplTrace;
using Torverex.Devices.Description;
using Torverex.Devices.Interfaces.SymplTrace;
using Torverex.Base.Utils;
using SympholightCore.Workflow.Blocks.Interfaces.Engine;
using SympholightCore.Workflow.Blocks.SymplTrace.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.SymplTrace.Engine
{
    internal sealed class SymplTraceSensorRuntimeBlock : DeviceBasedRuntimeBlock
    {
        private readonly RuntimeDataPort<double> _portTemperatureSensor;
        private readonly RuntimeDataPort<double> _portHumiditySensor;
        private readonly RuntimeDataPort<double> _portLightIntensitySensor;
        private readonly RuntimeDataPort<double> _portMotionCounter;
        
        private readonly RuntimeEventOutPort _portPresenceDetected;
        private readonly RuntimeEventOutPort _portPresenceTimeout;

        private ISymplTraceSensorBox _sensorBox;
        /// <summary>
        /// Timeout in microseconds. The property value is multiplied by 1,000,000, so a setting of
        /// 30 becomes 30,000,000 and is compared with differences of
        /// HighResolutionCounter.Microseconds.
        /// </summary>
        private long _presenceTimeout;

        /// <summary>
        /// Written by both the sensor event handler and the timer callback. It stays true from a
        /// PresenceDetected event until the matching PresenceTimeout event.
        /// </summary>
        private volatile bool _presenceDetected;
        /// <summary>
        /// Zero means no motion change has been seen yet. The first change only sets this value and
        /// does not fire PresenceDetected.
        /// </summary>
        private long _lastPresenceTimestamp;
        private double _lastMotionCount;

        public SymplTraceSensorRuntimeBlock(
            RuntimeWorkflowModel owner,
            INotifyInitialized notifyInitialized,
            IDevicesManager devicesManager,
            Guid blockId,
            object designTimeBlockIdentifier,
            WorkflowScheduleModes scheduleMode,
            Guid scheduleInstance,
            Guid targetId)
            : base(owner, notifyInitialized, SymplTraceSensorBlock.Type, devicesManager, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, targetId)
        {
            _portTemperatureSensor = GetPort<double, double>(SymplTraceSensorBlock.PortTemperatureSensor);
            _portHumiditySensor = GetPort<double, double>(SymplTraceSensorBlock.PortHumiditySensor);
            _portLightIntensitySensor = GetPort<double, double>(SymplTraceSensorBlock.PortLightIntensitySensor);
            _portMotionCounter = GetPort<double, double>(SymplTraceSensorBlock.PortMotionCounter);

            _portPresenceDetected = (RuntimeEventOutPort) GetPort(SymplTraceSensorBlock.PortPresenceDetected);
            _portPresenceTimeout = (RuntimeEventOutPort) GetPort(SymplTraceSensorBlock.PortPresenceTimeout);
            _presenceTimeout = GetPropertyValue<long, long>(SymplTraceSensorBlock.PresenceTimeoutProperty) * 1000000;

            // The device may be absent or may not be a sensor box. In either case _sensorBox is
            // null and ConnectEventHandler does nothing.
            _sensorBox = Device?.LiveDevice as ISymplTraceSensorBox;
            ConnectEventHandler(_sensorBox);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            DisconnectEventHandler(_sensorBox);
        }

        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator,
            out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
        {
            // Running the block does no work. Outputs change only through sensor events and the
            // timer.
            waitingForBlocks = null;
            return true;
        }

        protected override void OnPropertyChanged(RuntimeBlockProperty property)
        {
            base.OnPropertyChanged(property);

            if (ReferenceEquals(property.Descriptor, SymplTraceSensorBlock.PresenceTimeoutProperty))
            {
                // Keeps the cached microsecond timeout in step with runtime edits. Other
                // properties are left to the base class.
                _presenceTimeout = ((Int64RuntimeBlockProperty) property).Value * 1000000;
            }
        }

        protected override void OnLiveDeviceChanged(ILiveDevice oldDevice, ILiveDevice newDevice)
        {
            base.OnLiveDeviceChanged(oldDevice, newDevice);

            var oldSensorBox = oldDevice as ISymplTraceSensorBox;
            DisconnectEventHandler(oldSensorBox);

            _sensorBox = newDevice as ISymplTraceSensorBox;
            ConnectEventHandler(_sensorBox);
        }

        protected override void OnTargetIdChanged(string newTargetId, string oldTargetId)
        {
            // The handler is removed while _sensorBox still points at the old box. After the base
            // call, the box is read again from Device.
            DisconnectEventHandler(_sensorBox);

            base.OnTargetIdChanged(newTargetId, oldTargetId);

            _sensorBox = Device?.LiveDevice as ISymplTraceSensorBox;
            ConnectEventHandler(_sensorBox);
        }

        protected override void OnIsTargetValidChanged(bool isTargetValid)
        {
            base.OnIsTargetValidChanged(isTargetValid);

            if (isTargetValid)
            {
                _sensorBox = Device?.LiveDevice as ISymplTraceSensorBox;
                ConnectEventHandler(_sensorBox);
            }
            else
            {
                DisconnectEventHandler(_sensorBox);
                _sensorBox = null;
            }
        }

        protected override void OnTimerElapsed(long eventTimeInMicros)
        {
            base.OnTimerElapsed(eventTimeInMicros);

            // Example with a 30 s timeout: the last motion change is at 10,000,000 µs and the
            // timer fires at 40,000,001 µs. The difference of 30,000,001 exceeds 30,000,000, so
            // the flag is reset and PresenceTimeout fires once. Later ticks do nothing until
            // presence is detected again.
            if (_presenceDetected && HighResolutionCounter.Microseconds - _lastPresenceTimestamp > _presenceTimeout)
            {
                _presenceDetected = false;
                _portPresenceTimeout.FireEvent();
            }
        }

        private void ConnectEventHandler(ISymplTraceSensorBox sensorBox)
        {
            // Removing the handler first means it is attached at most once to a given box, even
            // when this method is called repeatedly for that box.
            DisconnectEventHandler(sensorBox);

            if (sensorBox != null)
            {
                sensorBox.SensorDataTransmitted += HandleSensorDataTransmitted;
                sensorBox.UpdateAllSensorData();
            }
        }

        private void DisconnectEventHandler(ISymplTraceSensorBox sensorBox)
        {
            if (sensorBox != null)
            {
                sensorBox.SensorDataTransmitted -= HandleSensorDataTransmitted;
            }
        }

        private void HandleSensorDataTransmitted(object sender, ValueEventArgs<SymplTraceSensorData> e)
        {
            // Readings that arrive while the block is disabled are dropped, motion changes
            // included, so they do not update the presence state.
            if (!Enabled)
                return;

            // Stored (Storage) readings are skipped; only single readings go to the ports.
            if (e.Value.Classification != SensorDataClassification.Storage)
            {
                switch (e.Value.SensorType)
                {
                    case TorverexSensorType.Temperature:
                        _portTemperatureSensor.SetValueFromOwner(this, e.Value.Value);
                        break;
                    case TorverexSensorType.Humidity:
                        _portHumiditySensor.SetValueFromOwner(this, e.Value.Value);
                        break;
                    case TorverexSensorType.Intensity:
                        _portLightIntensitySensor.SetValueFromOwner(this, e.Value.Value);
                        break;
                    case TorverexSensorType.Motion:
                        _portMotionCounter.SetValueFromOwner(this, e.Value.Value);

                        // A change is any difference greater than Double.Epsilon. _lastMotionCount
                        // starts at 0, so the first nonzero count counts as a change. Repeated
                        // identical counts only refresh the port and do not extend presence.
                        if (Math.Abs(e.Value.Value - _lastMotionCount) > Double.Epsilon)
                        {
                            _lastMotionCount = e.Value.Value;

                            if (_lastPresenceTimestamp == 0)
                            {
                                _lastPresenceTimestamp = HighResolutionCounter.Microseconds;
                            }
                            else
                            {
                                // Every change after the first moves the timestamp forward, which
                                // postpones the timeout. PresenceDetected fires only on the
                                // transition from not detected to detected.
                                _lastPresenceTimestamp = HighResolutionCounter.Microseconds;

                                if (!_presenceDetected)
                                {
                                    _presenceDetected = true;
                                    _portPresenceDetected.FireEvent();
                                }
                            }
                        }
                        break;
                }
            }
        }
    }
}
