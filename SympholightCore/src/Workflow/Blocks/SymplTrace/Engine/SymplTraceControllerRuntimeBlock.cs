/*
 * Connects a workflow block to one SymplTrace controller device, sending port values to it and
 * publishing its readings on output ports. Light-control and relay event ports drive the
 * controller's light and relay. Sensor and UWB tag events from the controller feed the light,
 * relay, proximity, power, voltage and current outputs. When a port fires while no controller
 * interface is bound, the port is kept in a set and replayed by SetInitialState once an interface
 * is bound, connected or retargeted.
 */
using System;
using System.Collections.Generic;
using Torverex.Contracts.Internal.Common;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.SymplTrace;
using Torverex.Devices.Interfaces;
using Torverex.Devices.Interfaces.SymplTrace;
using Newtonsoft.Json.Linq;
using SympholightCore.Workflow.Blocks.Interfaces.Engine;
using SympholightCore.Workflow.Blocks.SymplTrace.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.SymplTrace.Engine
{
    internal sealed class SymplTraceControllerRuntimeBlock : InterfaceBasedRuntimeBlock<ISymplTraceController>
    {
        private readonly RuntimeDataPort<double> _portLightControl;
        private readonly RuntimeEventInPort _portCloseRelay;
        private readonly RuntimeEventInPort _portOpenRelay;
        private readonly RuntimeDataPort<double> _portCurrentLightState;
        private readonly RuntimeDataPort<bool> _portCurrentRelayState;
        private readonly RuntimeDataPort<double> _portProximitySensor;
        private readonly RuntimeDataPort<double> _portPowerMeter;
        private readonly RuntimeDataPort<double> _portVoltageMeter;
        private readonly RuntimeDataPort<double> _portAmpereMeter;

        /// <summary>
        /// Ports that fired while no interface was bound. Because this is a set, a port that fires
        /// several times offline is replayed once, and the light value is read when it is replayed,
        /// not when it fired. Replay follows the set's enumeration order, not the order in which
        /// the ports fired.
        /// </summary>
        private readonly HashSet<RuntimePort> _portsFiredWhileOffline = new HashSet<RuntimePort>();

        public SymplTraceControllerRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized,
            IDevicesManager devicesManager, FunctionalInterfaceProvider interfaceProvider, IFunctionalInterfaceRepository<ISymplTraceController> interfaceRepository, Guid blockId, object designTimeBlockIdentifier,
            WorkflowScheduleModes scheduleMode, Guid scheduleInstance, Guid targetId)
            : base(owner, notifyInitialized, SymplTraceControllerBlock.Type, devicesManager, interfaceProvider, interfaceRepository, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, targetId)
        {
            _portLightControl = GetPort(SymplTraceControllerBlock.PortLightControl);
            _portCloseRelay = (RuntimeEventInPort)GetPort(SymplTraceControllerBlock.PortCloseRelay);
            _portOpenRelay = (RuntimeEventInPort)GetPort(SymplTraceControllerBlock.PortOpenRelay);
            _portCurrentLightState = GetPort(SymplTraceControllerBlock.PortCurrentLightState);
            _portCurrentRelayState = GetPort(SymplTraceControllerBlock.PortCurrentRelayState);
            _portProximitySensor = GetPort(SymplTraceControllerBlock.PortProximitySensor);
            _portPowerMeter = GetPort(SymplTraceControllerBlock.PortPowerMeter);
            _portVoltageMeter = GetPort(SymplTraceControllerBlock.PortVoltageMeter);
            _portAmpereMeter = GetPort(SymplTraceControllerBlock.PortAmpereMeter);
            // Binding happens only after every port field is assigned, because the sensor handlers
            // subscribed here write to those ports.
            GetDevice();
        }

        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
        {
            // This block never waits on other blocks.
            waitingForBlocks = null;

            if (initiator is RuntimePort port)
            {
                var iface = Interface;

                if (iface == null)
                {
                    // With no interface bound, the port is queued so SetInitialState can apply it
                    // after the device comes back.
                    _portsFiredWhileOffline.Add(port);
                }
                else
                {
                    ApplyPortValue(port, iface);
                }
            }
            // The run reports success whether the value was applied or queued.
            return true;
        }

        protected override void OnTargetIdChanged(string newTargetId, string oldTargetId)
        {
            base.OnTargetIdChanged(newTargetId, oldTargetId);
            // The old interface is dropped first so GetDevice binds to the new target's device;
            // the queued ports are then replayed to that device.
            SetInterface(null);
            GetDevice();
            SetInitialState();
        }

        protected override void OnIsTargetValidChanged(bool isTargetValid)
        {
            base.OnIsTargetValidChanged(isTargetValid);

            if (isTargetValid)
            {
                GetDevice();
                SetInitialState();
            }
            else
            {
                // Clearing the interface makes later port fires queue instead of going to an
                // invalid target.
                SetInterface(null);
            }
        }

        protected override void OnInterfaceConnected(ISymplTraceController ifc)
        {
            base.OnInterfaceConnected(ifc);
            SetInitialState();
        }

        protected override void OnInterfaceAdded(ISymplTraceController ifc)
        {
            base.OnInterfaceAdded(ifc);
            ifc.SensorDataTransmitted += HandleSensorDataTransmitted;
            ifc.TrackingTagDetectionTransmitted += HandleTrackingTagDetectionTransmitted;
            // Requests a full round of sensor data so the outputs are filled straight away instead
            // of waiting for the next change.
            ifc.UpdateAllSensorData();
        }

        protected override void OnInterfaceRemoved(ISymplTraceController ifc)
        {
            base.OnInterfaceRemoved(ifc);
            ifc.SensorDataTransmitted -= HandleSensorDataTransmitted;
            ifc.TrackingTagDetectionTransmitted -= HandleTrackingTagDetectionTransmitted;
        }

        private void HandleSensorDataTransmitted(object sender, ValueEventArgs<SymplTraceSensorData> e)
        {
            // While the block is disabled, readings are dropped, so the output ports keep their
            // last values.
            if (!Enabled)
            {
                return;
            }

            // Info readings are skipped; sensor types not listed below are also ignored.
            if (e.Value.Classification == SensorDataClassification.Info)
            {
                return;
            }
            switch (e.Value.SensorType)
            {
                case Torverex.Devices.Description.TorverexSensorType.Power:
                    _portPowerMeter.SetValueFromOwner(this, e.Value.Value);
                    break;
                case Torverex.Devices.Description.TorverexSensorType.LightValue:
                    _portCurrentLightState.SetValueFromOwner(this, e.Value.Value);
                    break;
                case Torverex.Devices.Description.TorverexSensorType.Voltage:
                    _portVoltageMeter.SetValueFromOwner(this, e.Value.Value);
                    break;
                case Torverex.Devices.Description.TorverexSensorType.Current:
                    _portAmpereMeter.SetValueFromOwner(this, e.Value.Value);
                    break;
                case Torverex.Devices.Description.TorverexSensorType.Switch:
                    // The relay output is true for any positive reading, so 1.0 gives true and 0
                    // gives false.
                    _portCurrentRelayState.SetValueFromOwner(this, e.Value.Value > 0);
                    break;
            }
        }

        private void HandleTrackingTagDetectionTransmitted(object sender, ValueEventArgs<JObject> e)
        {
            try
            {
                // Only UWB detections carry the distance used for proximity; any other type, or a
                // missing type, is ignored.
                if (e.Value["type"]?.Value<string>() == "UWB")
                {
                    // If reading the distance throws, the catch below drops the detection and the
                    // proximity port stays unchanged.
                    _portProximitySensor.SetValueFromOwner(this, e.Value["distance"].Value<double>());
                }
            }
            catch (Exception)
            {
            }
        }

        private void ApplyPortValue(RuntimePort port, ISymplTraceController iface)
        {
            if (port == _portLightControl)
            {
                // The port carries a double and the device takes a float, so the value is narrowed
                // here.
                iface.SetLightValue((float)_portLightControl.CurrentValue);
            }
            else if (port == _portCloseRelay)
            {
                iface.SetRelayState(RelayState.Closed);
            }
            else if (port == _portOpenRelay)
            {
                iface.SetRelayState(RelayState.Open);
            }
        }

        /// <summary>
        /// Rebinds to the controller interface of the current target device, unsubscribing from any
        /// previous interface first. It takes the first ISymplTraceController among the live
        /// device's functional interfaces. If there is no live device, no interface list, or no
        /// matching interface, Interface is left null and port fires are queued.
        /// </summary>
        private void GetDevice()
        {
            if (Interface != null)
            {
                Interface.SensorDataTransmitted -= HandleSensorDataTransmitted;
                Interface.TrackingTagDetectionTransmitted -= HandleTrackingTagDetectionTransmitted;
                SetInterface(null);
            }

            if (Device?.LiveDevice != null)
            {
                var ifaces = _interfaceProvider.GetFunctionalInterfaces(Device.LiveDevice);

                if (ifaces != null)
                {
                    for (int ifaceIndex = 0; ifaceIndex < ifaces.Length; ifaceIndex++)
                    {
                        if (ifaces[ifaceIndex] is ISymplTraceController button)
                        {
                            button.SensorDataTransmitted += HandleSensorDataTransmitted;
                            button.TrackingTagDetectionTransmitted += HandleTrackingTagDetectionTransmitted;
                            SetInterface(button);
                            break;
                        }
                    }
                }
            }
        }

        private void SetInitialState()
        {
            var iface = Interface;

            if (iface != null)
            {
                // Each queued port is applied with the port's current value, after which the queue
                // is emptied.
                foreach(var port in _portsFiredWhileOffline)
                {
                    ApplyPortValue(port, iface);
                }
                _portsFiredWhileOffline.Clear();
            }
        }
    }
}
