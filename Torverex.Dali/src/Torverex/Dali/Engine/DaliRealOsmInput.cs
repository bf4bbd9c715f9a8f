/*
 * Simulates or mirrors one input device on a 16-bit eDALI line: a button/switch, a motion detector
 * or a light sensor, as picked by the device type given to the constructor. ExecuteInterpretation
 * receives each bus frame and routes it to one of three handlers. Generic commands answer queries
 * and set signalling timers. Special commands handle DTR and search registers and addressing.
 * Input-value frames become input signal events. OnPropertyChanged turns user setting changes into
 * bit fields of the master configuration word, each capped by the matching field of the
 * configuration features word, and marks the word Modified for writing. PeriodicUpdate repaints
 * the ARGB visualization from the last event value and from a signalling window that the input
 * handlers open.
 */
using System;
using Torverex.Base.Utils;
using Torverex.Dali.Engine.Commands;
using Torverex.Devices.Contracts.Internal;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using log4net;

namespace Torverex.Dali.Engine
{
    /// <summary>
    /// Device on an eDALI 16-bit bus with one input role: button/switch, motion detector or light
    /// sensor. It answers bus queries and addressing commands, keeps the user settings, packs them
    /// into the 16-bit master configuration word, and shows its state as an ARGB colour.
    /// </summary>
    internal class DaliRealOsmInput : DaliRealDevice
    {
        /// <summary>
        /// Each public id string names the property that the matching PropObj field registers in
        /// Properties. OnPropertyChanged and OnPropertyIsReadFromDevice compare incoming property
        /// ids against these strings, so renaming one changes which branch handles it.
        /// </summary>
        public static readonly string PropIdPlugAndPlayType = "PlugAndPlayType";
        internal DaliByteProperty PropObjPlugAndPlayType;
        public static readonly string PropIdResolution = "Resolution";
        internal DaliByteProperty PropObjResolution;
        public static readonly string PropIdEventValue = "EventValue";
        internal DaliUIntProperty PropObjEventValue;
        /// <summary>
        /// Ids and fields are not paired line by line here. The constructor ties
        /// PropObjEventValueHigh to PropIdEventValueHigh and PropObjEventValueLow to
        /// PropIdEventValueLow.
        /// </summary>
        public static readonly string PropIdEventValueHigh = "EventValueHigh";
        internal DaliByteProperty PropObjEventValueLow;
        public static readonly string PropIdEventValueLow = "EventValueLow";
        internal DaliByteProperty PropObjEventValueHigh;
        public static readonly string PropIdInputChannel0 = "InputChannel0";
        internal DaliUIntProperty PropObjInputChannel0;
        public static readonly string PropIdConfigurationFeatures = "ConfigurationFeatures";
        internal DaliIntProperty PropObjConfigurationFeatures;
        public static readonly string PropIdMasterConfiguration = "MasterConfiguration";
        internal DaliIntProperty PropObjMasterConfiguration;

        /// <summary>
        /// These properties take their ids from DaliDevicePropertyIds and hold user settings and
        /// derived readings. Their constructors give them no bus sequence of their own. The
        /// settings reach the device only through bits of the master configuration word.
        /// </summary>
        internal DaliByteProperty PropObjIsPlugAndPlay;
        internal DaliByteProperty PropObjBtnShortPress;
        internal DaliByteProperty PropObjBtnLongPress;
        internal DaliByteProperty PropObjBtnDoublePress;
        internal DaliByteProperty PropObjBtnSwitch;
        internal DaliByteProperty PropObjPirMotion;
        internal DaliByteProperty PropObjPirBlockTimeMin;
        internal DaliByteProperty PropObjPirBlockTimeMax;
        internal DaliIntProperty PropObjLsLuxCurrent;
        internal DaliIntProperty PropObjLsLuxMin;
        internal DaliIntProperty PropObjLsLuxMax;
        internal DaliByteProperty PropObjLsDelta;
        internal DaliDoubleProperty PropObjLsSendTimeMin;
        internal DaliByteProperty PropObjLsSendTimeMax;
        internal DaliByteProperty PropObjLsHighResolution;

        /// <summary>
        /// Length of the visualization blink after a real input event, in milliseconds.
        /// UpdateIdentify also uses it as the repeat interval for the identify command.
        /// </summary>
        private readonly long _notifyEventSignalingDurationLongInMs;
        /// <summary>
        /// Length of the shorter blink for input frames that raise no event, in milliseconds.
        /// </summary>
        private readonly long _notifyEventSignalingDurationShortInMs;
        /// <summary>
        /// Microsecond time when the identify command is next due. A value of 0 makes it due at the
        /// next periodic update.
        /// </summary>
        private long _nextSendIdentifyDevice;
        /// <summary>
        /// Microsecond end of the blink window. UpdateVisualization compares it with the current
        /// counter on every call.
        /// </summary>
        private long _notifyEventSignalingUntilInMicros;
        /// <summary>
        /// Signalling state in one value: 0 means enabled, Int64.MaxValue means disabled until
        /// enabled or reset, and any other value is the end time of quiescent mode.
        /// </summary>
        private long _disableSignalingUntilInMicros;
        /// <summary>
        /// Flipped on every UpdateVisualization call so the blink alternates between frames.
        /// </summary>
        private bool _notifyToggle;
        /// <summary>
        /// Held-button state kept between updates. Push value types that are in neither list in
        /// UpdateVisualization leave it unchanged.
        /// </summary>
        private bool _isPressed;
        /// <summary>
        /// Shared by all instances. It logs mismatches between the reported and the modelled input
        /// type.
        /// </summary>
        private static readonly log4net.ILog _logbook = LogManager.GetLogger(DaliLogRepositories.Ensure("Log"), "DALI");

        // ------------------------------------------------------------

        /// <summary>
        /// Constructor for the OsmInput
        /// </summary>
        /// <param name="shortAddress">short address</param>
        /// <param name="randomAddress">random address</param>
        /// <param name="lineId">line id</param>
        /// <param name="state">dali device state</param>
        /// <param name="isSimulatorDevice">check if real or simulated device created</param>
        /// <param name="deviceType">device type</param>
        public DaliRealOsmInput(byte shortAddress, uint randomAddress, Guid lineId, DaliDeviceState state,
            bool isCollisionDetected, bool isSimulatorDevice, DaliDeviceType deviceType) :
            base(DaliProtocolType.Edali16, shortAddress, randomAddress, lineId, state, isCollisionDetected,
                isSimulatorDevice, deviceType)
        {
            // The default None stays when deviceType is not one of the three input roles below.
            // The per-type switches later in the class then match no case for this device.
            OsmInputDeviceType = DaliRealOsmInputDeviceType.None;
            _nextSendIdentifyDevice = 0;
            _notifyEventSignalingUntilInMicros = 0;
            _notifyEventSignalingDurationLongInMs = 5000;
            _notifyEventSignalingDurationShortInMs = 1500;
            _notifyToggle = false;
            _isPressed = false;
            _disableSignalingUntilInMicros = 0;

            switch (deviceType)
            {
                case DaliDeviceType.OsmInputButtonSwitch:
                    OsmInputDeviceType = DaliRealOsmInputDeviceType.ButtonSwitchInput;
                    break;
                case DaliDeviceType.OsmInputMotion:
                    OsmInputDeviceType = DaliRealOsmInputDeviceType.MotionDetector;
                    break;
                case DaliDeviceType.OsmInputLightSensor:
                    OsmInputDeviceType = DaliRealOsmInputDeviceType.LightSensor;
                    break;
            }

            // The random address and version number are read with the OSM-specific sequences. The
            // random address gets the lowest update priority, so it does not hold up other reads.
            PropObjRandomAddress.GetterDaliCommandSequenceType =
                DaliCommandSequenceFactory.DaliCommandSequenceType.OsmGetRandomAddress;
            PropObjRandomAddress.Priority = DaliBaseProperty.UpdatePriority.Lowest;
            PropObjVersionNo.GetterDaliCommandSequenceType =
                DaliCommandSequenceFactory.DaliCommandSequenceType.OsmGetVersionNo;

            // The plug-and-play type has a read sequence, OsmGetPlugAndPlayType, and none for
            // writing. Its value decides which fields
            // SetDefaultMasterConfigurationByPlugAndPlayType rebuilds and is checked against the
            // modelled type in OnPropertyChanged.
            PropObjPlugAndPlayType = new DaliByteProperty(Properties, PropIdPlugAndPlayType,
                DaliBaseProperty.ValueState.Initial,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.OsmGetPlugAndPlayType,
                0,
                0,
                255,
                DaliBaseProperty.UpdatePriority.Initial);

            // Has no bus sequence. OnPropertyChanged treats any non-zero value as plug-and-play
            // mode, which keeps user settings out of the configuration word and makes a rebuild
            // set the word to 0.
            PropObjIsPlugAndPlay = new DaliByteProperty(Properties, DaliDevicePropertyIds.PropIdIsPlugAndPlay,
                DaliBaseProperty.ValueState.Initial,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                2,
                0,
                2,
                DaliBaseProperty.UpdatePriority.Initial);

            // The features word is read from the device. Its bit fields hold the per-field maximum
            // used by the configuration setters. A change to it triggers a rebuild of the
            // configuration word in OnPropertyChanged, and UpdateDeviceValuesAreInitialized waits
            // until it is confirmed.
            PropObjConfigurationFeatures = new DaliIntProperty(Properties, PropIdConfigurationFeatures,
                DaliBaseProperty.ValueState.Initial,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.OsmGetConfigurationFeatures,
                0,
                0,
                0xFFFF,
                DaliBaseProperty.UpdatePriority.Initial);

            // The configuration word is written with OsmSetMasterConfigurationId and has no read
            // sequence, so the value held here is the one that was last built locally. The setters
            // change Value and set State to Modified to queue the write.
            PropObjMasterConfiguration = new DaliIntProperty(Properties, PropIdMasterConfiguration,
                DaliBaseProperty.ValueState.Initial,
                DaliCommandSequenceFactory.DaliCommandSequenceType.OsmSetMasterConfigurationId,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                0,
                0,
                0xFFFF,
                DaliBaseProperty.UpdatePriority.Normal);

            // Status starts in WaitForConfirmation, so it is fetched with OsmGetStatus. It has
            // DoReadInOfflineMode set. Changes to it feed OnEvaluateStateChanging.
            PropObjStatus = new DaliByteProperty(Properties, DaliDevicePropertyIds.PropIdStatus,
                DaliBaseProperty.ValueState.WaitForConfirmation,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.OsmGetStatus,
                0,
                0,
                255,
                DaliBaseProperty.UpdatePriority.Lowest) { DoReadInOfflineMode = true };

            // Resolution in bits, 1 to 16, read with OsmGetMasterResolution. MaxValue,
            // SetLuxCurrent, SetLightSensorValue and UpdateVisualization all shift by it, so it
            // sets the scale of every reading.
            PropObjResolution = new DaliByteProperty(Properties, PropIdResolution,
                DaliBaseProperty.ValueState.Initial,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.OsmGetMasterResolution,
                1,
                1,
                16,
                DaliBaseProperty.UpdatePriority.Initial);

            // Last input value. Button and motion frames store their data byte here. For a light
            // sensor it holds the reading after SetLightSensorValue has shifted it down to
            // Resolution bits.
            PropObjEventValue = new DaliUIntProperty(Properties, PropIdEventValue,
                DaliBaseProperty.ValueState.Initial,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                0,
                0,
                0xFFFF,
                DaliBaseProperty.UpdatePriority.None);

            // Takes the data byte of each light sensor frame. QueryEventHigh replies with it.
            PropObjEventValueHigh = new DaliByteProperty(Properties, PropIdEventValueHigh,
                DaliBaseProperty.ValueState.WaitForConfirmation,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                0,
                0,
                255,
                DaliBaseProperty.UpdatePriority.None);

            // Read from the device with OsmGetEventLow. QueryEventLow replies with it.
            PropObjEventValueLow = new DaliByteProperty(Properties, PropIdEventValueLow,
                DaliBaseProperty.ValueState.WaitForConfirmation,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.OsmGetEventLow,
                0,
                0,
                255,
                DaliBaseProperty.UpdatePriority.None);

            // Raw 16-bit, left-aligned light reading. It is either read back from the device or
            // built from a frame's high byte. SetLightSensorValue shifts it down to the configured
            // resolution.
            PropObjInputChannel0 = new DaliUIntProperty(Properties, PropIdInputChannel0,
                DaliBaseProperty.ValueState.Initial,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.OsmGetInputChannel0,
                0,
                0,
                0xFFFF,
                DaliBaseProperty.UpdatePriority.None);

            // The four button flags take 0 or 1. They map to bits 0, 3, 6 and 7 of the
            // configuration word.
            PropObjBtnShortPress = new DaliByteProperty(Properties, DaliDevicePropertyIds.PropIdBtnShortPress,
                DaliBaseProperty.ValueState.Initial,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                1,
                0,
                1,
                DaliBaseProperty.UpdatePriority.None);

            PropObjBtnLongPress = new DaliByteProperty(Properties, DaliDevicePropertyIds.PropIdBtnLongPress,
                DaliBaseProperty.ValueState.Initial,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                1,
                0,
                1,
                DaliBaseProperty.UpdatePriority.None);

            PropObjBtnDoublePress = new DaliByteProperty(Properties, DaliDevicePropertyIds.PropIdBtnDoublePress,
                DaliBaseProperty.ValueState.Initial,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                1,
                0,
                1,
                DaliBaseProperty.UpdatePriority.None);

            PropObjBtnSwitch = new DaliByteProperty(Properties, DaliDevicePropertyIds.PropIdBtnSwitch,
                DaliBaseProperty.ValueState.Initial,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                0,
                0,
                1,
                DaliBaseProperty.UpdatePriority.None);

            // Motion flag, set to 1 by each motion input frame in ExecuteInterpretionInputValue.
            PropObjPirMotion = new DaliByteProperty(Properties, DaliDevicePropertyIds.PropIdPirMotion,
                DaliBaseProperty.ValueState.Initial,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                0,
                0,
                255,
                DaliBaseProperty.UpdatePriority.None,
                0,
                true);

            // PIR block time limits, 0 to 255. When written into the word they are capped by the
            // low and high bytes of the features word.
            PropObjPirBlockTimeMin = new DaliByteProperty(Properties, DaliDevicePropertyIds.PropIdPirBlockTimeMin,
                DaliBaseProperty.ValueState.Initial,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                0,
                0,
                255,
                DaliBaseProperty.UpdatePriority.None);

            PropObjPirBlockTimeMax = new DaliByteProperty(Properties, DaliDevicePropertyIds.PropIdPirBlockTimeMax,
                DaliBaseProperty.ValueState.Initial,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                0,
                0,
                255,
                DaliBaseProperty.UpdatePriority.None);

            // Computed lux value. SetLuxCurrent writes it after each light reading. It is set to 0
            // when LuxMin is not below LuxMax.
            PropObjLsLuxCurrent = new DaliIntProperty(Properties, DaliDevicePropertyIds.PropIdLsLuxCurrent,
                DaliBaseProperty.ValueState.Initial,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                0,
                0,
                Int32.MaxValue,
                DaliBaseProperty.UpdatePriority.None,
                0,
                true);

            // LuxMin and LuxMax are the ends of the linear lux scale used by SetLuxCurrent. LuxMax
            // starts at 800 with a lower limit of 1.
            PropObjLsLuxMin = new DaliIntProperty(Properties, DaliDevicePropertyIds.PropIdLsLuxMin,
                DaliBaseProperty.ValueState.Initial,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                0,
                0,
                Int32.MaxValue,
                DaliBaseProperty.UpdatePriority.None);

            PropObjLsLuxMax = new DaliIntProperty(Properties, DaliDevicePropertyIds.PropIdLsLuxMax,
                DaliBaseProperty.ValueState.Initial,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                800,
                1,
                Int32.MaxValue,
                DaliBaseProperty.UpdatePriority.None);

            // The range 3 to 24 in steps of 3 maps to the 3-bit delta field.
            PropObjLsDelta = new DaliByteProperty(Properties, DaliDevicePropertyIds.PropIdLsDelta,
                DaliBaseProperty.ValueState.Initial,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                0,
                3,
                24,
                DaliBaseProperty.UpdatePriority.None);

            // Step 0.25 up to 15.75 matches the 6-bit send time min field.
            PropObjLsSendTimeMin = new DaliDoubleProperty(Properties, DaliDevicePropertyIds.PropIdLsSendTimeMin,
                DaliBaseProperty.ValueState.Initial,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                0,
                0,
                15.75,
                DaliBaseProperty.UpdatePriority.None,
                0,
                false,
                255,
                null,
                0.00001);

            // The upper limit 155 is 31 steps of 5, the most that the 5-bit send time max field in
            // bits 9 to 13 can hold.
            PropObjLsSendTimeMax = new DaliByteProperty(Properties, DaliDevicePropertyIds.PropIdLsSendTimeMax,
                DaliBaseProperty.ValueState.Initial,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                0,
                0,
                155,
                DaliBaseProperty.UpdatePriority.None);

            // A non-zero value, together with a resolution above 8, makes light frames trigger a
            // read-back of the full 16-bit channel value instead of using the frame's byte alone.
            PropObjLsHighResolution = new DaliByteProperty(Properties, DaliDevicePropertyIds.PropIdLsHighResolution,
                DaliBaseProperty.ValueState.Initial,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                0,
                0,
                1,
                DaliBaseProperty.UpdatePriority.None);

            // These are the cell positions of the GTIN, firmware and id values within the device's
            // memory reply. Changing them moves where those values are read from.
            PropObjGtin.CellIndex = 3;
            PropObjGtin.CellCount = 6;
            PropObjFirmwareMajor.CellIndex = 9;
            PropObjFirmwareMajor.CellCount = 1;
            PropObjFirmwareMinor.CellIndex = 10;
            PropObjFirmwareMinor.CellCount = 1;
            PropObjId.CellIndex = 11;
            PropObjId.CellCount = 4;

            // A simulated device reports its modelled type as its plug-and-play type.
            if (isSimulatorDevice) PropObjPlugAndPlayType.Value = (byte) OsmInputDeviceType;
        }

        // ------------------------------------------------------------

        public uint MinValue
        {
            // Lower end of the reading range. Each input signal event carries it together with
            // MaxValue.
            get { return 0; }
        }

        /// <summary>
        /// Example: resolution 8 gives (1 &lt;&lt; 8) - 1 = 255, and resolution 16 gives 65535.
        /// </summary>
        public uint MaxValue
        {
            // Largest value at the configured resolution. Resolution is limited to 1 to 16, so
            // this runs from 1 to 65535.
            get { return (uint) ((1 << PropObjResolution.Value) - 1); }
        }

        /// <summary>
        /// Set once in the constructor from the device type. Every per-type switch in the class
        /// uses it, except the configuration rebuild, which uses the device-reported plug-and-play
        /// type.
        /// </summary>
        internal DaliRealOsmInputDeviceType OsmInputDeviceType { get; }

        /// <summary>
        /// Returns whether this device claims the frame. resetDeviceType is not touched here.
        /// </summary>
        public override bool ExecuteInterpretation(DaliCommandInterpretation interpretation, DaliRealDevices devices,
            ref bool resetDeviceType)
        {
            // Starts as true, so any command set type other than the three listed is reported as
            // claimed without action.
            var commandIsClaimed = true;

            switch (interpretation.CommandSetType)
            {
                case DaliCommandInterpretation.DaliCommandSetType.OsmGenericCommand:
                    commandIsClaimed = ExecuteInterpretationGenericCommands(interpretation, devices);
                    break;
                case DaliCommandInterpretation.DaliCommandSetType.OsmSpecialCommand:
                    commandIsClaimed = ExecuteInterpretionSpecialCommands(interpretation, devices);
                    break;
                case DaliCommandInterpretation.DaliCommandSetType.OsmInputValue:
                    commandIsClaimed = ExecuteInterpretionInputValue(interpretation, devices);
                    break;
            }

            return commandIsClaimed;
        }

        /// <summary>
        /// Called repeatedly by the line. Each call flips the blink toggle, so the blink rate
        /// follows the call rate.
        /// </summary>
        public override void PeriodicUpdate(DaliRealDevices devices)
        {
            UpdateVisualization();
            UpdateIdentify(devices);
        }

        /// <summary>
        /// Ending identify sends a Terminate on real lines so the device stops its identify state.
        /// </summary>
        public override void OnIsIdentifyChange(bool isIdentify)
        {
            // Only the end of identify sends something here. While identify is on, UpdateIdentify
            // sends the repeated identify commands.
            if (!isIdentify)
                if (Parent?.LineEngine != null && !Parent.LineEngine.IsSimulator)
                {
                    // The Terminate goes out as a direct sequence with a fresh transaction id from
                    // the line engine.
                    var sequence = new DaliCommandSequence(null, Parent.LineEngine.NextSequenceTransactionId, null);
                    sequence.Add(new Commands.OsmInput.OsmTerminate());
                    Parent.LineEngine.CommandProcessor.AddDirectCommandSequence(sequence);
                }
        }

        /// <summary>
        /// Clamps values above 255 instead of wrapping them.
        /// </summary>
        public static byte LimitBy0To255(uint value)
        {
            // Example: 300 gives 255 and 200 gives 200. UpdateVisualization uses it for the grey
            // level, where readings above full scale can exceed 254.
            if (value > 255)
                return 255;
            return (byte) value;
        }

        public override void OnPropertyIsReadFromDevice(DaliBaseProperty property)
        {
            // The base class handles the read first. A null property then ends the call.
            base.OnPropertyIsReadFromDevice(property);

            if (property == null)
                return;

            // Only a confirmed read of the input channel leads to a new light value. This finishes
            // the high-resolution path that ExecuteInterpretionInputValue starts by queuing the
            // read.
            if (property.Id == PropIdInputChannel0)
                if (property.State == DaliBaseProperty.ValueState.Confirmed)
                    SetLightSensorValue();
        }

        /// <summary>
        /// A device with a configuration is given plug-and-play value 2.
        /// </summary>
        public override void OnHasConfigChanged(bool newHasConfig)
        {
            // Losing the configuration leaves the plug-and-play value as it is.
            if (newHasConfig)
            {
                PropObjIsPlugAndPlay.Value = 2;
            }
        }

        /// <summary>
        /// Checks the property event in order: status, reported plug-and-play type, plug-and-play
        /// switch, features word, then user settings. Each of the last four can rebuild or change
        /// the master configuration word.
        /// </summary>
        public override void OnPropertyChanged(DaliDevicePropertyEventArgs e)
        {
            // Events addressed to another protocol type or short address stop here, before the
            // base class sees them.
            if (!DoAddressMatch(e.ProtocolType, e.ShortAddress))
                return;

            base.OnPropertyChanged(e);

            // Status changes drive the state evaluation.
            if (e.PropertyId == DaliDevicePropertyIds.PropIdStatus)
            {
                OnEvaluateStateChanging(e.EventType);
            }
            else if (e.PropertyId == PropIdPlugAndPlayType &&
                     e.EventType == DaliDevicePropertyEventArgs.PropertyEventType.ValueIsSetByDevice)
            {
                // The device-reported type is compared with the type this object was built for. A
                // mismatch is only logged, and OsmInputDeviceType stays as constructed.
                var value = (byte) e.Value;

                switch (value)
                {
                    case (byte) DaliRealOsmInputDeviceType.ButtonSwitchInput:
                        if (OsmInputDeviceType != DaliRealOsmInputDeviceType.ButtonSwitchInput)
                        {
                            _logbook.Error("The current " + "'ButtonSwitchInput' DeviceType do not match to Model DeviceType '" +
                                            OsmInputDeviceType.ToString() + "' ShortAddress:#" + ShortAddress +
                                            " at Line:'" + GetLineEngineDisplayName() + "'");
                        }

                        break;
                    case (byte) DaliRealOsmInputDeviceType.MotionDetector:
                        if (OsmInputDeviceType != DaliRealOsmInputDeviceType.MotionDetector)
                        {
                            _logbook.Error("The current " + "'MotionDetector' DeviceType do not match to Model DeviceType '" +
                                            OsmInputDeviceType.ToString() + "' ShortAddress:#" + ShortAddress +
                                            " at Line:'" + GetLineEngineDisplayName() + "'");
                        }

                        break;
                    case (byte) DaliRealOsmInputDeviceType.LightSensor:
                        if (OsmInputDeviceType != DaliRealOsmInputDeviceType.LightSensor)
                        {
                            _logbook.Error("The current " + "'LightSensor' DeviceType do not match to Model DeviceType '" +
                                            OsmInputDeviceType.ToString() + "' ShortAddress:#" + ShortAddress +
                                            " at Line:'" + GetLineEngineDisplayName() + "'");
                        }
                        break;
                    default:
                        _logbook.Error("Not supported Input DeviceType:" + value + " ShortAddress:#" +
                                        ShortAddress + " at Line:'" + GetLineEngineDisplayName() + "'");
                        break;
                }

                // Setting the features word back to Initial makes it count as not yet read.
                // UpdateDeviceValuesAreInitialized then waits for a new confirmed value, and that
                // change in turn rebuilds the configuration word.
                PropObjConfigurationFeatures.State = DaliBaseProperty.ValueState.Initial;
            }
            else if (e.PropertyId == DaliDevicePropertyIds.PropIdIsPlugAndPlay)
            {
                // Only changes made by the user count here, given as a bool or a byte.
                // Convert.ToByte turns true into 1, so any true or non-zero byte switches
                // plug-and-play on.
                if ((e.ValueType == DaliDevicePropertyEventArgs.PropertyValueType.BoolValue || e.Value is byte) &&
                    e.EventType ==
                    DaliDevicePropertyEventArgs.PropertyEventType.ValueIsSetByUser)
                {
                    // Passes the device-reported plug-and-play type, not OsmInputDeviceType, so
                    // the rebuild follows what the device says it is.
                    var isPlugAndPlayType = Convert.ToByte(e.Value) != 0;

                    SetDefaultMasterConfigurationByPlugAndPlayType(
                        (DaliRealOsmInputDeviceType) PropObjPlugAndPlayType.Value, isPlugAndPlayType);
                }
            }
            else if (e.PropertyId == PropIdConfigurationFeatures)
            {
                // A new features word changes the field limits, so the whole word is rebuilt
                // against them. An exception during the rebuild is caught so that event handling
                // finishes.
                try
                {
                    SetDefaultMasterConfigurationByPlugAndPlayType(
                        (DaliRealOsmInputDeviceType)PropObjPlugAndPlayType.Value, PropObjIsPlugAndPlay.Value != 0);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                // In plug-and-play mode user settings are not copied into the configuration word.
                if (PropObjIsPlugAndPlay.Value != 0) return;

                // User settings are matched by the modelled type. The analogue, encoder and buzzer
                // types take no settings into the word.
                switch (OsmInputDeviceType)
                {
                    case DaliRealOsmInputDeviceType.ManualAnalogInput:
                        break;
                    case DaliRealOsmInputDeviceType.Encoder:
                        break;
                    case DaliRealOsmInputDeviceType.Buzzer:
                        break;
                    case DaliRealOsmInputDeviceType.ButtonSwitchInput:
                        // Each setting change calls its setter with forceUpdate true, so every
                        // change queues its own write of the configuration word.
                        if (e.PropertyId == DaliDevicePropertyIds.PropIdBtnShortPress)
                            SetMasterConfigurationBtnShortPress(Convert.ToByte(e.Value), true);
                        else if (e.PropertyId == DaliDevicePropertyIds.PropIdBtnLongPress)
                            SetMasterConfigurationBtnLongPress(Convert.ToByte(e.Value), true);
                        else if (e.PropertyId == DaliDevicePropertyIds.PropIdBtnDoublePress)
                            SetMasterConfigurationBtnDoublePress(Convert.ToByte(e.Value), true);
                        else if (e.PropertyId == DaliDevicePropertyIds.PropIdBtnSwitch)
                            SetMasterConfigurationBtnSwitch(Convert.ToByte(e.Value), true);
                        break;
                    case DaliRealOsmInputDeviceType.MotionDetector:
                        if (e.PropertyId == DaliDevicePropertyIds.PropIdPirBlockTimeMin)
                            SetMasterConfigurationPirBlockTimeMin(Convert.ToByte(e.Value), true);
                        else if (e.PropertyId == DaliDevicePropertyIds.PropIdPirBlockTimeMax)
                            SetMasterConfigurationPirBlockTimeMax(Convert.ToByte(e.Value), true);
                        break;
                    case DaliRealOsmInputDeviceType.LightSensor:

                        if (e.PropertyId == DaliDevicePropertyIds.PropIdLsDelta)
                            SetMasterConfigurationLsDelta(Convert.ToByte(e.Value), true);
                        else if (e.PropertyId == DaliDevicePropertyIds.PropIdLsSendTimeMin)
                            SetMasterConfigurationLsSendTimeMin(Convert.ToDouble(e.Value), true);
                        else if (e.PropertyId == DaliDevicePropertyIds.PropIdLsSendTimeMax)
                            SetMasterConfigurationLsSendTimeMax(Convert.ToByte(e.Value), true);

                        break;
                }
            }
        }

        /// <summary>
        /// Negative values become 0.
        /// </summary>
        public static uint IntToUint(int value)
        {
            // Example: -5 gives 0 and 42 gives 42.
            if (value < 0)
                return 0;

            return Convert.ToUInt32(value);
        }

        /// <summary>
        /// Values above Int32.MaxValue are clamped to it.
        /// </summary>
        public static int UintToInt(uint value)
        {
            // Example: 3000000000 gives Int32.MaxValue, and 100 gives 100.
            if (value <= Int32.MaxValue)
                return Convert.ToInt32(value);

            return Int32.MaxValue;
        }

        // ------------------------------------------------------------

        protected byte BusCmdQueryContentDtr0()
        {
            // The three DTR query helpers return the registers filled by the Dtr0, Dtr1 and Dtr2
            // special commands.
            return VarDtr0;
        }

        protected byte BusCmdQueryContentDtr1()
        {
            return VarDtr1;
        }

        protected byte BusCmdQueryContentDtr2()
        {
            return VarDtr2;
        }

        /// <summary>
        /// Replies with the status value held locally, which is refreshed by OsmGetStatus reads.
        /// </summary>
        protected byte BusCmdQueryStatus()
        {
            return PropObjStatus.Value;
        }

        protected byte BusCmdQueryPlugAndPlayType()
        {
            return PropObjPlugAndPlayType.Value;
        }

        /// <summary>
        /// The three random address bytes come from the base device and are returned one per query.
        /// </summary>
        protected byte BusCmdQueryRandomAddressH()
        {
            return VarRandomAddressH;
        }
        
        protected byte BusCmdQueryRandomAddressM()
        {
            return VarRandomAddressM;
        }

        protected byte BusCmdQueryRandomAddressL()
        {
            return VarRandomAddressL;
        }

        protected void BusCmdSetShortAddress(byte shortAddress)
        {
            // Starts at 0. If the decode fails, the short address is left unchanged.
            byte addressfromQueryShortAddress = 0;

            // Only a simulated device takes a new short address from a bus command. The
            // query-format byte is decoded first and ignored if invalid.
            if (IsSimulatorDevice &&
                DaliCommand.ExtractBallastShortAddressFromQueryResult(shortAddress, ref addressfromQueryShortAddress))
                PropObjShortAddress.Value = addressfromQueryShortAddress;
        }

        // ------------------------------------------------------------

        internal override void ResetEnabledDeviceType()
        {
            // Nothing to do
        }

        /// <summary>
        /// Moves initialization forward only from Initializing or BasicInitializationIsDone. The
        /// other states are left as they are, so a failed or finished state stays.
        /// </summary>
        internal override void UpdateDeviceValuesAreInitialized()
        {
            switch ((ValuesInitializationState) PropObjValuesInitialized.Value)
            {
                case ValuesInitializationState.None:
                    break;

                case ValuesInitializationState.Initializing:
                case ValuesInitializationState.BasicInitializationIsDone:

                    // Full initialization needs both a configuration and a confirmed features
                    // word, because the field limits come from that word.
                    if (HasConfig && PropObjConfigurationFeatures.State == DaliBaseProperty.ValueState.Confirmed)
                    {
                        PropObjValuesInitialized.SetValue((byte) ValuesInitializationState.CompleteInitializationIsDone,
                            DaliBaseProperty.ValueState.Confirmed, false, Guid.Empty);
                    }

                    break;

                case ValuesInitializationState.CompleteInitializationIsDone:
                    break;

                case ValuesInitializationState.InitializationFailed:
                    break;
            }
        }

        /// <summary>
        /// Adds nothing to the base class reload marking.
        /// </summary>
        internal override void MarkPropertiesForReload()
        {
            base.MarkPropertiesForReload();
        }

        /// <summary>
        /// Status is always read again. The random address is read again only during
        /// auto-addressing.
        /// </summary>
        internal override void PrepareReadStateProperty(long refreshIntervalInSeconds, bool isAutoAddressing)
        {
            // Setting WaitForConfirmation queues the status for reading again.
            PropObjStatus.State = DaliBaseProperty.ValueState.WaitForConfirmation;
            if (isAutoAddressing)
            {
                PropObjRandomAddress.State = DaliBaseProperty.ValueState.WaitForConfirmation;
            }
            RefreshNextStatusCheckTime(refreshIntervalInSeconds);
        }

        private void SetMasterConfigurationBtnShortPress(byte value, bool forceUpdate)
        {
            // Any non-zero byte sets the flag and 0 clears it. The long press, double press and
            // switch setters work the same way on bits 3, 6 and 7.
            SetMasterConfigurationBit(0, value != 0, forceUpdate);
        }

        private void SetMasterConfigurationBtnLongPress(byte value, bool forceUpdate)
        {
            SetMasterConfigurationBit(3, value != 0, forceUpdate);
        }

        private void SetMasterConfigurationBtnDoublePress(byte value, bool forceUpdate)
        {
            SetMasterConfigurationBit(6, value != 0, forceUpdate);
        }

        private void SetMasterConfigurationBtnSwitch(byte value, bool forceUpdate)
        {
            SetMasterConfigurationBit(7, value != 0, forceUpdate);
        }

        private void SetMasterConfigurationPirBlockTimeMin(byte value, bool forceUpdate)
        {
            var configValue = PropObjMasterConfiguration.Value;
            // For a motion detector the low byte of the features word is the limit for block time
            // min, and the same low byte of the configuration word holds its value. The high byte
            // holds block time max.
            var maxValue = PropObjConfigurationFeatures.Value & 0x00FF;

            // A features byte of 0 leaves the word untouched, even with forceUpdate true. Example:
            // features 0x1E3C gives a limit of 0x3C = 60, so a value of 100 is stored as 60.
            if (maxValue > 0)
            {
                if (value > maxValue) value = (byte)maxValue;

                // Only the low byte is replaced, so block time max in the high byte is kept.
                configValue = value | (configValue & 0xFF00);
                PropObjMasterConfiguration.Value = configValue;

                if (forceUpdate) PropObjMasterConfiguration.State = DaliBaseProperty.ValueState.Modified;
            }
        }

        private void SetMasterConfigurationPirBlockTimeMax(byte value, bool forceUpdate)
        {
            var configValue = PropObjMasterConfiguration.Value;
            // Example: features 0x1E3C gives a limit of 0x1E = 30 for block time max.
            var maxValue = (PropObjConfigurationFeatures.Value & 0xFF00) >> 8;

            if (maxValue > 0)
            {
                if (value > maxValue) value = (byte)maxValue;

                // Only the high byte is replaced. Example: value 20 with config 0x0005 gives
                // 0x1405.
                configValue = (value << 8) | (configValue & 0x00FF);
                PropObjMasterConfiguration.Value = configValue;

                if (forceUpdate) PropObjMasterConfiguration.State = DaliBaseProperty.ValueState.Modified;
            }
        }

        private void SetMasterConfigurationLsDelta(byte value, bool forceUpdate)
        {
            // Delta runs in steps of 3 from a minimum of 3, so 3 maps to 0 and 24 maps to 7.
            // Example: 12 / 3 - 1 = 3. A value below 3 gives -1, which is raised to 0. The result
            // is clamped to 7 so it fits in bits 0 to 2.
            var newValue = (value / 3) - 1;
            if (newValue < 0) newValue = 0;
            if (newValue > 7) newValue = 7;
            var configValue = PropObjMasterConfiguration.Value;
            // The features word caps delta in its bits 0 to 2. Example: features 0x0005 gives a
            // cap of 5, so a delta of 24, field 7, is stored as 5.
            var maxValue = PropObjConfigurationFeatures.Value & 0x0007;

            if (maxValue > 0)
            {
                if (newValue > maxValue) newValue = (byte)maxValue;

                // The mask 0xFFF8 keeps bits 3 to 15, so both send time fields survive a delta
                // change.
                configValue = (newValue & 0x0007) | (configValue & 0xFFF8);
                PropObjMasterConfiguration.Value = configValue;

                if (forceUpdate) PropObjMasterConfiguration.State = DaliBaseProperty.ValueState.Modified;
            }
        }

        private void SetMasterConfigurationLsSendTimeMin(double value, bool forceUpdate)
        {
            // Send time min uses steps of 0.25, so 15.75 / 0.25 = 63, the 6-bit maximum. Example:
            // 2.5 becomes 10, which is stored in bits 3 to 8 as 10 << 3 = 80.
            int newValue = (int)(value / 0.25);
            // Example: 20.0 gives 80, which is clamped to 63, the same field as 15.75.
            if (newValue > 63) newValue = 63;
            var configValue = PropObjMasterConfiguration.Value;
            // The features word holds the device's own maximum for each field, at the same bit
            // positions as the configuration word. A maximum of zero is taken to mean the field is
            // not offered, and the setter then leaves the word unchanged.
            var maxValue = (PropObjConfigurationFeatures.Value >> 3) & 0x003F;

            // Example: with 40 in features bits 3 to 8, a value of 2.5 (field 10) is stored
            // unchanged, and 12.0 (field 48) is capped to 40.
            if (maxValue > 0)
            {
                if (newValue > maxValue) newValue = (byte)maxValue;

                // The mask 0xFE07 keeps bits 0 to 2 and 9 to 15, so only the send time min field
                // (bits 3 to 8) is replaced.
                configValue = (newValue << 3) | (configValue & 0xFE07);
                PropObjMasterConfiguration.Value = configValue;

                if (forceUpdate) PropObjMasterConfiguration.State = DaliBaseProperty.ValueState.Modified;
            }
        }

        private void SetMasterConfigurationLsSendTimeMax(byte value, bool forceUpdate)
        {
            // Send time max uses steps of 5 in a 5-bit field, so 155 / 5 = 31, the largest value
            // that fits. Example: 60 becomes 12, stored as 12 << 9 = 0x1800.
            int newValue = value / 5;
            if (newValue > 31) newValue = 31;
            var configValue = PropObjMasterConfiguration.Value;
            // The features word's bits 9 to 13 cap send time max.
            var maxValue = (PropObjConfigurationFeatures.Value >> 9) & 0x001F;

            if (maxValue > 0)
            {
                // Example: a cap of 10 turns a value of 155, field 31, into field 10, which is 50
                // in the setting's own units.
                if (newValue > maxValue) newValue = (byte)maxValue;

                // The mask 0x01FF keeps bits 0 to 8, which hold the delta and send time min
                // fields.
                configValue = ((int)newValue << 9) | (configValue & 0x01FF);
                PropObjMasterConfiguration.Value = configValue;

                if (forceUpdate) PropObjMasterConfiguration.State = DaliBaseProperty.ValueState.Modified;
            }
        }

        /// <summary>
        /// Sets or clears one flag in the configuration word. The button flags sit at bits 0, 3, 6
        /// and 7, and have no feature limit check. forceUpdate marks the word Modified so it gets
        /// written to the device.
        /// </summary>
        private void SetMasterConfigurationBit(int bitPosition, bool value, bool forceUpdate)
        {
            var configValue = PropObjMasterConfiguration.Value;

            // The other bits are left as they are. There is no features check, so button flags are
            // written whatever the features word holds.
            configValue = DaliCommand.SetBit(configValue, bitPosition, value);
            PropObjMasterConfiguration.Value = configValue;

            if (forceUpdate) PropObjMasterConfiguration.State = DaliBaseProperty.ValueState.Modified;
        }

        /// <summary>
        /// Scales the sensor value linearly into the LuxMin to LuxMax range. Example: min 0, max
        /// 800, resolution 10 and sensor 512 give 800 * 512 / 1024 = 400. If min is not below max,
        /// the lux value is forced to 0 so the range is never zero or negative.
        /// </summary>
        private void SetLuxCurrent(int sensorValue)
        {
            if (PropObjLsLuxMin.Value >= PropObjLsLuxMax.Value)
            {
                PropObjLsLuxCurrent.Value = 0;
                return;
            }

            // Full scale is taken as 2^Resolution, not 2^Resolution - 1, so the top reading maps
            // just below LuxMax.
            double maxValue = 1 << PropObjResolution.Value;
            // The result is cast to int, so fractions are dropped. Example: min 100, max 900,
            // resolution 8 and sensor 255 give 800 * 255 / 256 + 100 = 896.875, stored as 896.
            double luxRange = PropObjLsLuxMax.Value - PropObjLsLuxMin.Value;
            double valueRatio = sensorValue / maxValue;

            PropObjLsLuxCurrent.SetValue((int)((luxRange * valueRatio) + PropObjLsLuxMin.Value), DaliBaseProperty.ValueState.Confirmed, false, Guid.Empty);
        }

        /// <summary>
        /// While identifying, the identify command is sent again every 5 seconds, never on a
        /// simulator line.
        /// </summary>
        private void UpdateIdentify(DaliRealDevices devices)
        {
            // Returns at once when the line engine is missing, so no identify timer runs.
            if (devices?.LineEngine == null)
                return;

            // A timer value of 0, after construction or a reset, makes the first identify go out
            // on the next periodic update.
            if (IsIdentifying && _nextSendIdentifyDevice < HighResolutionCounter.Microseconds)
            {
                if (Parent?.LineEngine != null && !Parent.LineEngine.IsSimulator)
                    Parent.LineEngine.SendSingleOsmInputIdentify(ShortAddress);

                // The timer moves on by 5000 ms even on a simulator line, where nothing is sent.
                _nextSendIdentifyDevice = DaliCommand.AddMilliSecondsToMicros(HighResolutionCounter.Microseconds,
                    _notifyEventSignalingDurationLongInMs);
            }
        }

        /// <summary>
        /// Called on every periodic update. The toggle makes the blue flash blink while the
        /// signalling window is open. Alpha 0xFF marks the blue flash and 0xFE the normal display.
        /// The property is written only when the colour changes, so unchanged frames raise no
        /// notification.
        /// </summary>
        private void UpdateVisualization()
        {
            // Stays 0 for a device type with no case below, and that 0 is then stored as the
            // visualization.
            uint argbvalue = 0;
            byte blue = 0;
            // The toggle flips before the test, so inside the blink window only every second call
            // shows the blink value.
            _notifyToggle = !_notifyToggle;
            if (_notifyToggle && _notifyEventSignalingUntilInMicros > HighResolutionCounter.Microseconds)
            {
                blue = 0xFF;
            }

            switch (OsmInputDeviceType)
            {
                case DaliRealOsmInputDeviceType.ButtonSwitchInput:
                    // The held state follows the last push value. Short, timed, switch and plain
                    // press values clear it, and continuous send or long press set it.
                    var pushValueType =
                        DaliOsmInputSignalEventArgs.UIntToPushValueType(PropObjEventValue.Value);
                    switch (pushValueType)
                    {
                        case DaliOsmInputSignalEventArgs.PushValueType.ShortPress:
                        case DaliOsmInputSignalEventArgs.PushValueType.TimedPress:
                        case DaliOsmInputSignalEventArgs.PushValueType.Switch_ON:
                        case DaliOsmInputSignalEventArgs.PushValueType.Switch_OFF:
                        case DaliOsmInputSignalEventArgs.PushValueType.Pressed:
                            _isPressed = false;
                            break;

                        case DaliOsmInputSignalEventArgs.PushValueType.PressedContinuousSend:
                        case DaliOsmInputSignalEventArgs.PushValueType.LongPress:
                            _isPressed = true;
                            break;
                    }

                    // Red shows a held button, from continuous send or long press, and is
                    // suppressed during a blue flash.
                    var r = (byte)((blue > 0) ? 0x00 : (_isPressed ? 0xFF : 0x00));
                    // The blink value goes in the second argument and the held value in the third.
                    // Alpha 0xFF is used only for a blink frame.
                    argbvalue = DaliGeneric.ArgbToUInt((blue >= 0xFF) ? (byte)0xFF : (byte)0xFE, blue, r, (byte)0x00);
                    break;
                case DaliRealOsmInputDeviceType.MotionDetector:
                    // A motion detector shows only the blink. Between blinks it is all zero with
                    // alpha 0xFE, and the motion flag does not change the colour.
                    argbvalue = DaliGeneric.ArgbToUInt((blue >= 0xFF) ? (byte)0xFF : (byte)0xFE, blue, (byte)0x00, (byte)0x00);
                    break;
                case DaliRealOsmInputDeviceType.LightSensor:
                    // Computed as unsigned, so resolution 16 gives 65536 without a sign problem.
                    var maxValue = (1u << PropObjResolution.Value);
                    // The event value is scaled to grey 0 to 254. Example: resolution 8 and value
                    // 128 give 128 * 254 / 256 = 127. The limit to 255 catches values above full
                    // scale.
                    var grey = LimitBy0To255((PropObjEventValue.Value * 254) / maxValue);
                    // During a blink frame the blink replaces the grey level, and between blinks
                    // the grey level fills three channels.
                    argbvalue = (blue > 0)
                        ? DaliGeneric.ArgbToUInt(0xFF, blue, (byte)0x00, (byte)0x00)
                        : DaliGeneric.ArgbToUInt(0xFE, grey, grey, grey);
                    break;
            }

            // Both Value and State are written only on a change, so a steady display raises no
            // updates.
            if (PropObjArgbVisualization.Value != argbvalue)
            {
                PropObjArgbVisualization.Value = argbvalue;
                PropObjArgbVisualization.State = DaliBaseProperty.ValueState.Confirmed;
            }
        }

        // ------------------------------------------------------------

        private bool ExecuteInterpretationGenericCommands(DaliCommandInterpretation interpretation,
            DaliRealDevices devices)
        {
            // Starts as true. Every generic command is claimed, including the many listed with no
            // action, unless a collision check clears the flag.
            var commandIsClaimed = true;

            switch ((DaliCommand.DaliOsmGenericCommandType) interpretation.Command)
            {
                case DaliCommand.DaliOsmGenericCommandType.ChangeAddress:
                    break;

                case DaliCommand.DaliOsmGenericCommandType.IdentifyDevices:
                    break;

                case DaliCommand.DaliOsmGenericCommandType.IdentifySelectedDevice:
                    break;

                case DaliCommand.DaliOsmGenericCommandType.DeliveryReset:
                    break;

                case DaliCommand.DaliOsmGenericCommandType.SecureInputCalibrationValue0:
                    break;

                case DaliCommand.DaliOsmGenericCommandType.SecureInputCalibrationValue1:
                    break;

                case DaliCommand.DaliOsmGenericCommandType.SecureInputCalibrationValue2:
                    break;

                case DaliCommand.DaliOsmGenericCommandType.SecureInputCalibrationValue3:
                    break;

                case DaliCommand.DaliOsmGenericCommandType.SecureInputCalibrationValue4:
                    break;

                case DaliCommand.DaliOsmGenericCommandType.SecureInputCalibrationValue5:
                    break;

                case DaliCommand.DaliOsmGenericCommandType.EnableWriteMemory:
                    break;

                case DaliCommand.DaliOsmGenericCommandType.OutputValue0:
                    break;

                case DaliCommand.DaliOsmGenericCommandType.OutputValue1:
                    break;

                case DaliCommand.DaliOsmGenericCommandType.OutputValue2:
                    break;

                case DaliCommand.DaliOsmGenericCommandType.OutputValue3:
                    break;

                case DaliCommand.DaliOsmGenericCommandType.OutputValue4:
                    break;

                case DaliCommand.DaliOsmGenericCommandType.OutputValue5:
                    break;

                case DaliCommand.DaliOsmGenericCommandType.OutputValue6:
                    break;

                case DaliCommand.DaliOsmGenericCommandType.OutputValue7:
                    break;

                case DaliCommand.DaliOsmGenericCommandType.OutputValue8:
                    break;

                case DaliCommand.DaliOsmGenericCommandType.OutputValue9:
                    break;

                case DaliCommand.DaliOsmGenericCommandType.OutputValue10:
                    break;

                case DaliCommand.DaliOsmGenericCommandType.OutputValue11:
                    break;

                case DaliCommand.DaliOsmGenericCommandType.OutputValue12:
                    break;

                case DaliCommand.DaliOsmGenericCommandType.OutputValue13:
                    break;

                case DaliCommand.DaliOsmGenericCommandType.OutputValue14:
                    break;

                case DaliCommand.DaliOsmGenericCommandType.OutputValue15:
                    break;

                case DaliCommand.DaliOsmGenericCommandType.QueryDeviceError:
                    break;

                case DaliCommand.DaliOsmGenericCommandType.QueryInputValue:
                    break;

                case DaliCommand.DaliOsmGenericCommandType.QueryInTheLoop:
                    break;

                case DaliCommand.DaliOsmGenericCommandType.QueryChannelSize:
                    break;

                case DaliCommand.DaliOsmGenericCommandType.QueryMasterResolution:
                    break;

                case DaliCommand.DaliOsmGenericCommandType.ReadMemoryLocation:
                    break;

                case DaliCommand.DaliOsmGenericCommandType.Reset:
                    // A reset clears only the signalling and identify timers. Addresses and stored
                    // settings stay.
                    BusCmdReset();
                    break;

                case DaliCommand.DaliOsmGenericCommandType.EnableSignal:
                    // Clearing the end time switches signalling on and also ends any quiescent
                    // mode.
                    _disableSignalingUntilInMicros = 0;
                    break;

                case DaliCommand.DaliOsmGenericCommandType.DisableSignal:
                    // Int64.MaxValue keeps signalling disabled until it is enabled again or reset.
                    _disableSignalingUntilInMicros = Int64.MaxValue;
                    break;

                case DaliCommand.DaliOsmGenericCommandType.StartQuiescentMode:
                    // Quiescent mode lasts one minute from now.
                    _disableSignalingUntilInMicros =
                        TimeUtils.AddMinutesToMicros(HighResolutionCounter.Microseconds, 1);
                    break;

                case DaliCommand.DaliOsmGenericCommandType.StopQuiescentMode:
                    _disableSignalingUntilInMicros = 0;
                    break;

                // Brightness and the other commands with an empty case are claimed without any
                // reply.
                case DaliCommand.DaliOsmGenericCommandType.StoreBrightnessValue:
                    break;

                case DaliCommand.DaliOsmGenericCommandType.StoreDtrAsShortAddress:
                    // Address-changing commands take effect only when received twice in a row.
                    if (interpretation.IsSentTwice)
                        BusCmdSetShortAddress(VarDtr0);
                    break;

                // Each query follows the same pattern. CheckResponseFrameForCollision gets the
                // pending response frame and may change commandIsClaimed through its ref argument.
                // A new 8-bit reply frame is stored in devices.SendResponseFrame only when the
                // check returns false.
                case DaliCommand.DaliOsmGenericCommandType.QueryStatus:
                    if (!CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandIsClaimed))
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                            BusCmdQueryStatus(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, SignalDirection.ToEngine);
                    break;

                case DaliCommand.DaliOsmGenericCommandType.QuerySignalGenerationEnabled:
                    if (!CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandIsClaimed))
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                            BusCmdQuerySignalGenerationEnabled(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255,
                            SignalDirection.ToEngine);
                    break;

                case DaliCommand.DaliOsmGenericCommandType.QueryQuiescentModeEnabled:
                    if (!CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandIsClaimed))
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                            BusCmdQueryQuiescentModeEnabled(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255,
                            SignalDirection.ToEngine);
                    break;

                case DaliCommand.DaliOsmGenericCommandType.QueryMissingShortAddress:
                    // Only a device still without a short address answers this query.
                    if (ShortAddress == (byte)SpecialShortAddress.Unaddressed && !CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandIsClaimed))
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                            BusCmdQueryMissingShortAddress(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, SignalDirection.ToEngine);
                    break;

                case DaliCommand.DaliOsmGenericCommandType.QueryVersionNumber:
                    if (!CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandIsClaimed))
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                            BusCmdQueryVersionNo(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, SignalDirection.ToEngine);
                    break;

                case DaliCommand.DaliOsmGenericCommandType.QueryContentDtr0:
                    if (!CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandIsClaimed))
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                            BusCmdQueryContentDtr0(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, SignalDirection.ToEngine);
                    break;

                case DaliCommand.DaliOsmGenericCommandType.QueryPlugAndPlayType:
                    if (!CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandIsClaimed))
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                            BusCmdQueryPlugAndPlayType(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, SignalDirection.ToEngine);
                    break;

                case DaliCommand.DaliOsmGenericCommandType.QueryContentDtr1:
                    if (!CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandIsClaimed))
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                            BusCmdQueryContentDtr1(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, SignalDirection.ToEngine);
                    break;

                case DaliCommand.DaliOsmGenericCommandType.QueryContentDtr2:
                    if (!CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandIsClaimed))
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                            BusCmdQueryContentDtr2(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, SignalDirection.ToEngine);
                    break;

                // Both feature queries return only bit 3 of their byte. See
                // BusCmdQueryConfigurationFeatureLow.
                case DaliCommand.DaliOsmGenericCommandType.QueryConfigurationFeatureHigh:
                    if (!CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandIsClaimed))
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                            BusCmdQueryConfigurationFeatureHigh(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, SignalDirection.ToEngine);
                    break;

                case DaliCommand.DaliOsmGenericCommandType.QueryConfigurationFeatureLow:
                    if (!CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandIsClaimed))
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                            BusCmdQueryConfigurationFeatureLow(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, SignalDirection.ToEngine);
                    break;

                case DaliCommand.DaliOsmGenericCommandType.QueryEventHigh:
                    if (!CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandIsClaimed))
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                            BusCmdQueryEventHigh(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, SignalDirection.ToEngine);
                    break;

                case DaliCommand.DaliOsmGenericCommandType.QueryEventLow:
                    if (!CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandIsClaimed))
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                            BusCmdQueryEventLow(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, SignalDirection.ToEngine);
                    break;

                case DaliCommand.DaliOsmGenericCommandType.QueryBrightnessValue:
                    break;

                case DaliCommand.DaliOsmGenericCommandType.QueryRandomAddressH:
                    if (!CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandIsClaimed))
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                            BusCmdQueryRandomAddressH(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, SignalDirection.ToEngine);
                    break;

                case DaliCommand.DaliOsmGenericCommandType.QueryRandomAddressM:
                    if (!CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandIsClaimed))
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                            BusCmdQueryRandomAddressM(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, SignalDirection.ToEngine);
                    break;

                case DaliCommand.DaliOsmGenericCommandType.QueryRandomAddressL:
                    if (!CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandIsClaimed))
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                            BusCmdQueryRandomAddressL(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, SignalDirection.ToEngine);
                    break;
            }

            return commandIsClaimed;
        }

        private byte BusCmdQueryMissingShortAddress()
        {
            // Short addresses 0 to 63 are valid. Any other value is treated as missing and
            // answered with 255.
            return (byte) (ShortAddress < 64 ? 0 : 255);
        }

        private byte BusCmdQueryEventHigh()
        {
            return PropObjEventValueHigh.Value;
        }

        private byte BusCmdQueryEventLow()
        {
            return PropObjEventValueLow.Value;
        }

        /// <summary>
        /// Only bit 3 of each byte of the features word is reported.
        /// </summary>
        private byte BusCmdQueryConfigurationFeatureLow()
        {
            // Example: features 0x1E3C gives 0x3C & 0x08 = 0x08 for the low byte, and 0x1E & 0x08
            // = 0x08 for the high byte.
            return (byte)(PropObjConfigurationFeatures.Value & 0x0008);
        }

        private byte BusCmdQueryConfigurationFeatureHigh()
        {
            return (byte)((PropObjConfigurationFeatures.Value >> 8) & 0x0008);
        }

        /// <summary>
        /// With no end time set the reply is 0, as it is after a set end time has passed. It is
        /// 255 while the end time is in the future.
        /// </summary>
        private byte BusCmdQueryQuiescentModeEnabled()
        {
            // The Int64.MaxValue set by DisableSignal also counts as a future end time here, so
            // that state answers 255 as well.
            if (_disableSignalingUntilInMicros != 0 && _disableSignalingUntilInMicros >= HighResolutionCounter.Microseconds)
                return 255;
            return 0;
        }

        private void BusCmdReset()
        {
            // Clearing the identify timer lets UpdateIdentify resend at the next periodic update
            // if identify is still on.
            _disableSignalingUntilInMicros = 0;
            _nextSendIdentifyDevice = 0;
        }

        private byte BusCmdQuerySignalGenerationEnabled()
        {
            // Only the Int64.MaxValue from DisableSignal answers 0. A value of 0 answers 255, and
            // so does a quiescent end time, whether or not it has passed.
            if (_disableSignalingUntilInMicros != 0)
            {
                if (_disableSignalingUntilInMicros != Int64.MaxValue)
                    return 255;
                return 0;
            }
            return 255;
        }

        private byte BusCmdQueryVersionNo()
        {
            return PropObjVersionNo.Value;
        }

        private bool ExecuteInterpretionSpecialCommands(DaliCommandInterpretation interpretation,
            DaliRealDevices devices)
        {
            // Starts as true. All special commands are claimed except when a collision check
            // clears the flag or a VerifyShortAddress reply is sent.
            var commandIsClaimed = true;

            switch ((DaliCommand.DaliOsmSpecialCommandType) interpretation.Command)
            {
                case DaliCommand.DaliOsmSpecialCommandType.Terminate:
                    // Terminate sets the initialisation state to disabled without needing a
                    // repeat. Initialise and Randomise below act only on a repeated frame.
                    BusCmdInitialise(InitialisationState.Disabled);
                    break;

                // The stored DTR0 is the source for StoreDtrAsShortAddress and is returned by
                // QueryContentDtr0.
                case DaliCommand.DaliOsmSpecialCommandType.Dtr0:
                    VarDtr0 = interpretation.Data[0];
                    break;

                case DaliCommand.DaliOsmSpecialCommandType.Initialise:
                    if (interpretation.IsSentTwice)
                        BusCmdInitialise(InitialisationState.Enabled);
                    break;

                case DaliCommand.DaliOsmSpecialCommandType.Randomise:
                    // The line can suppress randomising through IgnoreRandomizeDeviceCommand, even
                    // when the command is received twice.
                    if (interpretation.IsSentTwice && !devices.IgnoreRandomizeDeviceCommand)
                        BusCmdRandomise();
                    break;

                case DaliCommand.DaliOsmSpecialCommandType.Compare:
                    // The 24-bit search address is built from its three bytes and compared with
                    // the random address. A match answers 0xFF.
                    uint randomToCompare = (uint)((VarSearchAddressH << 16) | (VarSearchAddressM << 8) | VarSearchAddressL);
                    if (BusCmdCompare(randomToCompare) && !CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandIsClaimed))
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                            (byte)0xFF, 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, SignalDirection.ToEngine);
                    break;

                case DaliCommand.DaliOsmSpecialCommandType.Withdraw:
                    // Withdraw acts on the current search address held by the base device.
                    BusCmdWithdraw(VarSearchAddress);
                    break;

                // The three search address bytes are stored one per command. Compare builds them
                // into one value when it runs.
                case DaliCommand.DaliOsmSpecialCommandType.SearchAddressH:
                    VarSearchAddressH = interpretation.Data[0];
                    break;

                case DaliCommand.DaliOsmSpecialCommandType.SearchAddressM:
                    VarSearchAddressM = interpretation.Data[0];
                    break;

                case DaliCommand.DaliOsmSpecialCommandType.SearchAddressL:
                    VarSearchAddressL = interpretation.Data[0];
                    break;

                case DaliCommand.DaliOsmSpecialCommandType.ProgramShortAddress:
                    // Starts as Unaddressed. If the data byte does not decode, nothing is
                    // programmed.
                    byte queryShortAddress = interpretation.Data[0];
                    byte addressfromQueryShortAddress = (byte)SpecialShortAddress.Unaddressed;

                    if (DaliCommand.ExtractBallastShortAddressFromQueryResult(queryShortAddress,
                        ref addressfromQueryShortAddress))
                        BusCmdProgramShortAddress(VarSearchAddress, addressfromQueryShortAddress);
                    break;

                case DaliCommand.DaliOsmSpecialCommandType.VerifyShortAddress:
                    byte verifiedShortAddress = BusCmdVerifyShortAddress(interpretation.Address);
                    // A non-zero result is sent as a reply while the command is left unclaimed.
                    // This is the only branch that skips the collision check.
                    if (verifiedShortAddress != 0)
                    {
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                            verifiedShortAddress, 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, SignalDirection.ToEngine);
                        commandIsClaimed = false;
                    }
                    break;

                case DaliCommand.DaliOsmSpecialCommandType.QueryShortAddress:
                    byte queryedShortAddress;
                    // A reply is sent only when BusCmdQueryShortAddress reports success for the
                    // current search address and no collision is detected.
                    if (BusCmdQueryShortAddress(VarSearchAddress, out queryedShortAddress) && !CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandIsClaimed))
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                            queryedShortAddress, 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, SignalDirection.ToEngine);
                    break;

                case DaliCommand.DaliOsmSpecialCommandType.Dtr1:
                    VarDtr1 = interpretation.Data[0];
                    break;

                case DaliCommand.DaliOsmSpecialCommandType.Dtr2:
                    VarDtr2 = interpretation.Data[0];
                    break;

                // The calibration, GTIN, firmware, memory and id commands are claimed with no
                // action or reply.
                case DaliCommand.DaliOsmSpecialCommandType.SecureInputCalibration0:
                    break;

                case DaliCommand.DaliOsmSpecialCommandType.SecureInputCalibration1:
                    break;

                case DaliCommand.DaliOsmSpecialCommandType.SecureInputCalibration2:
                    break;

                case DaliCommand.DaliOsmSpecialCommandType.SecureInputCalibration3:
                    break;

                case DaliCommand.DaliOsmSpecialCommandType.SecureInputCalibration4:
                    break;

                case DaliCommand.DaliOsmSpecialCommandType.SecureInputCalibration5:
                    break;

                case DaliCommand.DaliOsmSpecialCommandType.QueryGtin0:
                    break;

                case DaliCommand.DaliOsmSpecialCommandType.QueryGtin1:
                    break;

                case DaliCommand.DaliOsmSpecialCommandType.QueryGtin2:
                    break;

                case DaliCommand.DaliOsmSpecialCommandType.QueryGtin3:
                    break;

                case DaliCommand.DaliOsmSpecialCommandType.QueryGtin4:
                    break;

                case DaliCommand.DaliOsmSpecialCommandType.QueryGtin5:
                    break;

                case DaliCommand.DaliOsmSpecialCommandType.PhysicalSelection:
                    break;

                case DaliCommand.DaliOsmSpecialCommandType.QueryFirmwareMajor:
                    break;

                case DaliCommand.DaliOsmSpecialCommandType.QueryFirmwareMinor:
                    break;

                case DaliCommand.DaliOsmSpecialCommandType.WriteMemoryLocation:
                    break;

                case DaliCommand.DaliOsmSpecialCommandType.QueryIdCode0:
                    break;

                case DaliCommand.DaliOsmSpecialCommandType.QueryIdCode1:
                    break;

                case DaliCommand.DaliOsmSpecialCommandType.QueryIdCode2:
                    break;

                case DaliCommand.DaliOsmSpecialCommandType.QueryIdCode3:
                    break;
            }

            return commandIsClaimed;
        }

        private bool ExecuteInterpretionInputValue(DaliCommandInterpretation interpretation,
            DaliRealDevices devices)
        {
            // Frames for another protocol, address type or short address are claimed without
            // action, so they cause no event on this device.
            if (interpretation.ProtocolType != DaliProtocolType.Edali16)
                return true;

            if (interpretation.AddressType != DaliAddressType.OsmInput)
                return true;

            if (interpretation.Address != ShortAddress)
                return true;

            // Without a line engine no event can be fired, so the frame is left unclaimed.
            if (devices?.LineEngine == null)
                return false;

            // When the type-check bit is set, the type field of the frame must equal this device's
            // type. Without that bit, only type values 0 and 1 are accepted. Any other frame is
            // left unclaimed.
            if ((interpretation.Data[1] & (byte) DaliGeneric.InputSignalDataEvent.OsmTypeCheck) ==
                (byte) DaliGeneric.InputSignalDataEvent.OsmTypeCheck)
            {
                if ((byte) (interpretation.Data[1] & (byte) DaliGeneric.InputSignalDataEvent.OsmTypeMask) !=
                    (byte) OsmInputDeviceType)
                    return false;
            }
            else if ((byte) (interpretation.Data[1] & (byte)DaliGeneric.InputSignalDataEvent.OsmTypeMask) > 1)
                return false;

            // Starts as Disabled. A device type with no case keeps it, so such a frame gets only
            // the short blink.
            var eventType = DaliOsmInputSignalEventArgs.InputSignalType.Disabled;

            switch (OsmInputDeviceType)
            {
                case DaliRealOsmInputDeviceType.ButtonSwitchInput:
                    eventType = DaliOsmInputSignalEventArgs.InputSignalType.Button;
                    break;

                case DaliRealOsmInputDeviceType.MotionDetector:
                    eventType = DaliOsmInputSignalEventArgs.InputSignalType.Pir;
                    // The motion flag is set here on each motion frame. Nothing in this class
                    // clears it.
                    PropObjPirMotion.SetValue((byte)1, DaliBaseProperty.ValueState.Confirmed, true, Guid.Empty);
                    break;

                case DaliRealOsmInputDeviceType.LightSensor:
                    // The frame's data byte is stored as the event high byte. QueryEventHigh
                    // replies with it.
                    PropObjEventValueHigh.SetValue(interpretation.Data[0], DaliBaseProperty.ValueState.Confirmed, false, Guid.Empty);
                    // Above 8 bits, and with high resolution on, the full reading is read back
                    // from the device. OnPropertyIsReadFromDevice then handles it once the read is
                    // confirmed. Otherwise only the high byte is known, so it is placed in the top
                    // byte of the 16-bit channel value and handled at once.
                    if (PropObjResolution.Value > 8 && PropObjLsHighResolution.Value > 0)
                    {
                        // Setting the state to Initial and queuing a read fetches the full channel
                        // value. The reading is handled later, in OnPropertyIsReadFromDevice.
                        PropObjInputChannel0.State = DaliBaseProperty.ValueState.Initial;
                        UpdateJobQueue.Enqueue(
                            new DaliDeviceUpdateJob(DaliDeviceUpdateJob.JobType.ReadProperty, PropIdInputChannel0, null,
                                DaliBaseProperty.UpdatePriority.None, false));
                    }
                    else
                    {
                        // Example: data byte 0x80 gives 0x8000. At resolution 8,
                        // SetLightSensorValue shifts it back down by 8 to 128.
                        PropObjInputChannel0.Value = (uint)interpretation.Data[0] << 8;
                        SetLightSensorValue();
                    }

                    // Light sensor values raise their own event in SetLightSensorValue, so here
                    // they get only the short blink and no input event.
                    eventType = DaliOsmInputSignalEventArgs.InputSignalType.Disabled;
                    break;
            }

            if (eventType != DaliOsmInputSignalEventArgs.InputSignalType.Disabled)
            {
                // The data byte goes into the event twice, once as a ushort and once as a byte,
                // with the reading range from MinValue and MaxValue.
                PropObjEventValue.SetValue(interpretation.Data[0], DaliBaseProperty.ValueState.Confirmed, false, Guid.Empty);
                devices.LineEngine.FireInputSignalEvent(new DaliOsmInputSignalEventArgs(
                    eventType, devices.LineEngine.Id, DeviceId, interpretation.Address, (ushort)interpretation.Data[0],
                    interpretation.Data[0], MinValue, MaxValue, PropObjResolution.Value));
                _notifyEventSignalingUntilInMicros = DaliCommand.AddMilliSecondsToMicros(HighResolutionCounter.Microseconds,
                    _notifyEventSignalingDurationLongInMs);
            }
            else
            {
                // Frames with no event still give a short blink of 1.5 s, against 5 s for a real
                // event.
                _notifyEventSignalingUntilInMicros = DaliCommand.AddMilliSecondsToMicros(HighResolutionCounter.Microseconds,
                    _notifyEventSignalingDurationShortInMs);
            }
            // Frames that reach this point are claimed whether or not an event was raised.
            return true;
        }

        /// <summary>
        /// Rebuilds the configuration word from the stored settings. With plug-and-play on, the
        /// word becomes 0. The per-field setters run with forceUpdate false, and State is set to
        /// Modified once at the end, so only one write is queued. For an unknown type the method
        /// returns before that step, so nothing is marked for writing.
        /// </summary>
        private void SetDefaultMasterConfigurationByPlugAndPlayType(DaliRealOsmInputDeviceType plugAndPlayType,
            bool isPlugAndPlay)
        {
            // In plug-and-play mode the word is cleared to 0 for every type, and is still marked
            // for writing below.
            if (isPlugAndPlay)
            {
                PropObjMasterConfiguration.Value = 0;
            }
            else
            {
                // The type comes from the caller, who passes the device-reported plug-and-play
                // type.
                switch (plugAndPlayType)
                {
                    case DaliRealOsmInputDeviceType.ButtonSwitchInput:
                        SetMasterConfigurationBtnShortPress(PropObjBtnShortPress.Value, false);
                        SetMasterConfigurationBtnLongPress(PropObjBtnLongPress.Value, false);
                        SetMasterConfigurationBtnDoublePress(PropObjBtnDoublePress.Value, false);
                        SetMasterConfigurationBtnSwitch(PropObjBtnSwitch.Value, false);
                        break;

                    case DaliRealOsmInputDeviceType.MotionDetector:
                        // Fields whose features limit is 0 keep their previous bits, so the
                        // rebuilt word can still hold older values there.
                        SetMasterConfigurationPirBlockTimeMin(PropObjPirBlockTimeMin.Value, false);
                        SetMasterConfigurationPirBlockTimeMax(PropObjPirBlockTimeMax.Value, false);
                        break;

                    // Delta, send time min and send time max are written in turn. They occupy
                    // separate bit ranges, so their order does not change the result.
                    case DaliRealOsmInputDeviceType.LightSensor:
                        SetMasterConfigurationLsDelta(PropObjLsDelta.Value, false);
                        SetMasterConfigurationLsSendTimeMin(PropObjLsSendTimeMin.Value, false);
                        SetMasterConfigurationLsSendTimeMax(PropObjLsSendTimeMax.Value, false);
                        break;

                    default:
                        return;
                }
            }

            // This runs even when a setter skipped its field because the features limit was 0, so
            // an unchanged word is still queued for writing.
            PropObjMasterConfiguration.State = DaliBaseProperty.ValueState.Modified;
        }

        /// <summary>
        /// The device reports a left-aligned 16-bit value, and shifting right by 16 minus the
        /// resolution keeps the top Resolution bits. Example: resolution 10 and raw 0xFFC0 give
        /// 0xFFC0 &gt;&gt; 6 = 1023.
        /// </summary>
        private void SetLightSensorValue()
        {
            var inputChannel0 = PropObjInputChannel0.Value;
            var reducedDaliResolution = 16 - PropObjResolution.Value;
            // Example: at resolution 16 the shift is 0 and the raw value is used as it is. At
            // resolution 8, 0x1234 gives 0x12 = 18.
            var receiedDaliResolution = (int)inputChannel0 >> reducedDaliResolution;
            PropObjEventValue.SetValue((uint)receiedDaliResolution, DaliBaseProperty.ValueState.Confirmed, false, Guid.Empty);
            _notifyEventSignalingUntilInMicros = DaliCommand.AddMilliSecondsToMicros(HighResolutionCounter.Microseconds,
                _notifyEventSignalingDurationLongInMs);
            // Parent may be null, and the event is then skipped. The lux value below is still
            // updated.
            var lineEngine = Parent;
            lineEngine?.LineEngine.FireInputSignalEvent(new DaliOsmInputSignalEventArgs(
                DaliOsmInputSignalEventArgs.InputSignalType.LightSensorValue, lineEngine.LineEngine.Id, DeviceId,
                ShortAddress, (ushort)PropObjEventValue.Value, PropObjEventValue.Value, MinValue, MaxValue,
                PropObjResolution.Value));
            // The shifted reading is passed on, which matches the 2^Resolution full scale that
            // SetLuxCurrent divides by.
            SetLuxCurrent(receiedDaliResolution);
        }
    }
}
