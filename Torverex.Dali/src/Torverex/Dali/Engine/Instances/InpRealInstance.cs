/*
 * Represents one input instance of a DALI input device. It owns a set of property objects kept in
 * the parent device's shared property collection, answers instance-level bus commands, and turns
 * received event info or latched values into input signal events. Generic commands arrive through
 * ExecuteInterpretationGenericCommand, which dispatches to private BusCmd methods. Each of these
 * either changes a property or the active flag, or produces a one-byte reply that is placed in the
 * shared response frame slot. Values enter through EvaluateInstanceEventInfo or through a
 * confirmed read of the latch property, and both paths end in FireInputValueEvent, which also sets
 * how long the alert visualization may show. Each call to UpdateVisualization flips a toggle and
 * recomputes an ARGB color, so repeated calls make the alert blink, and derived classes can shape
 * that color through the virtual hooks.
 */
using System;
using Torverex.Base.Utils;
using Torverex.Dali.Annotations;
using Torverex.Dali.Engine.Commands;
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Instances
{
    internal class InpRealInstance
    {
        #region Variables

        /// <summary>
        /// Passed to every property object and reported in this instance's status and input signal
        /// events.
        /// </summary>
        public readonly byte InstanceNo;
        /// <summary>
        /// Returned unchanged by the instance type query; the value 4 selects a different maximum
        /// calculation in OnPropertyIsReadFromDevice.
        /// </summary>
        public readonly byte InstanceType;

        /// <summary>
        /// Supplies the shared property collection, the DTR registers that set commands read, and
        /// the addressing data put into raised events.
        /// </summary>
        protected readonly DaliRealStdInput _parentDevice;

        /// <summary>
        /// Length of the alert window after an input signal event was actually raised;
        /// UpdateNotifyTime uses 100 ms instead when no event went out.
        /// </summary>
        private readonly long _notifyEventSignalingDurationLongInMs;

        public readonly DaliDeviceType DeviceType;

        private readonly bool _instanceError;
        /// <summary>
        /// Backing field of IsInstanceTypeMatchError; writing it directly skips the value reset and
        /// the StatusChanged event that the property setter performs.
        /// </summary>
        public bool _isInstanceTypeMatchError;

        public DaliDevicesEventArgs.DevicesEventType LastFiredEventType;

        /// <summary>
        /// Raw 10-bit event info from the last received event, before any resolution scaling.
        /// </summary>
        protected ushort _eventInfoValue;
        /// <summary>
        /// Current input value as reported in input signal events, either scaled from event info or
        /// copied from a confirmed latch read.
        /// </summary>
        protected ulong _value;
        /// <summary>
        /// Upper bound reported with each input signal event.
        /// </summary>
        protected ulong _valueMax;
        private uint _valuePollInterval;
        /// <summary>
        /// Byte index that the next latch query answers with; it is set by the value query and is
        /// -1 when nothing is pending.
        /// </summary>
        protected int _valueNextLatchByteIndex;

        private byte _resolution;
        private byte _deviceType;

        private bool _isEnalbled;
        private bool _isQuiescent;

        /// <summary>
        /// Deadline on the microsecond counter until which UpdateVisualization may show the alert.
        /// </summary>
        private long _notifyEventSignalingUntilInMicros;

        /// <summary>
        /// Flipped on every UpdateVisualization call, so the alert is shown only on every other
        /// call, which makes it blink.
        /// </summary>
        private bool _notifyToggle;

        /// <summary>
        /// Changed by the enable and disable bus commands; within this class it only affects the
        /// status and enabled query replies.
        /// </summary>
        protected bool _instanceActive;

        #endregion

        #region Constructors

        /// <summary>
        /// Throws ArgumentNullException when parentDevice or its Properties collection is null.
        /// Every property object is built with the parent's shared collection and this InstanceNo.
        /// </summary>
        public InpRealInstance(byte instanceNo, byte instanceType, [NotNull] DaliRealStdInput parentDevice, DaliDeviceType deviceType)
        {
            InstanceNo = instanceNo;
            InstanceType = instanceType;
            _parentDevice = parentDevice ?? throw new ArgumentNullException(nameof(parentDevice));
            // Assigning through the setter already raises a StatusChanged event through the parent
            // here. The value reset inside the setter is skipped because the backing field starts
            // false, and the resolution property that the reset would read does not exist yet.
            IsInstanceTypeMatchError = false;
            DeviceType = deviceType;
            // Taken from the parent before any property object is created, since each one is
            // constructed with this collection.
            Properties = _parentDevice.Properties ?? throw new ArgumentNullException("Properties");
            ExtendedVersionNumber = 8;
            _instanceActive = true;
            _instanceError = false;

            _eventInfoValue = 0;
            LastFiredEventType = DaliDevicesEventArgs.DevicesEventType.Undefined;
            _notifyEventSignalingUntilInMicros = 0;
            _notifyEventSignalingDurationLongInMs = 5000;
            _notifyToggle = false;

            // Starts at the 10-bit maximum 0x3ff, matching the width of the raw event info;
            // OnPropertyIsReadFromDevice recomputes it once the resolution is read.
            _valueMax = 1023;
            // -1 marks that no latch byte is pending, so latch queries stay unanswered until a
            // value query sets an index.
            _valueNextLatchByteIndex = -1;

            PropObjInstanceId = new DaliGuidProperty(
                Properties,
                DaliDevicePropertyIds.PropIdInpInstanceId,
                DaliBaseProperty.ValueState.Initial,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                Guid.Empty,
                DaliBaseProperty.UpdatePriority.None,
                0,
                false,
                InstanceNo
            );

            PropObjValuePollRateInMs = new DaliUIntProperty(
                Properties,
                DaliDevicePropertyIds.PropIdInpInstanceValuePollRateInMs,
                DaliBaseProperty.ValueState.Initial,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                0,
                0,
                uint.MaxValue,
                DaliBaseProperty.UpdatePriority.None,
                0,
                true,
                InstanceNo
            );

            // Receives the current poll rate, which is why PropObjValuePollRateInMs must be built
            // first; OnPropertyChanged and Reset later copy the poll rate into this property's
            // ExpirationTimeRangeInMs.
            PropObjValueLatch = new DaliULongProperty(
                Properties,
                DaliDevicePropertyIds.PropIdInpInstanceValueData,
                DaliBaseProperty.ValueState.WaitForConfirmation,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.InpGetInstanceValueLatch,
                0,
                0,
                ulong.MaxValue,
                DaliBaseProperty.UpdatePriority.None,
                PropObjValuePollRateInMs.Value,
                true,
                InstanceNo
            );

            // The range 0..64 matches the 64-bit value latch: GetMostSignificantValueByteIndex
            // maps 64 to byte 7, the last byte that GetLatchValueByte can return.
            PropObjResolution = new DaliByteProperty(
                Properties,
                DaliDevicePropertyIds.PropIdInpInstanceResolution,
                DaliBaseProperty.ValueState.Initial,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.InpGetInstanceResolution,
                0,
                0,
                64,
                DaliBaseProperty.UpdatePriority.Initial,
                0,
                true,
                InstanceNo
            );

            // Starts at 2 in the Modified state; Reset restores exactly this value and state.
            PropObjEventScheme = new DaliByteProperty(
                Properties,
                DaliDevicePropertyIds.PropIdInpInstanceEventScheme,
                DaliBaseProperty.ValueState.Modified,
                DaliCommandSequenceFactory.DaliCommandSequenceType.InpSetInstanceEventScheme,
                DaliCommandSequenceFactory.DaliCommandSequenceType.InpGetInstanceEventScheme,
                2,
                0,
                4,
                DaliBaseProperty.UpdatePriority.Normal,
                0,
                true,
                InstanceNo
            );

            PropObjEventPriority = new DaliByteProperty(
                Properties,
                DaliDevicePropertyIds.PropIdInpInstanceEventPriority,
                DaliBaseProperty.ValueState.WaitForConfirmation,
                DaliCommandSequenceFactory.DaliCommandSequenceType.InpSetInstanceEventPriority,
                DaliCommandSequenceFactory.DaliCommandSequenceType.InpGetInstanceEventPriority,
                4,
                2,
                5,
                DaliBaseProperty.UpdatePriority.Lowest,
                0,
                true,
                InstanceNo
            );

            // Only the low 24 bits are allowed, matching the three DTR bytes that set the filter
            // and the three byte queries that read it back.
            PropObjEventFilter = new DaliUIntProperty(
                Properties,
                DaliDevicePropertyIds.PropIdInpInstanceEventFilter,
                DaliBaseProperty.ValueState.WaitForConfirmation,
                DaliCommandSequenceFactory.DaliCommandSequenceType.InpSetInstanceEventFilter,
                DaliCommandSequenceFactory.DaliCommandSequenceType.InpGetInstanceEventFilter,
                0x00000000,
                0x00000000,
                0x00ffffff,
                DaliBaseProperty.UpdatePriority.Lowest,
                0,
                true,
                InstanceNo
            );

            PropObjPrimaryGroup = new DaliByteProperty(
                Properties,
                DaliDevicePropertyIds.PropIdInpInstanceEventPrimaryGroup,
                DaliBaseProperty.ValueState.WaitForConfirmation,
                DaliCommandSequenceFactory.DaliCommandSequenceType.InpSetInstancePrimaryGroup,
                DaliCommandSequenceFactory.DaliCommandSequenceType.InpGetInstancePrimaryGroup,
                0x00,
                0x00,
                0xff,
                DaliBaseProperty.UpdatePriority.Lowest,
                0,
                false,
                InstanceNo
            );

            PropObjGroup1 = new DaliByteProperty(
                Properties,
                DaliDevicePropertyIds.PropIdInpInstanceEventGroup1,
                DaliBaseProperty.ValueState.WaitForConfirmation,
                DaliCommandSequenceFactory.DaliCommandSequenceType.InpSetInstanceGroup1,
                DaliCommandSequenceFactory.DaliCommandSequenceType.InpGetInstanceGroup1,
                0x00,
                0x00,
                0xff,
                DaliBaseProperty.UpdatePriority.Lowest,
                0,
                false,
                InstanceNo
            );

            PropObjGroup2 = new DaliByteProperty(
                Properties,
                DaliDevicePropertyIds.PropIdInpInstanceEventGroup2,
                DaliBaseProperty.ValueState.WaitForConfirmation,
                DaliCommandSequenceFactory.DaliCommandSequenceType.InpSetInstanceGroup2,
                DaliCommandSequenceFactory.DaliCommandSequenceType.InpGetInstanceGroup2,
                0x00,
                0x00,
                0xff,
                DaliBaseProperty.UpdatePriority.Lowest,
                0,
                false,
                InstanceNo
            );

            PropObjFeaturesSupported = new DaliByteProperty(
                Properties,
                DaliDevicePropertyIds.PropIdInpInstanceFeaturesSupported,
                DaliBaseProperty.ValueState.WaitForConfirmation,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.InpGetInstanceFeaturesSupported,
                0x00,
                0x00,
                0xff,
                DaliBaseProperty.UpdatePriority.Lowest,
                0,
                false,
                InstanceNo
            );

            PropObjStatus = new DaliByteProperty(
                Properties,
                DaliDevicePropertyIds.PropIdInpInstanceStatus,
                DaliBaseProperty.ValueState.WaitForConfirmation,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.InpGetInstanceStatus,
                0x00,
                0x00,
                0xff,
                DaliBaseProperty.UpdatePriority.Lowest,
                0,
                false,
                InstanceNo
            );

            // The default is alpha 0xff with zero color channels; UpdateVisualization overwrites
            // it whenever its computed color differs.
            PropObjArgbVisualization = new DaliUIntProperty(
                Properties,
                DaliDevicePropertyIds.PropIdArgbVisualization,
                DaliBaseProperty.ValueState.Initial,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                0xff000000,
                0x00000000,
                0xffffffff,
                DaliBaseProperty.UpdatePriority.None,
                0,
                true,
                InstanceNo
            );
        }

        #endregion

        #region Getters/Setters

        public byte ExtendedVersionNumber { get; protected set; }

        // This collection stores all properties. 
        public DaliBaseProperties Properties { get; }

        /// <summary>
        /// Its value is passed with each visualization update and carried in every input signal
        /// event.
        /// </summary>
        public DaliGuidProperty PropObjInstanceId { get; protected set; }

        // Current instance resolution.
        public DaliByteProperty PropObjResolution { get; protected set; }

        // Update resolution for event polling in milliseconds.
        public DaliUIntProperty PropObjValuePollRateInMs { get; protected set; }
        
        // Current instance value data.
        public DaliULongProperty PropObjValueLatch { get; protected set; }

        // Sets the event priority for this instance.
        public DaliByteProperty PropObjEventPriority { get; protected set; }

        // Allows to disable events for this instance.
        public DaliByteProperty PropObjEventScheme { get; protected set; }

        // Bitmask to filter events
        public DaliUIntProperty PropObjEventFilter { get; protected set; }

        // Primary Group to which the instance is assigned
        public DaliByteProperty PropObjPrimaryGroup { get; protected set; }

        // Group 1 to which the instance is assigned
        public DaliByteProperty PropObjGroup1 { get; protected set; }

        // Group 2 to which the instance is assigned
        public DaliByteProperty PropObjGroup2 { get; protected set; }

        // Bitmask showing which each instance of features the input instances supports (cf. 9.11.10.9of standard)
        public DaliByteProperty PropObjFeaturesSupported { get; protected set; }

        // Instance status information: error, disabled. 
        public DaliByteProperty PropObjStatus { get; protected set; }

        public DaliUIntProperty PropObjArgbVisualization { get; protected set; }

        /// <summary>
        /// On a real change, the value and the event info are cleared and an input signal event
        /// carrying those zeros goes out before the new flag is stored. The StatusChanged event
        /// carrying the flag is raised on every assignment, whether the value changed or not.
        /// </summary>
        public bool IsInstanceTypeMatchError
        {
            get => _isInstanceTypeMatchError;
            set
            {
                if (_isInstanceTypeMatchError != value)
                {
                    _value = 0;
                    _eventInfoValue = 0;
                    FireInputValueEvent();
                }

                _isInstanceTypeMatchError = value;
                _parentDevice?.Parent.FireDevicesChangedEvent(
                    new DaliDevicesEventArgs(
                        DaliDevicesEventArgs.DevicesEventType.StatusChanged,
                        _parentDevice.Parent.LineEngine.Id,
                        _parentDevice.DeviceId,
                        _parentDevice.Parent.LineEngine.LineNo,
                        _parentDevice.ProtocolType,
                        _parentDevice.ShortAddress,
                        _parentDevice.DeviceType,
                        _isInstanceTypeMatchError,
                        InstanceNo
                    )
                );
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Rebuilds the 10-bit event info from the low two bits of Data[1] and all of Data[0], then
        /// scales it up to the instance resolution. For Data[1]=0x02 and Data[0]=0x34 the info is
        /// 0x234 (564); at resolution 12 the value becomes 564 &lt;&lt; 2 = 2256, while at
        /// resolution 10 or below it stays 564. Data must hold at least two bytes.
        /// </summary>
        public virtual void EvaluateInstanceEventInfo(DaliCommandInterpretation interpretation, DaliRealDevices devices)
        {
            _eventInfoValue = (ushort)(((interpretation.Data[1] & 0x03) << 8) + interpretation.Data[0]);

            if (PropObjResolution.Value > 10)
            {
                _value = (ulong)_eventInfoValue << (PropObjResolution.Value - 10);
            }
            else
            {
                _value = (ulong)(_eventInfoValue & 0x03ff);
            }

            FireInputValueEvent();
        }

        /// <summary>
        /// Stores the full value in the latch property and returns its top 10 bits as event info,
        /// reversing the scaling in EvaluateInstanceEventInfo. At resolution 16, the value 0xABCD
        /// is shifted right by 6 to give 0x2AF; at resolution 10 or below only the low 10 bits are
        /// kept.
        /// </summary>
        public ushort SetValueLatch(ulong value)
        {
            PropObjValueLatch.Value = value;
            var r = PropObjResolution.Value;

            if (r > 10)
            {
                value >>= r - 10;
            }

            return (ushort)(value & 0x3ff);
        }

        public virtual void OnUpdateValueVisualization(ref byte a, ref byte r, ref byte g, ref byte b)
        {
            // Derived instance classes may override this method to adjust the return values per instance type.
            // When overriding the method no base call should be made.
            // The default visualization colors are all black.
        }

        /// <summary>
        /// Builds the visualization color for one refresh. The alert level comes from
        /// OnUpdateAlertVisualization(true) only on toggle-on calls inside the signaling window,
        /// and from OnUpdateAlertVisualization(false) otherwise. With the base hooks this gives
        /// (a=255, r=255, g=0, b=0) on alert calls and (a=254, r=0, g=0, b=0) otherwise.
        /// </summary>
        public virtual void UpdateVisualization()
        {
            _notifyToggle = !_notifyToggle;
            byte al = _notifyToggle && _notifyEventSignalingUntilInMicros > HighResolutionCounter.Microseconds
                ? OnUpdateAlertVisualization(true)
                : OnUpdateAlertVisualization(false);
            // Alpha is 255 only at the full alert level and 254 otherwise; a derived value hook
            // may still change it.
            byte a = al == 255 ? (byte)255 : (byte)254;
            byte r = 0;
            byte g = 0;
            byte b = 0;

            OnUpdateValueVisualization(ref a, ref r, ref g, ref b);

            // Any nonzero alert level replaces the color with red at that intensity, which
            // discards r, g and b from the value hook but keeps its alpha.
            uint argb = al > 0
                ? DaliGeneric.ArgbToUInt(a, (byte)al, 0, 0)
                : DaliGeneric.ArgbToUInt(a, r, g, b);

            // Writing only on a change avoids a property update on every refresh while the color
            // stays the same.
            if (PropObjArgbVisualization.Value != argb)
            {
                PropObjArgbVisualization.SetValue(argb, DaliBaseProperty.ValueState.Confirmed, false,
                    PropObjInstanceId.Value);
            }
        }

        /// <summary>
        /// Handles only reads of the resolution and the value latch; reads of any other property
        /// are ignored.
        /// </summary>
        public virtual void OnPropertyIsReadFromDevice(DaliBaseProperty property)
        {
            if (property.Id == PropObjResolution.Id)
            {
                // For type 4 the maximum keeps the top 10 bits shifted up, so resolution 12 gives
                // 0x3ff << 2 = 4092 and resolution 8 gives 255. Other types use 2^resolution - 1,
                // so resolution 12 gives 4095.
                if (InstanceType == 4)
                {
                    // instance type: absolut input
                    if (PropObjResolution.Value <= 10)
                    {
                        _valueMax = (ulong)((1 << PropObjResolution.Value) - 1);
                    }
                    else
                    {
                        _valueMax = (ulong)(0x03ff << (PropObjResolution.Value - 10));
                    }
                }
                else
                {
                    _valueMax = (ulong)((1 << PropObjResolution.Value) - 1);
                }
            }
            else if (property.Id == PropObjValueLatch.Id)
            {
                // A latch value is accepted only when it is confirmed and no type mismatch is
                // flagged; the as-cast skips any property that is not a DaliULongProperty.
                if (!IsInstanceTypeMatchError && property.State == DaliBaseProperty.ValueState.Confirmed)
                {
                    var p = property as DaliULongProperty;
                    if (p != null)
                    {
                        _value = p.Value;
                        FireInputValueEvent();
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the latch expiration equal to the poll rate on every poll-rate change. A poll rate
        /// still in the Modified state is confirmed here with the event's value, and the latch
        /// priority becomes Lowest for 0 and Low for any other rate.
        /// </summary>
        public virtual void OnPropertyChanged(DaliDevicePropertyEventArgs e)
        {
            if (e.PropertyId == PropObjValuePollRateInMs.Id)
            {
                PropObjValueLatch.ExpirationTimeRangeInMs = PropObjValuePollRateInMs.Value;

                if (PropObjValuePollRateInMs.State == DaliBaseProperty.ValueState.Modified)
                {
                    PropObjValueLatch.Priority = (uint)e.Value == 0
                        ? DaliBaseProperty.UpdatePriority.Lowest
                        : DaliBaseProperty.UpdatePriority.Low;

                    PropObjValuePollRateInMs.SetValue((uint)e.Value, DaliBaseProperty.ValueState.Confirmed);
                }
            }
        }

        /// <summary>
        /// Restores the event scheme to 2 in the Modified state and the poll rate to 0 as
        /// confirmed. It then sets the latch expiration directly to match the new poll rate.
        /// </summary>
        public void Reset()
        {
            PropObjEventScheme.SetValue(2, DaliBaseProperty.ValueState.Modified);
            PropObjValuePollRateInMs.SetValue(0, DaliBaseProperty.ValueState.Confirmed);
            PropObjValueLatch.ExpirationTimeRangeInMs = PropObjValuePollRateInMs.Value;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Returns one byte of the latch value, with byte 0 as the least significant. Indexes above
        /// 7 are clamped to 7, the top byte of the 64-bit value; for a latch of 0xABCD, index 1
        /// gives 0xAB and index 0 gives 0xCD.
        /// </summary>
        protected byte GetLatchValueByte(byte index)
        {
            byte result;
            if (index >= 8)
            {
                index = 7;
            }

            unchecked
            {
                result = (byte)(PropObjValueLatch.Value >> (8 * index));
            }
            return result;
        }

        /// <summary>
        /// At resolution 64 the index is 63 / 8 = 7. At resolution 0 the subtraction gives -1, and
        /// integer division truncates that to 0.
        /// </summary>
        protected byte GetMostSignificantValueByteIndex()
        {
            // Divides the resolution minus one by 8 to get a byte index. For example, resolution 8
            // gives 0, and resolutions 12 and 16 give 1.
            return (byte)((PropObjResolution.Value - 1) / 8);
        }

        /// <summary>
        /// Raises the input signal event only once a nonzero resolution is confirmed, with 0 as the
        /// minimum and _valueMax as the maximum. When the resolution is confirmed the alert window
        /// gets the long duration; when it is not, only a 100 ms window is set.
        /// </summary>
        protected void FireInputValueEvent()
        {
            var raiseAll = true;
            if (PropObjResolution.ConfirmedValue > 0)
            {
                raiseAll = false;
                _parentDevice?.Parent?.LineEngine.FireInputSignalEvent(new DaliStdInputSignalEventArgs(
                        _parentDevice.Parent.LineEngine.Id,
                        PropObjInstanceId.Value,
                        _parentDevice.ShortAddress,
                        InstanceNo,
                        InstanceType,
                        _eventInfoValue,
                        _value,
                        0,
                        _valueMax,
                        PropObjResolution.Value
                    )
                );
            }

            UpdateNotifyTime(raiseAll);
        }

        /// <summary>
        /// Returns the alert intensity that UpdateVisualization uses: 0 means no alert, and 255
        /// also forces full alpha.
        /// </summary>
        protected virtual byte OnUpdateAlertVisualization(bool isOn)
        {
            if (isOn)
            {
                return 255;
            }
            return 0;
        }

        /// <summary>
        /// Sets the alert deadline to the current counter plus 100 ms for a fast update, or plus
        /// the long duration otherwise.
        /// </summary>
        protected void UpdateNotifyTime(bool doFastUpdate)
        {
            _notifyEventSignalingUntilInMicros = DaliCommand.AddMilliSecondsToMicros(
                HighResolutionCounter.Microseconds,
                doFastUpdate
                    ? 100
                    : _notifyEventSignalingDurationLongInMs);
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Dispatches a generic instance command by the low byte of its command code. Set commands
        /// take their arguments from the parent's DTR registers. Queries write a one-byte
        /// reflection frame into devices.SendResponseFrame only when the collision check returns
        /// false, and that check may also update continueExecution. Commands not listed here fall
        /// through without effect.
        /// </summary>
        internal virtual void ExecuteInterpretationGenericCommand(DaliCommandInterpretation interpretation,
            DaliRealDevices devices, ref bool continueExecution)
        {
            switch ((DaliCommand.DaliInpGenericCommandType)(byte)interpretation.Command)
            {
                case DaliCommand.DaliInpGenericCommandType.SetEventPriorityByDtr0:
                    BusCmdSetEventPriorityByDtr0(_parentDevice.PropObjDtr0.Value);
                    break;
                case DaliCommand.DaliInpGenericCommandType.EnableInstance:
                    BusCmdEnableInstance();
                    break;
                case DaliCommand.DaliInpGenericCommandType.DisableInstance:
                    BusCmdDisableInstance();
                    break;
                case DaliCommand.DaliInpGenericCommandType.SetEventSchemeByDtr0:
                    BusCmdSetEventSchemeByDtr0(_parentDevice.PropObjDtr0.Value);
                    break;
                case DaliCommand.DaliInpGenericCommandType.SetEventFilterByDtr0Dtr1Dtr2:
                    // DTR0 becomes bits 0-7 of the filter, DTR1 bits 8-15 and DTR2 bits 16-23.
                    BusCmdSetEventFilterByDtr0Dtr1Dtr2(_parentDevice.PropObjDtr0.Value,
                        _parentDevice.PropObjDtr1.Value, _parentDevice.PropObjDtr2.Value);
                    break;
                case DaliCommand.DaliInpGenericCommandType.QueryInstanceType:
                    if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame,
                            ref continueExecution))
                    {
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                            BusCmdQueryInstanceType(), 0x00, 0x00, 8, DaliCommandFrame.GetTickCount());
                    }

                    break;
                case DaliCommand.DaliInpGenericCommandType.QueryResolution:
                    if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame,
                            ref continueExecution))
                    {
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                            BusCmdQueryResolution(), 0x00, 0x00, 8, DaliCommandFrame.GetTickCount());
                    }

                    break;
                case DaliCommand.DaliInpGenericCommandType.QueryInstanceError:
                    // The error, enabled and latch queries reply only when their BusCmd method
                    // returns true; otherwise no frame is produced and the query stays unanswered.
                    if (BusCmdQueryInstanceError(out var response))
                    {
                        if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame,
                                ref continueExecution))
                        {
                            devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(response, 0x00, 0x00,
                                8,
                                DaliCommandFrame.GetTickCount());
                        }
                    }

                    break;
                case DaliCommand.DaliInpGenericCommandType.QueryInstanceStatus:
                    if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame,
                            ref continueExecution))
                    {
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                            BusCmdQueryInstanceStatus(), 0x00, 0x00, 8, DaliCommandFrame.GetTickCount());
                    }

                    break;
                case DaliCommand.DaliInpGenericCommandType.QueryEventPriority:
                    if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame,
                            ref continueExecution))
                    {
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                            BusCmdQueryEventPriority(), 0x00, 0x00, 8, DaliCommandFrame.GetTickCount());
                    }

                    break;
                case DaliCommand.DaliInpGenericCommandType.QueryInstanceEnabled:
                    // Reuses the response variable declared by the out var above, because that
                    // declaration is scoped to the whole switch block.
                    if (BusCmdQueryInstanceEnabled(out response))
                    {
                        if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame,
                                ref continueExecution))
                        {
                            devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(response, 0x00, 0x00,
                                8,
                                DaliCommandFrame.GetTickCount());
                        }
                    }

                    break;
                case DaliCommand.DaliInpGenericCommandType.QueryPrimaryInstanceGroup:
                    if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame,
                            ref continueExecution))
                    {
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                            BusCmdQueryPrimaryInstanceGroup(), 0x00, 0x00, 8, DaliCommandFrame.GetTickCount());
                    }

                    break;
                case DaliCommand.DaliInpGenericCommandType.QueryInstanceGroup1:
                    if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame,
                            ref continueExecution))
                    {
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                            BusCmdQueryInstanceGroup1(), 0x00, 0x00, 8, DaliCommandFrame.GetTickCount());
                    }

                    break;
                case DaliCommand.DaliInpGenericCommandType.QueryInstanceGroup2:
                    if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame,
                            ref continueExecution))
                    {
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                            BusCmdQueryInstanceGroup2(), 0x00, 0x00, 8, DaliCommandFrame.GetTickCount());
                    }

                    break;
                case DaliCommand.DaliInpGenericCommandType.QueryEventScheme:
                    if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame,
                            ref continueExecution))
                    {
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                            BusCmdQueryEventScheme(), 0x00, 0x00, 8, DaliCommandFrame.GetTickCount());
                    }

                    break;
                // Must precede QueryInputValueLatch, because this reply also sets the byte index
                // that the latch query answers with.
                case DaliCommand.DaliInpGenericCommandType.QueryInputValue:
                    if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame,
                            ref continueExecution))
                    {
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                            BusCmdQueryInputValue(), 0x00, 0x00, 8, DaliCommandFrame.GetTickCount());
                    }

                    break;
                case DaliCommand.DaliInpGenericCommandType.QueryInputValueLatch:
                    if (BusCmdQueryInputValueLatch(out response))
                    {
                        if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame,
                            ref continueExecution))
                        {
                            devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(response, 0x00, 0x00,
                                8,
                                DaliCommandFrame.GetTickCount());
                        }
                    }
                    break;

                case DaliCommand.DaliInpGenericCommandType.QueryEventFilter0_7:
                    if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame,
                            ref continueExecution))
                    {
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                            BusCmdQueryEventFilter0_7(), 0x00, 0x00, 8, DaliCommandFrame.GetTickCount());
                    }

                    break;
                case DaliCommand.DaliInpGenericCommandType.QueryEventFilter8_15:
                    if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame,
                            ref continueExecution))
                    {
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                            BusCmdQueryEventFilter8_15(), 0x00, 0x00, 8, DaliCommandFrame.GetTickCount());
                    }

                    break;
                case DaliCommand.DaliInpGenericCommandType.QueryEventFilter16_23:
                    if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame,
                            ref continueExecution))
                    {
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                            BusCmdQueryEventFilter16_23(), 0x00, 0x00, 8, DaliCommandFrame.GetTickCount());
                    }

                    break;

                case DaliCommand.DaliInpGenericCommandType.SetPrimaryInstanceGroupByDtr0:
                    // Not supported, no implementation!
                    break;
                case DaliCommand.DaliInpGenericCommandType.SetInstanceGroup1ByDtr0:
                    // Not supported, no implementation!
                    break;
                case DaliCommand.DaliInpGenericCommandType.SetInstanceGroup2ByDtr0:
                    // Not supported, no implementation!
                    break;
                case DaliCommand.DaliInpGenericCommandType.QueryFeatureType:
                    // Not supported, no implementation!
                    break;
                case DaliCommand.DaliInpGenericCommandType.QueryNextFeatureType:
                    // Not supported, no implementation!
                    break;
            }
        }

        #endregion

        #region Generic BusCmd Methods

        /// <summary>
        /// The three filter queries split the 24-bit filter, so 0x123456 reads back as 0x56, 0x34
        /// and 0x12.
        /// </summary>
        private byte BusCmdQueryEventFilter0_7()
        {
            return (byte)(PropObjEventFilter.Value & 0xff);
        }

        private byte BusCmdQueryEventFilter8_15()
        {
            return (byte)((PropObjEventFilter.Value >> 8) & 0xff);
        }

        private byte BusCmdQueryEventFilter16_23()
        {
            return (byte)((PropObjEventFilter.Value >> 16) & 0xff);
        }

        /// <summary>
        /// Answers only while a byte index in 0..7 is pending. The index is not advanced here, so
        /// repeated latch queries return the same byte until the next value query. At resolution 16
        /// with a latch of 0xABCD, the value query returns 0xAB and this query then returns 0xCD.
        /// </summary>
        private bool BusCmdQueryInputValueLatch(out byte response)
        {
            response = 0x00;
            if (_valueNextLatchByteIndex < 0 || _valueNextLatchByteIndex >= 8)
            {
                return false;
            }
            response = GetLatchValueByte((byte)_valueNextLatchByteIndex);
            return true;
        }

        private byte BusCmdQueryInputValue()
        {
            // Returns the most significant value byte and points the latch index at the byte below
            // it. A following latch query then returns that lower byte. At resolutions of 8 or less
            // the index becomes -1, so latch queries stay silent.
            int index = GetMostSignificantValueByteIndex();
            var r = GetLatchValueByte((byte)index);
            index--;
            _valueNextLatchByteIndex = index;
            return r;
        }

        private byte BusCmdQueryEventScheme()
        {
            return PropObjEventScheme.Value;
        }

        private byte BusCmdQueryInstanceGroup2()
        {
            return PropObjGroup2.Value;
        }

        private byte BusCmdQueryInstanceGroup1()
        {
            return PropObjGroup1.Value;
        }

        private byte BusCmdQueryPrimaryInstanceGroup()
        {
            return PropObjPrimaryGroup.Value;
        }

        /// <summary>
        /// Replies only while the instance is active; a disabled instance gives no answer.
        /// </summary>
        private bool BusCmdQueryInstanceEnabled(out byte response)
        {
            response = (byte)(_instanceActive ? 0 : 1);
            return _instanceActive;
        }

        private byte BusCmdQueryEventPriority()
        {
            return PropObjEventPriority.Value;
        }

        /// <summary>
        /// Bit 0 reports the error flag and bit 1 the active flag, so an active instance without an
        /// error answers 0x02 and a disabled one answers 0x00.
        /// </summary>
        private byte BusCmdQueryInstanceStatus()
        {
            byte r = 0x00;

            if (_instanceError)
            {
                r |= 0x01;
            }

            if (_instanceActive)
            {
                r |= 0x02;
            }

            return r;
        }

        /// <summary>
        /// Replies only when the error flag is set.
        /// </summary>
        private bool BusCmdQueryInstanceError(out byte response)
        {
            response = (byte)(_instanceError ? 0 : 1);
            return _instanceError;
        }

        private byte BusCmdQueryResolution()
        {
            return PropObjResolution.Value;
        }

        private byte BusCmdQueryInstanceType()
        {
            return InstanceType;
        }

        /// <summary>
        /// For example, DTR0=0x56, DTR1=0x34 and DTR2=0x12 give a filter of 0x123456.
        /// </summary>
        private void BusCmdSetEventFilterByDtr0Dtr1Dtr2(byte dtr0, byte dtr1, byte dtr2)
        {
            PropObjEventFilter.Value = (uint)dtr0 | ((uint)dtr1 << 8) | ((uint)dtr2 << 16);
        }

        private void BusCmdSetEventSchemeByDtr0(byte value)
        {
            PropObjEventScheme.Value = value;
        }

        private void BusCmdSetEventPriorityByDtr0(byte value)
        {
            PropObjEventPriority.Value = value;
        }

        /// <summary>
        /// Enable and disable only toggle _instanceActive; the event scheme, the filter and value
        /// handling are left unchanged.
        /// </summary>
        private void BusCmdDisableInstance()
        {
            _instanceActive = false;
        }

        private void BusCmdEnableInstance()
        {
            _instanceActive = true;
        }

        #endregion

    }
}
