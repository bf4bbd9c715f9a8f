/*
 * Keeps the input instances of one DALI input device in a dictionary keyed by instance number,
 * builds the concrete instance class chosen by the instance type, and passes device-level events
 * on to each instance. CreateAndAdd builds and registers an instance and reports it to the line
 * engine as added. FireInstancesChangeEvents and OnIsWaitForUpdateChanged send one engine event
 * per stored instance. Bus commands reach instances in two ways: EvaluateInstanceEventInfo handles
 * only addressing by instance number, while ExecuteInterpretationGenericCommand uses
 * IsThisInstanceAddressedBy and stops once continueExecution is cleared. Instances flagged with a
 * type mismatch are skipped on both command paths.
 */
using System;
using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Instances {
    internal class InpRealInstances : IDisposable {
        /// <summary>
        /// Keyed by instance number, so each number holds at most one instance; CreateAndAdd only
        /// adds keys in 0..31.
        /// </summary>
        private readonly Dictionary<byte, InpRealInstance> _instances;
        /// <summary>
        /// Owning device, passed to every instance created here; Dispose disposes it.
        /// </summary>
        public readonly DaliRealStdInput ParentDevice;

        public InpRealInstances(DaliRealStdInput daliInputDevice) {
            ParentDevice = daliInputDevice ?? throw new ArgumentNullException("daliInputDevice");
            _instances = new Dictionary<byte, InpRealInstance>();
        }

        /// <summary>
        /// Disposes the parent device only; the stored instances are not disposed here.
        /// </summary>
        public void Dispose() {
            ParentDevice?.Dispose();
        }

        public int Count {
            get { return _instances.Count; }
        }

        /// <summary>
        /// Returns null when no instance has this number.
        /// </summary>
        public InpRealInstance GetByInstanceNo(byte instanceNo) {
            InpRealInstance value;
            if (_instances.TryGetValue(instanceNo, out value)) {
                return value;
            }

            return null;
        }

        /// <summary>
        /// Linear scan that compares each instance's DeviceType, cast to byte, with the argument.
        /// Dictionary enumeration order is not defined, so when several instances match, which one
        /// is returned is not fixed.
        /// </summary>
        public InpRealInstance GetFirstInstanceByType(byte instanceType) {
            foreach (KeyValuePair<byte, InpRealInstance> instance in _instances) {
                if ((byte)instance.Value.DeviceType == instanceType) {
                    return instance.Value;
                }
            }

            return null;
        }

        public InpRealInstance CreateAndAdd(byte instanceNo, byte instanceType) {
            // Both values must fit 0..31; for example, instanceNo 32 or instanceType 40 returns
            // null and adds nothing.
            if (instanceNo > 31 || instanceType > 31) {
                return null;
            }

            // A number that is already used creates nothing and returns null, but it updates the
            // mismatch flag on the existing instance. If number 2 holds type 4, CreateAndAdd(2, 3)
            // sets the flag and CreateAndAdd(2, 4) clears it again.
            if (_instances.TryGetValue(instanceNo, out InpRealInstance instance)) {
                instance.IsInstanceTypeMatchError = instanceType != instance.InstanceType;
                return null;
            }

            try {
                // Type values not defined in DaliInputInstanceType, and defined values without a
                // case of their own, both become an unknown-type instance that keeps the raw type
                // and is reported as a generic input.
                if (Enum.IsDefined(typeof(DaliInputInstanceType), instanceType)) {
                    switch ((DaliInputInstanceType)instanceType) {
                        case DaliInputInstanceType.Generic:
                            instance = new InpRealGenericInstance(instanceNo, ParentDevice, DaliDeviceType.InstanceGenericInput);
                            break;

                        case DaliInputInstanceType.PushButton:
                            instance = new InpRealPushButtonInstance(instanceNo, ParentDevice, DaliDeviceType.InstancePushButton);
                            break;

                        case DaliInputInstanceType.Absolute:
                            instance = new InpRealAbsoluteInstance(instanceNo, ParentDevice, DaliDeviceType.InstanceAbsoluteInput);
                            break;

                        case DaliInputInstanceType.Occupancy:
                            instance = new InpRealOccupancySensorInstance(instanceNo, ParentDevice, DaliDeviceType.InstanceOccupancySensor);
                            break;

                        case DaliInputInstanceType.LightLuminance:
                            instance = new InpRealLightSensorInstance(instanceNo, ParentDevice, DaliDeviceType.InstanceLightSensor);
                            break;

                        default:
                            instance = new InpRealUnknownTypeInstance(instanceNo, instanceType, ParentDevice, DaliDeviceType.InstanceGenericInput);
                            break;
                    }
                }
                else {
                    instance = new InpRealUnknownTypeInstance(instanceNo, instanceType, ParentDevice, DaliDeviceType.InstanceGenericInput);
                }

                // The instance is added only after its constructor succeeds; a constructor
                // exception is swallowed below and null is returned with nothing stored. An
                // exception thrown after this line still leaves the instance stored, yet null is
                // returned.
                _instances.Add(instanceNo, instance);

                // When the engine cannot be reached, no event is fired, but the instance is still
                // stored and returned.
                DaliLineEngine engine = ParentDevice?.Parent?.LineEngine;
                if (engine != null) {
                    engine.FireDevicesChangedEvent(
                        new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.DeviceAdded,
                                                 engine.Id, instance.PropObjInstanceId.Value,
                                                 engine.LineNo, DaliProtocolType.D480,
                                                 ParentDevice.ShortAddress,
                                                 instance.DeviceType, false, instanceNo));
                }

                return instance;
            }
            catch (Exception) {
                // ignored
            }

            return null;
        }

        /// <summary>
        /// LastFiredEventType is set on every instance even when there is no engine; events are
        /// fired only when an engine exists.
        /// </summary>
        public void FireInstancesChangeEvents(DaliDevicesEventArgs.DevicesEventType eventType) {
            DaliLineEngine engine = ParentDevice?.Parent?.LineEngine;
            foreach (KeyValuePair<byte, InpRealInstance> instance in _instances) {
                instance.Value.LastFiredEventType = eventType;
                if (engine != null) {
                    engine.FireDevicesChangedEvent(
                        new DaliDevicesEventArgs(eventType,
                                                 engine.Id, instance.Value.PropObjInstanceId.Value,
                                                 engine.LineNo, DaliProtocolType.D480,
                                                 ParentDevice.ShortAddress,
                                                 instance.Value.DeviceType, false, instance.Value.InstanceNo));
                }
            }
        }

        public void EvaluateInstanceEventInfo(DaliCommandInterpretation interpretation, DaliRealDevices devices) {
            DaliSubAddressType subAddressType = interpretation.SubAddressType;
            // Only instance-number subaddressing targets a single instance here; every other
            // subaddress type returns at once.
            if (subAddressType != DaliSubAddressType.ByInstanceNumber) {
                return; // For this devices command(s) there is no instance
            }

            InpRealInstance instance;
            if (_instances.TryGetValue(interpretation.SubAddress, out instance)) {
                // Instances with a type mismatch ignore these commands.
                if (instance != null && !instance.IsInstanceTypeMatchError) {
                    instance?.EvaluateInstanceEventInfo(interpretation, devices);
                }
            }
        }

        /// <summary>
        /// None matches every instance, ByInstanceNumber compares InstanceNo and ByInstanceType
        /// compares InstanceType; any other type gives false. For example, ByInstanceType with
        /// subAddress 3 selects every instance whose InstanceType is 3.
        /// </summary>
        public static bool IsThisInstanceAddressedBy(InpRealInstance instance, DaliSubAddressType subAddressType, byte subAddress) {
            switch (subAddressType) {
                case DaliSubAddressType.None:
                    return true;

                case DaliSubAddressType.ByInstanceNumber:
                    if (instance.InstanceNo == subAddress) {
                        return true;
                    }

                    break;

                case DaliSubAddressType.ByInstanceType:
                    if (instance.InstanceType == subAddress) {
                        return true;
                    }

                    break;
            }

            return false;
        }

        public void UpdateVisualization() {
            foreach (KeyValuePair<byte, InpRealInstance> instance in _instances) {
                instance.Value?.UpdateVisualization();
            }
        }

        public void OnPropertyIsReadFromDevice(DaliBaseProperty property) {
            foreach (KeyValuePair<byte, InpRealInstance> instance in _instances) {
                instance.Value.OnPropertyIsReadFromDevice(property);
            }
        }

        public void OnPropertyChanged(DaliDevicePropertyEventArgs e) {
            // The value is read as a 32-bit mask in which bit n clears the instance ID of instance
            // n to Guid.Empty. For example, 0x5 clears instances 0 and 2 if they exist. e.Value
            // must hold a boxed uint, or the unboxing cast throws.
            if (e.BasePropertyId == DaliDevicePropertyIds.PropIdInpClearInstanceIds) {
                uint instanceId = (UInt32)e.Value;
                for (byte instanceNo = 0; instanceNo < 32; instanceNo++) {
                    // For bit 31 the int shift gives a negative value, and the cast to uint turns
                    // it into 0x80000000.
                    uint mask = (uint)(0x01 << instanceNo);
                    if ((instanceId & mask) == mask) {
                        InpRealInstance instance;
                        if (_instances.TryGetValue(instanceNo, out instance)) {
                            instance.PropObjInstanceId.Value = Guid.Empty;
                        }
                    }
                }
            }

            // Every instance still receives the event afterwards, including the clear-instance-IDs
            // event.
            foreach (KeyValuePair<byte, InpRealInstance> instance in _instances) {
                instance.Value.OnPropertyChanged(e);
            }
        }

        /// <summary>
        /// Sends one UpdatingChanged event per stored instance, carrying the parent device's ID,
        /// address and type together with the instance number; with no instances no event is sent.
        /// </summary>
        public void OnIsWaitForUpdateChanged(bool isWaitForUpdate) {
            foreach (KeyValuePair<byte, InpRealInstance> instance in _instances) {
                ParentDevice?.Parent?.LineEngine?.FireDevicesChangedEvent(new DaliDevicesEventArgs(DaliDevicesEventArgs.DevicesEventType.UpdatingChanged,
                                                                         ParentDevice.Parent.LineEngine.Id,
                                                                         ParentDevice.DeviceId,
                                                                         ParentDevice.Parent.LineEngine.LineNo,
                                                                         ParentDevice.DaliDeviceAddress.ProtocolType,
                                                                         ParentDevice.DaliDeviceAddress.ShortAddress,
                                                                         ParentDevice.DeviceType,
                                                                         isWaitForUpdate, instance.Key));
            }
        }

        public void Reset() {
            foreach (KeyValuePair<byte, InpRealInstance> instance in _instances) {
                instance.Value.Reset();
            }
        }

        internal void ExecuteInterpretationGenericCommand(DaliCommandInterpretation interpretation,
            DaliRealDevices devices,
            ref bool continueExecution) {
            // Every instance is checked against the subaddress; only addressed instances without a
            // type mismatch run the command.
            foreach (KeyValuePair<byte, InpRealInstance> instance in _instances) {
                if (IsThisInstanceAddressedBy(instance.Value, interpretation.SubAddressType, interpretation.SubAddress)
                    && instance.Value != null && !instance.Value.IsInstanceTypeMatchError) {
                    instance.Value.ExecuteInterpretationGenericCommand(interpretation, devices, ref continueExecution);
                }

                // Checked after each instance, addressed or not, so once an instance clears
                // continueExecution the later instances never see the command.
                if (!continueExecution) {
                    break;
                }
            }
        }
    }
}
