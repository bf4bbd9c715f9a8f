/*
 * Represents one DALI input device on a bus line: a push-button or switch, a motion detector or a
 * light sensor, fixed by the device type given to the constructor. It answers frames passed to D,
 * which sends each command set to its own handler. Standard commands answer queries with one-byte
 * bus reflection frames. Special commands drive addressing through the search address, DTR bytes
 * and short address kept by the base class. Event commands become DaliInputSignalEventArgs raised
 * on the line owner. Property events arriving at H are packed into the 16-bit configuration field,
 * limited by the capabilities field. The periodic Q call refreshes an ARGB colour and repeats
 * identify.
 */
using System;
using System.Reflection;
using Torverex.Base.Utils;
using Torverex.Dali;
using Torverex.Dali.Engine;

namespace A
{
    /// <summary>
    /// Built on NBA with protocol type SyrovioInput. That protocol type is also the filter
    /// HandleEventCommand applies to incoming event frames.
    /// </summary>
    internal sealed class SyrovioInputDevice : NBA
    {
        /// <summary>
        /// Set to 5000 by the constructor and passed with the current counter value to PZ.H. The
        /// result becomes highlightEnd after button or motion signals and after light sensor
        /// publishes, and becomes nextIdentifyTime after each identify.
        /// </summary>
        private readonly long signalHighlightDuration;
        /// <summary>
        /// Set to 1500. It becomes highlightEnd at the end of every event that raises no button or
        /// motion signal, which includes every light sensor event.
        /// </summary>
        private readonly long sensorHighlightDuration;

        /// <summary>
        /// Timer state read by QueryTimerRunning and QueryTimerPending. Zero and long.MaxValue both
        /// make those queries answer 255. Any other value answers 255 until the counter passes it
        /// and 0 after that.
        /// </summary>
        private long timerEnd;

        /// <summary>
        /// Each property object below is created in the constructor against the shared Properties
        /// collection. H, P and F track them by their ids.
        /// </summary>
        internal KZ inputTypeProperty;
        internal KZ resolutionProperty;
        internal GCA signalValueProperty;
        internal KZ inputValueLatchProperty;
        internal KZ inputValueProperty;
        internal GCA lightSensorValueProperty;
        /// <summary>
        /// Holds the limits the setters check, laid out in the same bit positions as
        /// configurationProperty. The low byte limits PIR block time min and the high byte limits
        /// the max. Bits 0-2 limit the light sensor delta, bits 3-8 send time min and bits 9-13
        /// send time max.
        /// </summary>
        internal FBA capabilitiesProperty;
        /// <summary>
        /// 16-bit field shared by every setter. Button flags sit at bits 0, 3, 6 and 7. PIR block
        /// times take the low and high bytes. The light sensor uses bits 0-2 for delta, 3-8 for
        /// send time min and 9-13 for send time max. Setting its state to HZ.NW.E marks it for
        /// sending.
        /// </summary>
        internal FBA configurationProperty;
        internal KZ plugAndPlayProperty;
        internal KZ shortPressProperty;
        internal KZ longPressProperty;
        internal KZ doublePressProperty;
        internal KZ switchProperty;
        internal KZ pirMotionProperty;
        internal KZ pirBlockTimeMinProperty;
        internal KZ pirBlockTimeMaxProperty;
        internal FBA luxCurrentProperty;
        internal FBA luxMinProperty;
        internal FBA luxMaxProperty;
        internal KZ lightSensorDeltaProperty;
        internal KBA sendTimeMinProperty;
        internal KZ sendTimeMaxProperty;
        internal KZ highResolutionProperty;

        /// <summary>
        /// Counter value after which IdentifyIfRequested may call identify again. Zero lets the
        /// next call go ahead at once.
        /// </summary>
        private long nextIdentifyTime;
        /// <summary>
        /// While the counter is below this value, UpdateVisualization shows red on alternating
        /// calls.
        /// </summary>
        private long highlightEnd;
        /// <summary>
        /// Flipped on every UpdateVisualization call, so the red highlight blinks at half the rate
        /// of Q.
        /// </summary>
        private bool blinkPhase;
        /// <summary>
        /// Keeps the last on/off state decoded from a button signal between polls, because push
        /// types such as ShortPush reset it while others leave it set.
        /// </summary>
        private bool switchActive;

        /// <summary>
        /// These ids register the properties and are compared against args.PropertyId in H and F.
        /// </summary>
        public static readonly string PropIdInputType = "I";
        public static readonly string PropIdResolution = "I1";
        public static readonly string PropIdSignalValue = "IASOM";
        public static readonly string PropIdInputValue = "IIA";
        public static readonly string PropIdInputValueLatch = "IIL";

        /// <summary>
        /// F watches this id to publish light sensor values that are filled in later, after a
        /// queued update.
        /// </summary>
        public static readonly string PropIdLightSensorValue = "LIS";

        public static readonly string PropIdCapabilities = "CI";
        public static readonly string PropIdConfiguration = "AI";

        /// <summary>
        /// Receives the mismatch and invalid input-type errors from H.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Fixed in the constructor. It stays None for device types outside the three mapped below,
        /// and then neither visualization nor configuration applies any device-specific case.
        /// </summary>
        private readonly DaliRealInputDeviceType realInputDeviceType = DaliRealInputDeviceType.None;

        /// <summary>
        /// Every property object must exist before H, P, F or the command handlers run, because
        /// those methods use them without null checks.
        /// </summary>
        public SyrovioInputDevice(byte shortAddress, uint randomAddress, Guid deviceId, DaliDeviceState state, bool primaryFlag, bool secondaryFlag, DaliDeviceType deviceType)
            : base(DaliProtocolType.SyrovioInput, shortAddress, randomAddress, deviceId, state, primaryFlag, secondaryFlag, deviceType)
        {
            nextIdentifyTime = 0;
            highlightEnd = 0;

            signalHighlightDuration = 5000;
            sensorHighlightDuration = 1500;

            blinkPhase = false;
            switchActive = false;

            timerEnd = 0;

            // Maps the bus device type to the input kind used by visualization, event decoding and
            // configuration. Other device types leave None.
            switch (deviceType)
            {
                case DaliDeviceType.OsmButtonSwitchInput:
                    realInputDeviceType = DaliRealInputDeviceType.ButtonSwitchInput;
                    break;
                case DaliDeviceType.OsmMotionDetectorInput:
                    realInputDeviceType = DaliRealInputDeviceType.MotionDetector;
                    break;
                case DaliDeviceType.OsmLightSensorInput:
                    realInputDeviceType = DaliRealInputDeviceType.LightSensor;
                    break;
            }

            // Assigns sequence types and a priority to the inherited random address and version
            // properties.
            PropObjRandomAddress.GetterDaliCommandSequenceType = VN.JN.BE;
            PropObjRandomAddress.Priority = HZ.SW.I;
            PropObjVersionNo.GetterDaliCommandSequenceType = VN.JN.CE;

            // Its confirmed value is checked against the constructor's device type in H and drives
            // ApplyConfiguration.
            inputTypeProperty = new KZ(Properties, PropIdInputType, HZ.NW.H, VN.JN.H, VN.JN.IE, 0, 0, 255, HZ.SW.E);
            // Starts at 2, the same value S restores on reset. Manual settings in H are only
            // applied while this is 0.
            plugAndPlayProperty = new KZ(Properties, DaliDevicePropertyIds.PropIdIsPlugAndPlay, HZ.NW.H, VN.JN.H, VN.JN.H, 2, 0, 2, HZ.SW.E);
            capabilitiesProperty = new FBA(Properties, PropIdCapabilities, HZ.NW.H, VN.JN.H, VN.JN.XE, 0, 0, 65535, HZ.SW.E);
            configurationProperty = new FBA(Properties, PropIdConfiguration, HZ.NW.H, VN.JN.KE, VN.JN.H, 0, 0, 65535, HZ.SW.F);
            // Assigns a new status property bound to this device's Properties in place of the
            // inherited one.
            PropObjStatus = new KZ(Properties, DaliDevicePropertyIds.PropIdStatus, HZ.NW.I, VN.JN.H, VN.JN.FE, 0, 0, 255, HZ.SW.I)
            {
                E = true
            };
            // Bounded 1..16. This keeps 1 << resolution at or below 65536 and keeps the shift 16 -
            // resolution in PublishLightSensorValue between 0 and 15.
            resolutionProperty = new KZ(Properties, PropIdResolution, HZ.NW.H, VN.JN.H, VN.JN.QE, 1, 1, 16, HZ.SW.E);
            signalValueProperty = new GCA(Properties, PropIdSignalValue, HZ.NW.H, VN.JN.H, VN.JN.H, 0, 0, 65535, HZ.SW.H);
            inputValueProperty = new KZ(Properties, PropIdInputValue, HZ.NW.I, VN.JN.H, VN.JN.H, 0, 0, 255, HZ.SW.H);
            inputValueLatchProperty = new KZ(Properties, PropIdInputValueLatch, HZ.NW.I, VN.JN.H, VN.JN.YE, 0, 0, 255, HZ.SW.H);
            lightSensorValueProperty = new GCA(Properties, PropIdLightSensorValue, HZ.NW.H, VN.JN.H, VN.JN.TE, 0, 0, 65535, HZ.SW.H);
            shortPressProperty = new KZ(Properties, DaliDevicePropertyIds.PropIdBtnShortPress, HZ.NW.H, VN.JN.H, VN.JN.H, 1, 0, 1, HZ.SW.H);
            longPressProperty = new KZ(Properties, DaliDevicePropertyIds.PropIdBtnLongPress, HZ.NW.H, VN.JN.H, VN.JN.H, 1, 0, 1, HZ.SW.H);
            doublePressProperty = new KZ(Properties, DaliDevicePropertyIds.PropIdBtnDoublePress, HZ.NW.H, VN.JN.H, VN.JN.H, 1, 0, 1, HZ.SW.H);
            switchProperty = new KZ(Properties, DaliDevicePropertyIds.PropIdBtnSwitch, HZ.NW.H, VN.JN.H, VN.JN.H, 0, 0, 1, HZ.SW.H);
            pirMotionProperty = new KZ(Properties, DaliDevicePropertyIds.PropIdPirMotion, HZ.NW.H, VN.JN.H, VN.JN.H, 0, 0, 255, HZ.SW.H, 0U, true);
            pirBlockTimeMinProperty = new KZ(Properties, DaliDevicePropertyIds.PropIdPirBlockTimeMin, HZ.NW.H, VN.JN.H, VN.JN.H, 0, 0, 255, HZ.SW.H);
            pirBlockTimeMaxProperty = new KZ(Properties, DaliDevicePropertyIds.PropIdPirBlockTimeMax, HZ.NW.H, VN.JN.H, VN.JN.H, 0, 0, 255, HZ.SW.H);
            // UpdateLux writes here with state HZ.NW.K.
            luxCurrentProperty = new FBA(Properties, DaliDevicePropertyIds.PropIdLsLuxCurrent, HZ.NW.H, VN.JN.H, VN.JN.H, 0, 0, Int32.MaxValue, HZ.SW.H, 0U, true);
            luxMinProperty = new FBA(Properties, DaliDevicePropertyIds.PropIdLsLuxMin, HZ.NW.H, VN.JN.H, VN.JN.H, 0, 0, Int32.MaxValue, HZ.SW.H);
            // With luxMin at 0 and this at 800, UpdateLux maps the signal range onto 0..800 lux.
            luxMaxProperty = new FBA(Properties, DaliDevicePropertyIds.PropIdLsLuxMax, HZ.NW.H, VN.JN.H, VN.JN.H, 800, 1, Int32.MaxValue, HZ.SW.H);
            // 24 is (7 + 1) × 3, the largest delta that SetLightSensorDelta can still encode as 7.
            lightSensorDeltaProperty = new KZ(Properties, DaliDevicePropertyIds.PropIdLsDelta, HZ.NW.H, VN.JN.H, VN.JN.H, 0, 3, 24, HZ.SW.H);
            // 15.75 is 63 × 0.25, the largest send time SetSendTimeMin encodes in its 6 bits.
            sendTimeMinProperty = new KBA(Properties, DaliDevicePropertyIds.PropIdLsSendTimeMin, HZ.NW.H, VN.JN.H, VN.JN.H, 0.0, 0.0, 15.75, HZ.SW.H, 0U, false, null, 0.00001);
            // 155 is 31 × 5, the largest send time SetSendTimeMax encodes in its 5 bits.
            sendTimeMaxProperty = new KZ(Properties, DaliDevicePropertyIds.PropIdLsSendTimeMax, HZ.NW.H, VN.JN.H, VN.JN.H, 0, 0, 155, HZ.SW.H);
            highResolutionProperty = new KZ(Properties, DaliDevicePropertyIds.PropIdLsHighResolution, HZ.NW.H, VN.JN.H, VN.JN.H, 0, 0, 1, HZ.SW.H);

            // Places the GTIN, firmware major, firmware minor and id back to back in cells 3-8, 9,
            // 10 and 11-14, with no overlap.
            PropObjGtin.CellIndex = 3;
            PropObjGtin.CellCount = 6;
            PropObjFirmwareMajor.CellIndex = 9;
            PropObjFirmwareMajor.CellCount = 1;
            PropObjFirmwareMinor.CellIndex = 10;
            PropObjFirmwareMinor.CellCount = 1;
            PropObjId.CellIndex = 11;
            PropObjId.CellCount = 4;
        }

        /// <summary>
        /// Lower bound passed with every raised input signal.
        /// </summary>
        public int MinimumSignalValue { get { return 0; } }

        /// <summary>
        /// Upper bound passed with every raised input signal. For example, a resolution of 8 gives
        /// 1 &lt;&lt; 8 = 256.
        /// </summary>
        public int MaximumSignalValue { get { return 1 << resolutionProperty.O; } }

        internal DaliRealInputDeviceType InputDeviceType
        {
            get
            {
                return realInputDeviceType;
            }
        }

        /// <summary>
        /// Returns whatever the chosen handler returns. Command sets other than the three handled
        /// here give true.
        /// </summary>
        public override bool D(EZ command, ECA line, ref bool handled)
        {
            bool result = true;

            switch (command.CommandSetType)
            {
                case EZ.AZ.U:
                    result = HandleStandardCommand(command, line);
                    break;
                case EZ.AZ.T:
                    result = HandleSpecialCommand(command, line);
                    break;
                case EZ.AZ.M:
                    result = HandleEventCommand(command, line);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Visualization runs first, so the blink phase flips once per call even when identify is
        /// skipped.
        /// </summary>
        public override void Q(ECA line)
        {
            UpdateVisualization();
            IdentifyIfRequested(line);
        }

        /// <summary>
        /// Only deactivation with a parent does anything: it builds a PN around the parent's ty.M,
        /// adds a TS, and passes it to Parent.ty.no.V.
        /// </summary>
        public override void M(bool active)
        {
            if (!active && Parent != null)
            {
                PN request = new PN(null, Parent.ty.M, null);

                request.I(new TS());

                Parent.ty.no.V(request);
            }
        }

        /// <summary>
        /// Saturates rather than wraps. For example, 300 gives 255 and 200 stays 200.
        /// </summary>
        public static byte ClampToByte(uint value)
        {
            if (value > 255U)
                return 255;

            return (byte)value;
        }

        /// <summary>
        /// Lets the base react first. It then publishes a light sensor value once that property
        /// reaches state HZ.NW.K. This pairs with the high-resolution branch of HandleEventCommand,
        /// which resets the state and queues a job instead of publishing directly.
        /// </summary>
        public override void F(HZ property)
        {
            base.F(property);

            if (property == null)
                return;

            // Only this id in this state triggers publishing. Other property changes are left to
            // the base.
            if (property.Id == PropIdLightSensorValue && property.O == HZ.NW.K)
                PublishLightSensorValue();
        }

        /// <summary>
        /// Only a reset touches state, and it restores the plug-and-play value of 2, which stops
        /// manual settings from being applied.
        /// </summary>
        public override void S(bool reset)
        {
            if (reset)
                plugAndPlayProperty.O = 2;
        }

        /// <summary>
        /// Handles property events for this device. Status events go to the base, a confirmed input
        /// type is checked, plug-and-play and capabilities changes rebuild the configuration, and
        /// any other id is applied as a manual setting.
        /// </summary>
        public override void H(DaliDevicePropertyEventArgs args)
        {
            // Events for another protocol or address are dropped before the base sees them.
            if (!base.N(args.ProtocolType, args.ShortAddress))
                return;

            base.H(args);

            // Status events are forwarded to base.N as event types. Nothing in this class is
            // changed.
            if (args.PropertyId == DaliDevicePropertyIds.PropIdStatus)
            {
                base.N(args.EventType);
            }
            else if (args.PropertyId == SyrovioInputDevice.PropIdInputType && args.EventType == DaliDevicePropertyEventArgs.PropertyEventType.ValueConfirmed)
            {
                // Values 1, 2 and 3 must match the kind chosen in the constructor. A mismatch or
                // any other value is only logged. Whatever the outcome, the capabilities state is
                // then set back to HZ.NW.H, so P cannot finish initialisation until capabilities
                // report HZ.NW.K again.
                byte? inputType = (byte)args.Value;

                if (inputType != null)
                {
                    switch (inputType)
                    {
                        case 1:
                            if (InputDeviceType != DaliRealInputDeviceType.ButtonSwitchInput)
                                Log.Error("Dali.Read.Error:\n" + "  --> SpecialMode 'OsmButtonSwitchInput' while Real InputDeviceType '" + InputDeviceType.ToString() + "' at [" + ShortAddress.ToString() + "], Pipeline: " + aam());
                            break;
                        case 2:
                            if (InputDeviceType != DaliRealInputDeviceType.MotionDetector)
                                Log.Error("Dali.Read.Error:\n" + "  --> SpecialMode 'OsmMotionDetectorInput' while Real InputDeviceType '" + InputDeviceType.ToString() + "' at [" + ShortAddress.ToString() + "], Pipeline: " + aam());
                            break;
                        case 3:
                            if (InputDeviceType != DaliRealInputDeviceType.LightSensor)
                                Log.Error("Dali.Read.Error:\n" + "  --> SpecialMode 'OsmLightSensorInput' while Real InputDeviceType '" + InputDeviceType.ToString() + "' at [" + ShortAddress.ToString() + "], Pipeline: " + aam());
                            break;
                        default:
                            Log.Error("Dali.Read.Error:\n" + "  --> Invalid InputDeviceType '" + inputType.ToString() + "' at [" + ShortAddress.ToString() + "], Pipeline: " + aam());
                            break;
                    }
                }

                ((HZ)capabilitiesProperty).O = HZ.NW.H;
            }
            else if (args.PropertyId == DaliDevicePropertyIds.PropIdIsPlugAndPlay)
            {
                // Only byte-valued modifications count. The kind is taken from inputTypeProperty
                // through a cast, not from the constructor's InputDeviceType. Any non-zero value
                // selects plug-and-play.
                if (args.ValueType == DaliDevicePropertyEventArgs.PropertyValueType.Byte &&
                    args.EventType == DaliDevicePropertyEventArgs.PropertyEventType.ValueModified)
                {
                    byte @value = (byte)args.Value;

                    ApplyConfiguration((DaliRealInputDeviceType)inputTypeProperty.O, (@value != 0));
                }
            }
            else if (args.PropertyId == PropIdCapabilities)
            {
                // Any capabilities event rebuilds the configuration with the new limits.
                // Exceptions raised while doing so are discarded.
                try
                {
                    ApplyConfiguration((DaliRealInputDeviceType)inputTypeProperty.O, (plugAndPlayProperty.O != 0));
                }
                catch (Exception)
                { }
            }
            else
            {
                // Manual settings apply only while plug-and-play is 0. Each setter is called with
                // send set, so the configuration is marked for sending right away. Ids that do not
                // belong to the device's kind are ignored.
                if (plugAndPlayProperty.O == 0)
                {
                    switch (InputDeviceType)
                    {
                        case DaliRealInputDeviceType.ButtonSwitchInput:
                            {
                                if (args.PropertyId == DaliDevicePropertyIds.PropIdBtnShortPress)
                                    SetShortPress(Convert.ToByte(args.Value), true);
                                else if (args.PropertyId == DaliDevicePropertyIds.PropIdBtnLongPress)
                                    SetLongPress(Convert.ToByte(args.Value), true);
                                else if (args.PropertyId == DaliDevicePropertyIds.PropIdBtnDoublePress)
                                    SetDoublePress(Convert.ToByte(args.Value), true);
                                else if (args.PropertyId == DaliDevicePropertyIds.PropIdBtnSwitch)
                                    SetSwitch(Convert.ToByte(args.Value), true);
                                break;
                            }

                        case DaliRealInputDeviceType.MotionDetector:
                            {
                                if (args.PropertyId == DaliDevicePropertyIds.PropIdPirBlockTimeMin)
                                    SetPirBlockTimeMin(Convert.ToByte(args.Value), true);
                                else if (args.PropertyId == DaliDevicePropertyIds.PropIdPirBlockTimeMax)
                                    SetPirBlockTimeMax(Convert.ToByte(args.Value), true);
                                break;
                            }

                        case DaliRealInputDeviceType.LightSensor:
                            {
                                if (args.PropertyId == DaliDevicePropertyIds.PropIdLsDelta)
                                    SetLightSensorDelta(Convert.ToByte(args.Value), true);
                                else if (args.PropertyId == DaliDevicePropertyIds.PropIdLsSendTimeMin)
                                    SetSendTimeMin(Convert.ToDouble(args.Value), true);
                                else if (args.PropertyId == DaliDevicePropertyIds.PropIdLsSendTimeMax)
                                    SetSendTimeMax(Convert.ToByte(args.Value), true);
                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Negative inputs become 0. For example, -5 gives 0 and 7 gives 7.
        /// </summary>
        public static uint ToUnsigned(int value)
        {
            if (value >= 0)
                return Convert.ToUInt32(value);

            return 0;
        }

        /// <summary>
        /// Values above int.MaxValue are capped there, not wrapped into negatives. For example,
        /// 4294967295 gives 2147483647.
        /// </summary>
        public static int ToSigned(uint value)
        {
            if (value <= int.MaxValue)
                return Convert.ToInt32(value);

            return int.MaxValue;
        }

        /// <summary>
        /// Returns the byte that the Dtr0 special command stores in base.KA. The Dtr1 and Dtr2
        /// helpers below read base.FA and base.YA, which are set the same way.
        /// </summary>
        protected byte QueryDtr0()
        {
            return base.KA;
        }

        protected byte QueryDtr1()
        {
            return base.FA;
        }

        protected byte QueryDtr2()
        {
            return base.YA;
        }

        /// <summary>
        /// Each Query helper returns one byte, which HandleStandardCommand wraps in an 8-bit bus
        /// reflection frame.
        /// </summary>
        protected byte QueryStatus()
        {
            return PropObjStatus.O;
        }

        protected byte QueryInputType()
        {
            return inputTypeProperty.O;
        }

        protected byte QueryRandomAddressHigh()
        {
            return base.AA;
        }

        protected byte QueryRandomAddressMiddle()
        {
            return base.EA;
        }

        protected byte QueryRandomAddressLow()
        {
            return base.BA;
        }

        /// <summary>
        /// The address is written only when PZ.H accepts the value and returns true. Otherwise the
        /// stored short address is kept.
        /// </summary>
        protected void StoreShortAddress(byte value)
        {
            byte @address = 0;
            if (PZ.H(value, ref @address, false))
                PropObjShortAddress.O = @address;
        }

        internal override void L()
        {
        }

        /// <summary>
        /// Moves values-initialized to 2 once base.N holds and the capabilities property is in
        /// state HZ.NW.K. States K and E stay as they are.
        /// </summary>
        internal override void P()
        {
            switch ((NBA.SBA)PropObjValuesInitialized.O)
            {
                case NBA.SBA.H:
                case NBA.SBA.I:
                    // Capabilities reach state K only after H has reset them on input-type
                    // confirmation, so initialisation waits for that round trip.
                    if (base.N && ((HZ)capabilitiesProperty).O == HZ.NW.K)
                        PropObjValuesInitialized.O((byte)2, HZ.NW.K, false);
                    break;

                case NBA.SBA.K:
                case NBA.SBA.E:
                    break;
            }
        }

        internal override void O()
        {
            base.O();
        }

        /// <summary>
        /// Marks status, and the random address if asked, with state HZ.NW.I before handing the
        /// time to base.N.
        /// </summary>
        internal override void J(long time, bool resetRandomAddress)
        {
            ((HZ)PropObjStatus).O = HZ.NW.I;
            if (resetRandomAddress)
            {
                ((HZ)PropObjRandomAddress).O = HZ.NW.I;
            }
            base.N(time);
        }

        /// <summary>
        /// The four button flags map to configuration bits 0, 3, 6 and 7. Any non-zero value counts
        /// as enabled.
        /// </summary>
        private void SetShortPress(byte value, bool send)
        {
            SetConfigurationBit(0, value != 0, send);
        }

        private void SetLongPress(byte value, bool send)
        {
            SetConfigurationBit(3, value != 0, send);
        }

        private void SetDoublePress(byte value, bool send)
        {
            SetConfigurationBit(6, value != 0, send);
        }

        private void SetSwitch(byte value, bool send)
        {
            SetConfigurationBit(7, value != 0, send);
        }

        /// <summary>
        /// A block time is stored in the low byte, capped by the capabilities low byte. A zero
        /// limit leaves the configuration unchanged. For example, with capabilities 0x3C14 (limit
        /// 20), blockTime 30 is capped to 20 and config 0x0A05 becomes 0x0A14.
        /// </summary>
        private void SetPirBlockTimeMin(byte blockTime, bool send)
        {
            int @value = configurationProperty.O;
            int @mode = capabilitiesProperty.O & 255;
            if (@mode > 0)
            {
                if (blockTime > @mode)
                    blockTime = (byte)@mode;

                @value = blockTime | (@value & 65280);
                configurationProperty.O = @value;

                if (send)
                    ((HZ)configurationProperty).O = HZ.NW.E;
            }
        }

        /// <summary>
        /// Mirrors the min setter on the high byte. For example, with capabilities 0x3C14 (limit
        /// 60), blockTime 90 is capped to 60 and config 0x0A14 becomes 0x3C14. The low byte is
        /// kept.
        /// </summary>
        private void SetPirBlockTimeMax(byte blockTime, bool send)
        {
            int @value = configurationProperty.O;
            int @mode = (capabilitiesProperty.O & 65280) >> 8;
            if (@mode > 0)
            {
                if (blockTime > @mode)
                    blockTime = (byte)@mode;

                @value = blockTime << 8 | (@value & 255);
                configurationProperty.O = @value;

                if (send)
                    ((HZ)configurationProperty).O = HZ.NW.E;
            }
        }

        /// <summary>
        /// Encodes the delta in steps of three, capped at 7 and then at the capabilities limit in
        /// bits 0-2. For example, delta 12 encodes as 3. With delta 24 and a limit of 5, the code
        /// is 5.
        /// </summary>
        private void SetLightSensorDelta(byte delta, bool send)
        {
            int @value = delta / 3 - 1;
            if (@value > 7)
                @value = 7;

            int @calculated = configurationProperty.O;
            // A zero limit means the device offers no delta setting, so nothing is written.
            int @mode = capabilitiesProperty.O & 7;

            if (@mode > 0)
            {
                if (@value > @mode)
                    @value = (byte)@mode;

                // The mask 65528 (0xFFF8) keeps every bit except 0-2.
                @calculated = @value & 7 | (@calculated & 65528);
                configurationProperty.O = @calculated;

                if (send)
                    ((HZ)configurationProperty).O = HZ.NW.E;
            }
        }

        /// <summary>
        /// Encodes in quarter steps, truncated and capped at 63, then capped by capabilities bits
        /// 3-8. For example, 2.6 gives 10, which is stored as 10 &lt;&lt; 3 = 0x50.
        /// </summary>
        private void SetSendTimeMin(double sendTime, bool send)
        {
            int @value = (int)(sendTime / 0.25);
            if (@value > 63)
                @value = 63;

            int @calculated = configurationProperty.O;
            int @mode = capabilitiesProperty.O >> 3 & 63;

            if (@mode > 0)
            {
                if (@value > @mode)
                    @value = (byte)@mode;

                // The mask 65031 (0xFE07) clears only bits 3-8, leaving delta and send time max
                // intact.
                @calculated = @value << 3 | (@calculated & 65031);
                configurationProperty.O = @calculated;

                if (send)
                    ((HZ)configurationProperty).O = HZ.NW.E;
            }
        }

        /// <summary>
        /// Encodes in steps of 5, capped at 31, then capped by capabilities bits 9-13. For example,
        /// 47 gives 9, stored as 9 &lt;&lt; 9 = 0x1200.
        /// </summary>
        private void SetSendTimeMax(byte sendTime, bool send)
        {
            int @value = sendTime / 5;
            if (@value > 31)
                @value = 31;

            int @calculated = configurationProperty.O;
            int @mode = capabilitiesProperty.O >> 9 & 31;

            if (@mode > 0)
            {
                if (@value > @mode)
                    @value = (byte)@mode;

                // The mask 511 keeps bits 0-8, so bits 9-15 are rebuilt from the new value alone.
                @calculated = @value << 9 | (@calculated & 511);
                configurationProperty.O = @calculated;

                if (send)
                    ((HZ)configurationProperty).O = HZ.NW.E;
            }
        }

        /// <summary>
        /// Passes the bit index and flag to PZ.H and writes back what it returns. Sending is marked
        /// only when asked, so ApplyConfiguration can batch several bits.
        /// </summary>
        private void SetConfigurationBit(int bit, bool enabled, bool send)
        {
            int configuration = configurationProperty.O;

            configuration = PZ.H(configuration, bit, enabled);

            configurationProperty.O = configuration;

            if (send)
                ((HZ)configurationProperty).O = HZ.NW.E;
        }

        /// <summary>
        /// Maps a signal onto luxMin..luxMax. For example, with resolution 8, value 128, min 0 and
        /// max 800: fraction 0.5 gives 400.
        /// </summary>
        private void UpdateLux(int value)
        {
            if (luxMinProperty.O >= luxMaxProperty.O)
                luxCurrentProperty.O = 0;

            // The scale matches MaximumSignalValue, so the fraction stays below 1 for in-range
            // signals.
            double scale = 1 << resolutionProperty.O;
            double range = luxMaxProperty.O - luxMinProperty.O;
            double fraction = value / scale;

            luxCurrentProperty.O((int)(range * fraction + luxMinProperty.O), HZ.NW.K);
        }

        /// <summary>
        /// Identify is skipped without a line owner. It repeats only when base.AA is true and
        /// nextIdentifyTime has passed, and each call pushes the next one out by
        /// signalHighlightDuration.
        /// </summary>
        private void IdentifyIfRequested(ECA line)
        {
            if ((line?.ty) == null)
                return;

            if (base.AA && nextIdentifyTime < HighResolutionCounter.MicrosValue)
            {
                Parent?.ty?.M(ShortAddress);
                nextIdentifyTime = PZ.H(HighResolutionCounter.MicrosValue, signalHighlightDuration);
            }
        }

        /// <summary>
        /// Builds one ARGB value per call from the device kind, the highlight window and the
        /// current signal. None kinds produce 0.
        /// </summary>
        private void UpdateVisualization()
        {
            uint @value = 0;
            byte @red = 0;

            // Red shows only on calls where the flipped phase is true, giving an on/off blink.
            blinkPhase = !blinkPhase;

            // The highlight window is opened by HandleEventCommand and PublishLightSensorValue.
            if (blinkPhase && highlightEnd > HighResolutionCounter.MicrosValue)
                @red = 255;

            switch (InputDeviceType)
            {
                case DaliRealInputDeviceType.ButtonSwitchInput:
                    DaliInputSignalEventArgs.PushValueType @push = DaliInputSignalEventArgs.IntToPushValueType(ToSigned(signalValueProperty.O));

                    switch (@push)
                    {
                        case DaliInputSignalEventArgs.PushValueType.None:
                        case DaliInputSignalEventArgs.PushValueType.ShortPush:
                        case DaliInputSignalEventArgs.PushValueType.LongPushStop:
                        case DaliInputSignalEventArgs.PushValueType.DoublePress:
                        case DaliInputSignalEventArgs.PushValueType.SwitchOff:
                            switchActive = false;
                            break;
                        case DaliInputSignalEventArgs.PushValueType.LongPushStart:
                        case DaliInputSignalEventArgs.PushValueType.SwitchOn:
                            switchActive = true;
                            break;
                    }

                    // Red and green never show together: the highlight wins over the switch state.
                    byte @green = (byte)((@red > 0) ? 0 : switchActive ? 255 : 0);
                    @value = DaliGeneric.ArgbToUInt(255, @red, @green, 0);
                    break;

                case DaliRealInputDeviceType.MotionDetector:
                    @value = DaliGeneric.ArgbToUInt(255, @red, 0, 0);
                    break;

                case DaliRealInputDeviceType.LightSensor:
                    // Grey scales the signal to 0..254. For example, resolution 8 and signal 128
                    // give 128 × 254 / 256 = 127.
                    uint @maximum = 1U << resolutionProperty.O;
                    byte @grey = ClampToByte(signalValueProperty.O * 254U / @maximum);

                    @value = (@red > 0) ? DaliGeneric.ArgbToUInt(255, @red, 0, 0) : DaliGeneric.ArgbToUInt(255, @grey, @grey, @grey);
                    break;
            }

            // Writing and marking state HZ.NW.K only on change avoids reporting every poll.
            if (PropObjArgbVisualization.O != @value)
            {
                PropObjArgbVisualization.O = @value;
                ((HZ)PropObjArgbVisualization).O = HZ.NW.K;
            }
        }

        /// <summary>
        /// Handles timer commands, storing DTR0 as short address, and single-byte queries. Each
        /// query builds a reflection frame only when N, given the pending response frame and
        /// handled, returns false. Unknown commands return true.
        /// </summary>
        private bool HandleStandardCommand(EZ command, ECA line)
        {
            bool handled = true;

            switch ((PZ.LZ)command.Command)
            {
                // F and Q both clear the timer, so the timer queries then answer 255.
                case PZ.LZ.F:
                    timerEnd = 0;
                    break;

                // Unlike F and Q, this also clears nextIdentifyTime, so the next Q may identify at
                // once.
                case PZ.LZ.I:
                    ResetTimers();
                    break;

                // long.MaxValue never expires, so the timer queries keep answering 255.
                case PZ.LZ.U:
                    timerEnd = long.MaxValue;
                    break;

                // Starts a one-minute timer. The queries answer 255 until it runs out and 0 after.
                case PZ.LZ.T:
                    timerEnd = HighResolutionCounter.AddMinutesToMicros(HighResolutionCounter.MicrosValue, 1);
                    break;

                case PZ.LZ.Q:
                    timerEnd = 0;
                    break;

                // The short address is stored only when the frame arrived twice. A single frame is
                // ignored.
                case PZ.LZ.M:
                    if (!command.IsSentTwice)
                        break;

                    StoreShortAddress(base.KA);
                    break;

                // Status, timers, missing address, version, DTRs, input type, capabilities, input
                // values and random address bytes all follow this same frame pattern.
                case PZ.LZ.W:
                    if (!N(line.SendResponseFrame, ref handled))
                        line.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(QueryStatus(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, SignalDirection.None);
                    break;

                case PZ.LZ.P:
                    if (!N(line.SendResponseFrame, ref handled))
                        line.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(QueryTimerPending(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, SignalDirection.None);
                    break;

                case PZ.LZ.J:
                    if (!N(line.SendResponseFrame, ref handled))
                        line.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(QueryTimerRunning(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, SignalDirection.None);
                    break;

                case PZ.LZ.V:
                    if (!N(line.SendResponseFrame, ref handled))
                        line.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(QueryMissingShortAddress(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, SignalDirection.None);
                    break;

                case PZ.LZ.S:
                    if (!N(line.SendResponseFrame, ref handled))
                        line.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(QueryVersionNumber(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, SignalDirection.None);
                    break;

                case PZ.LZ.N:
                    if (!N(line.SendResponseFrame, ref handled))
                        line.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(QueryDtr0(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, SignalDirection.None);
                    break;

                case PZ.LZ.HA:
                    if (!N(line.SendResponseFrame, ref handled))
                        line.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(QueryInputType(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, SignalDirection.None);
                    break;

                case PZ.LZ.BA:
                    if (!N(line.SendResponseFrame, ref handled))
                        line.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(QueryDtr1(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, SignalDirection.None);
                    break;

                case PZ.LZ.CA:
                    if (!N(line.SendResponseFrame, ref handled))
                        line.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(QueryDtr2(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, SignalDirection.None);
                    break;

                case PZ.LZ.IA:
                    if (!N(line.SendResponseFrame, ref handled))
                        line.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(QueryCapabilityHigh(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, SignalDirection.None);
                    break;

                case PZ.LZ.XA:
                    if (!N(line.SendResponseFrame, ref handled))
                        line.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(QueryCapabilityLow(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, SignalDirection.None);
                    break;

                case PZ.LZ.KA:
                    if (!N(line.SendResponseFrame, ref handled))
                        line.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(QueryInputValue(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, SignalDirection.None);
                    break;

                case PZ.LZ.FA:
                    if (!N(line.SendResponseFrame, ref handled))
                        line.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(QueryInputValueLatch(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, SignalDirection.None);
                    break;

                case PZ.LZ.YA:
                    if (!N(line.SendResponseFrame, ref handled))
                        line.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(QueryRandomAddressHigh(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, SignalDirection.None);
                    break;

                case PZ.LZ.GA:
                    if (!N(line.SendResponseFrame, ref handled))
                        line.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(QueryRandomAddressMiddle(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, SignalDirection.None);
                    break;

                case PZ.LZ.UA:
                    if (!N(line.SendResponseFrame, ref handled))
                        line.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(QueryRandomAddressLow(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, SignalDirection.None);
                    break;
            }

            return handled;
        }

        /// <summary>
        /// Short addresses 0..63 count as assigned and answer 0. Any higher value, such as 255,
        /// answers 255.
        /// </summary>
        private byte QueryMissingShortAddress()
        {
            return (byte)((ShortAddress < 64) ? 0 : 255);
        }

        private byte QueryInputValue()
        {
            return inputValueProperty.O;
        }

        private byte QueryInputValueLatch()
        {
            return inputValueLatchProperty.O;
        }

        /// <summary>
        /// Only bit 3 of the capabilities survives the mask, so the answer is either 0 or 8.
        /// </summary>
        private byte QueryCapabilityLow()
        {
            return (byte)(capabilitiesProperty.O & 8);
        }

        /// <summary>
        /// Uses the high byte with the same mask, so the answer reflects bit 11 and is either 0 or
        /// 8.
        /// </summary>
        private byte QueryCapabilityHigh()
        {
            return (byte)((capabilitiesProperty.O >> 8) & 8);
        }

        /// <summary>
        /// Same logic as QueryTimerPending, so both queries always give the same answer.
        /// </summary>
        private byte QueryTimerRunning()
        {
            if (timerEnd != 0)
                return (byte)((timerEnd >= HighResolutionCounter.MicrosValue) ? 255 : 0);

            return 255;
        }

        /// <summary>
        /// Used by standard command I.
        /// </summary>
        private void ResetTimers()
        {
            timerEnd = 0;
            nextIdentifyTime = 0;
        }

        private byte QueryTimerPending()
        {
            if (timerEnd != 0)
                return (byte)((timerEnd >= HighResolutionCounter.MicrosValue) ? 255 : 0);

            return 255;
        }

        private byte QueryVersionNumber()
        {
            return PropObjVersionNo.O;
        }

        /// <summary>
        /// Handles addressing. DTR and search address bytes are stored, the addressing state is
        /// changed through the base, and compare and short-address replies go into
        /// line.SendResponseFrame. Handled is false when this device writes a verify or query
        /// reply, or when its compare reply collides with one already pending.
        /// </summary>
        private bool HandleSpecialCommand(EZ command, ECA line)
        {
            bool handled = true;

            switch ((PZ.DaliOsmSpecialCommandType)command.Command)
            {
                case PZ.DaliOsmSpecialCommandType.Terminate:
                    base.HA(NBA.VBA.H);
                    break;

                case PZ.DaliOsmSpecialCommandType.Dtr0:
                    base.KA = command.Data[0];
                    break;

                case PZ.DaliOsmSpecialCommandType.Initialise:
                    if (command.IsSentTwice)
                        base.HA(NBA.VBA.E);
                    break;

                case PZ.DaliOsmSpecialCommandType.Randomise:
                    if (command.IsSentTwice && !line.IgnoreRandomiseDeviceCommand)
                        base.N();
                    break;

                case PZ.DaliOsmSpecialCommandType.Compare:
                    // Joins the three stored search bytes high to low. For example, 0x12, 0x34 and
                    // 0x56 give 0x123456.
                    uint newAddress = ((uint)base.CA << 16) | ((uint)base.IA << 8) | base.XA;

                    // base.N decides whether this device answers the compare for that search
                    // address.
                    if (base.N(newAddress))
                    {
                        // The first device to answer creates a 255 frame. A device answering after
                        // that marks the existing frame as a collision and reports handled as
                        // false.
                        if (line.SendResponseFrame == null)
                            line.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(255, 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, SignalDirection.None);
                        else
                        {
                            line.SendResponseFrame.ReflectionState = BusReflectionState.Collision;
                            handled = false;
                        }
                    }
                    break;

                case PZ.DaliOsmSpecialCommandType.Withdraw:
                    base.AA(base.HA);
                    break;

                case PZ.DaliOsmSpecialCommandType.SearchAddressH:
                    base.CA = command.Data[0];
                    break;

                case PZ.DaliOsmSpecialCommandType.SearchAddressM:
                    base.IA = command.Data[0];
                    break;

                case PZ.DaliOsmSpecialCommandType.SearchAddressL:
                    base.XA = command.Data[0];
                    break;

                // The received byte goes to PZ.H. Only when it returns true is the resulting byte
                // passed on with base.HA to base.N.
                case PZ.DaliOsmSpecialCommandType.ProgramShortAddress:
                    byte newShortAddress = command.Data[0];
                    byte @value = 255;

                    if (PZ.H(newShortAddress, ref @value, false))
                        base.N(base.HA, @value);
                    break;

                // Answers only when aal returns a non-zero byte for the frame's address. A zero
                // result leaves the response frame untouched and handled true.
                case PZ.DaliOsmSpecialCommandType.VerifyShortAddress:
                    byte @value1 = aal(command.Address);

                    if (@value1 != 0)
                    {
                        line.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(@value1, 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, SignalDirection.None);
                        handled = false;
                    }
                    break;

                // Same pattern as verify, using aao on base.HA.
                case PZ.DaliOsmSpecialCommandType.QueryShortAddress:
                    byte @value2 = aao(base.HA);

                    if (@value2 != 0)
                    {
                        line.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(@value2, 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, SignalDirection.None);
                        handled = false;
                    }
                    break;

                case PZ.DaliOsmSpecialCommandType.Dtr1:
                    base.FA = command.Data[0];
                    break;

                case PZ.DaliOsmSpecialCommandType.Dtr2:
                    base.YA = command.Data[0];
                    break;
            }

            return handled;
        }

        /// <summary>
        /// Turns event frames addressed to this device into input signals. Frames for another
        /// protocol, group, broadcast or address return true untouched. Data[0] carries the value
        /// and Data[1] the instance selector.
        /// </summary>
        private bool HandleEventCommand(EZ command, ECA line)
        {
            // Filters run in this order, so a frame only reaches the line check once it is known
            // to target this device.
            if (command.ProtocolType != DaliProtocolType.SyrovioInput)
                return true;

            if (command.AddressType != DaliAddressType.Single)
                return true;

            if (command.Address != ShortAddress)
                return true;

            // Without a line owner there is nobody to raise the signal to, so the frame is
            // rejected.
            if ((line?.ty) == null)
                return false;

            // With bit 7 set, the low seven bits must equal the device kind as a byte. For
            // example, 0x82 needs kind 2. Without bit 7, only 0 or 1 are accepted.
            if ((command.Data[1] & 128) == 128)
            {
                if ((byte)(command.Data[1] & 127) != (byte)InputDeviceType)
                    return false;
            }
            else
            {
                if ((byte)(command.Data[1] & 127) > 1)
                    return false;
            }

            DaliInputSignalEventArgs.InputSignalType daliInputSignalType = DaliInputSignalEventArgs.InputSignalType.None;

            switch (InputDeviceType)
            {
                case DaliRealInputDeviceType.ButtonSwitchInput:
                    daliInputSignalType = DaliInputSignalEventArgs.InputSignalType.Button;
                    break;

                case DaliRealInputDeviceType.MotionDetector:
                    daliInputSignalType = DaliInputSignalEventArgs.InputSignalType.MotionDetector;
                    pirMotionProperty.O((byte)1, HZ.NW.K, true);
                    break;

                case DaliRealInputDeviceType.LightSensor:
                    // Light sensor events keep the raw byte in the input value and raise no button
                    // or motion signal here.
                    inputValueProperty.O(command.Data[0], HZ.NW.K);

                    // Above 8 bits of resolution with high resolution enabled, the full value is
                    // read through a queued job. F publishes it once the property reaches state K.
                    if (resolutionProperty.O > 8 && highResolutionProperty.O > 0)
                    {
                        ((HZ)lightSensorValueProperty).O = HZ.NW.H;
                        UpdateJobQueue.Enqueue(new BBA(BBA.EBA.E, PropIdLightSensorValue, null, HZ.SW.H));
                    }
                    else
                    {
                        // Otherwise the byte is left-aligned in 16 bits. For example, 0x80 becomes
                        // 0x8000, which PublishLightSensorValue shifts back to 128 at resolution
                        // 8.
                        lightSensorValueProperty.O = (uint)(command.Data[0] << 8);
                        PublishLightSensorValue();
                    }

                    daliInputSignalType = DaliInputSignalEventArgs.InputSignalType.None;
                    break;
            }

            // Buttons and motion store and raise Data[0] and open the long highlight. Light sensor
            // and None kinds take the short highlight instead, which also overwrites the longer
            // one PublishLightSensorValue just set.
            if (daliInputSignalType != DaliInputSignalEventArgs.InputSignalType.None)
            {
                signalValueProperty.O((uint)command.Data[0], HZ.NW.K);
                line.ty.Q(new DaliInputSignalEventArgs(daliInputSignalType, line.ty.Id, DeviceId, line.ty.LineNo, command.ProtocolType, command.Address, command.Data[0], MinimumSignalValue, MaximumSignalValue));

                highlightEnd = PZ.H(HighResolutionCounter.MicrosValue, signalHighlightDuration);
            }
            else
                highlightEnd = PZ.H(HighResolutionCounter.MicrosValue, sensorHighlightDuration);

            return true;
        }

        /// <summary>
        /// In plug-and-play mode the configuration is zeroed. Otherwise it is rebuilt from the
        /// stored properties for the given kind. In both cases sending is marked once at the end.
        /// </summary>
        private void ApplyConfiguration(DaliRealInputDeviceType deviceType, bool plugAndPlay)
        {
            // Zeroing discards every manual setting in the configuration.
            if (plugAndPlay)
            {
                configurationProperty.O = 0;
                ((HZ)configurationProperty).O = HZ.NW.E;
            }
            else
            {
                // Setters run with send false so a single mark follows. An unmapped kind returns
                // early, leaving the configuration and its state unchanged.
                switch (deviceType)
                {
                    case DaliRealInputDeviceType.ButtonSwitchInput:
                        {
                            SetShortPress(shortPressProperty.O, false);
                            SetLongPress(longPressProperty.O, false);
                            SetDoublePress(doublePressProperty.O, false);
                            SetSwitch(switchProperty.O, false);
                            break;
                        }

                    case DaliRealInputDeviceType.MotionDetector:
                        {
                            SetPirBlockTimeMin(pirBlockTimeMinProperty.O, false);
                            SetPirBlockTimeMax(pirBlockTimeMaxProperty.O, false);
                            break;
                        }

                    case DaliRealInputDeviceType.LightSensor:
                        {
                            SetLightSensorDelta(lightSensorDeltaProperty.O, false);
                            SetSendTimeMin(sendTimeMinProperty.O, false);
                            SetSendTimeMax(sendTimeMaxProperty.O, false);
                            break;
                        }

                    default:
                        return;
                }
            }

            ((HZ)configurationProperty).O = HZ.NW.E;
        }

        /// <summary>
        /// Converts the 16-bit left-aligned raw value to the configured resolution. It stores the
        /// result as the signal, raises a LightSensor event and updates lux. For example, raw
        /// 0xA3C0 at resolution 10 shifts by 6 to give 655.
        /// </summary>
        private void PublishLightSensorValue()
        {
            uint rawValue = lightSensorValueProperty.O;
            // With resolution bounded to 1..16, the shift stays between 0 and 15.
            int shift = 16 - resolutionProperty.O;

            int @value = (int)rawValue >> shift;

            signalValueProperty.O((uint)@value, HZ.NW.K);

            highlightEnd = PZ.H(HighResolutionCounter.MicrosValue, signalHighlightDuration);

            // The event is raised only when a parent exists. The signal value and highlight are
            // updated either way.
            ECA parent = Parent;
            if (parent != null)
            {
                parent.ty.Q(new DaliInputSignalEventArgs(DaliInputSignalEventArgs.InputSignalType.LightSensor, parent.ty.Id, DeviceId, parent.ty.LineNo, DaliProtocolType.SyrovioInput, ShortAddress, ToSigned(signalValueProperty.O), MinimumSignalValue, MaximumSignalValue));
            }

            // Lux uses the same shifted value. For example, 655 at resolution 10 with range 0..800
            // gives 511.
            UpdateLux(@value);
        }
    }
}
