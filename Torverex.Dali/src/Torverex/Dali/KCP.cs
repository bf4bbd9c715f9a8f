/*
 * Simulates a DALI input device (button or switch, motion detector, light sensor) inside the bus
 * engine. The constructor picks the input type from the device type and registers one property
 * object per value in the inherited property collection. Incoming bus frames reach M, which hands
 * them to one of three handlers by command set; these update registers, timers and properties, or
 * put a reply frame on busForm. P reacts to property events and encodes per-type settings into a
 * 16-bit configuration word, limited by the field maxima in a capability word. O refreshes the
 * visual colour and may raise a reflection notification; the timers they share are microsecond
 * deadlines from HighResolutionCounter.
 */
namespace Torverex.Dali
{
    using System;
    using Base.Utils;
    using Devices.Contracts.Internal.Dali.Engine;
    using Devices.Contracts.Internal.Interfaces.Dali;
    using Engine;
    using log4net;

    /// <summary>
    /// Represents the device instance data of a DALI input device.
    /// </summary>
    internal sealed class KCP : DWP
    {
        #region Fields

        /// <summary>
        /// Passed with the current counter value to GG.P to set diagnosticsEditTo after a button,
        /// motion or light-sensor signal; fixed at 5000 in the constructor.
        /// </summary>
        private readonly long diagnosticsEditTimeout;
        /// <summary>
        /// Used instead of diagnosticsEditTimeout when a plug-and-play frame raises no generic
        /// input signal; fixed at 1500 in the constructor.
        /// </summary>
        private readonly long setStatusTimeout;

        /// <summary>
        /// Read only by GetQuiescentModeEnabled and GetSignalGenerationEnabled. Written by the
        /// signal and quiescent aux commands, by ResetAllDaliTimers and by the constructor.
        /// </summary>
        private long quiescentMicroTime;

        /// <summary>
        /// Each property object is created once in the constructor with this.Properties and its id.
        /// Its L member is read and written as the current value, while the DH view's L is treated
        /// as its state marker.
        /// </summary>
        internal CG PropObjDiagnosticsComm;
        internal CG PropObjResolution;
        internal ZCP PropObjInputValue;
        internal CG PropObjEventLow;
        internal CG PropObjEventHigh;
        internal ZCP PropObjInWorkingState;
        /// <summary>
        /// The setters read field maxima from PropObjConfig, where a zero maximum means the field
        /// is unsupported. PropObjConfigValues is the working word that the setters rewrite field
        /// by field and then mark with state K.
        /// </summary>
        internal SWP PropObjConfig;
        internal SWP PropObjConfigValues;
        internal CG PropObjPlugAndPlay;

        /// <summary>
        /// Stored per-type settings. P forwards writes to the matching setter while plug-and-play
        /// is 0, and TriggerUnplugAddress reads them back to rebuild the configuration word.
        /// </summary>
        internal CG PropObjBtnShortPress;
        internal CG PropObjBtnLongPress;
        internal CG PropObjBtnDoublePress;
        internal CG PropObjBtnSwitch;
        internal CG PropObjPirMotion;
        internal CG PropObjPirBlockTimeMin;
        internal CG PropObjPirBlockTimeMax;
        internal SWP PropObjLsLuxCurrent;
        internal SWP PropObjLsLuxMin;
        internal SWP PropObjLsLuxMax;
        internal CG PropObjLsDelta;
        internal RWP PropObjLsTransmitTimeMin;
        internal CG PropObjLsTransmitTimeMax;
        internal CG PropObjLsHighResSupport;

        /// <summary>
        /// resetTo is the earliest time for the next reflection notification. diagnosticsEditTo is
        /// the time until which the red highlight may show. The two booleans hold the colour state
        /// between refreshes.
        /// </summary>
        private long resetTo;
        private long diagnosticsEditTo;
        private bool toggleBackgroundColor;
        private bool btnSwitchToggle;
        /// <summary>
        /// Set only in the constructor, so a device keeps its input type for its whole lifetime.
        /// </summary>
        private readonly DaliRealInputDeviceType inputDeviceType;

        /// <summary>
        /// P and V compare event and property ids against these strings. Some are literals and
        /// others are fetched through CRP.P.
        /// </summary>
        public static readonly string IdDiagnosticsComm = "DiagnosticsComm";
        public static readonly string IdResolution = CRP.P(2755);
        public static readonly string IdInputValue = CRP.P(2776);
        public static readonly string IdEventHigh = CRP.P(2797);
        public static readonly string IdEventLow = CRP.P(2826);
        public static readonly string IdInWorkingState = "InWorkingState";
        public static readonly string IdConfig = CRP.P(2853);
        public static readonly string IdConfigValues = CRP.P(2896);
        /// <summary>
        /// Used only in P, to log a mismatch between the reported and the configured device kind.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(DaliLogRepositories.Ensure("DALI"), "KCP");

        #endregion

        /// <summary>
        /// The base constructor runs first with protocol SyrovioInput, so inherited properties such
        /// as PropObjRandomAddress already exist when they are adjusted below.
        /// </summary>
        public KCP(
            byte shortAddress,
            uint randomAddress,
            Guid deviceId,
            DaliDeviceState state,
            bool syncFunctions,
            bool controlValuesChanged,
            DaliDeviceType type)
            : base(DaliProtocolType.SyrovioInput, shortAddress, randomAddress, deviceId, state, syncFunctions, controlValuesChanged, type)
        {
            // This default is overwritten only for the three device types handled in the switch.
            this.inputDeviceType = DaliRealInputDeviceType.None;

            this.diagnosticsEditTimeout = 5000;
            this.setStatusTimeout = 1500;

            this.resetTo = 0;
            this.diagnosticsEditTo = 0;

            this.toggleBackgroundColor = false;
            this.btnSwitchToggle = false;
            this.quiescentMicroTime = 0;

            // Other device types keep None, so none of the type-specific input handling applies.
            switch (type)
            {
                case DaliDeviceType.KnxButtonSwitch:
                    this.inputDeviceType = DaliRealInputDeviceType.ButtonSwitchInput;
                    break;

                case DaliDeviceType.KnxMotion:
                    this.inputDeviceType = DaliRealInputDeviceType.MotionDetector;
                    break;

                case DaliDeviceType.KnxLightSensor:
                    this.inputDeviceType = DaliRealInputDeviceType.LightSensor;
                    break;
            }

            // These lines adjust inherited property objects rather than new ones: the random
            // address gets command sequence AK and priority W, and the version number gets
            // sequence WK.
            this.PropObjRandomAddress.GetterDaliCommandSequenceType = TBP.EBP.AK;
            this.PropObjRandomAddress.Priority = DH.TH.W;

            this.PropObjVersionNo.GetterDaliCommandSequenceType = TBP.EBP.WK;

            // Holds the device kind reported during diagnostics. P checks it on a read event,
            // TriggerUnplugAddress casts it to the input type, and QueryPlugAndPlayType answers
            // it.
            this.PropObjDiagnosticsComm = new CG(this.Properties, IdDiagnosticsComm, DH.YH.P, TBP.EBP.P, TBP.EBP.CK, 0, 0, 255, DH.TH.K, 0, false, null);

            // Starts at 2. P encodes setting writes only while this value is 0, and D forces it
            // back to 2 after a bus reset.
            this.PropObjPlugAndPlay = new CG(this.Properties, Torverex.Dali.DaliDevicePropertyIds.PropIdIsPlugAndPlay, DH.YH.P, TBP.EBP.P,
                TBP.EBP.P, 2, 0, 2, DH.TH.K, 0, false, null);

            // With the initial plug-and-play value 2, a configuration event reaches
            // TriggerUnplugAddress with toggle set, so the whole configuration word is cleared
            // instead of rebuilt.
            this.PropObjConfig = new SWP(this.Properties, IdConfig, DH.YH.P, TBP.EBP.P,
                TBP.EBP.RK, 0, 0, 65535, DH.TH.K, 0, false, null);

            this.PropObjConfigValues = new SWP(this.Properties, IdConfigValues, DH.YH.P, TBP.EBP.SK,
                TBP.EBP.P, 0, 0, 65535, DH.TH.V, 0, false, null);

            // PropObjStatus is an inherited member replaced here, with K set. GetStatus answers
            // QueryStatus from its value.
            this.PropObjStatus = new CG(this.Properties, DaliDevicePropertyIds.PropIdStatus, DH.YH.W, TBP.EBP.P, TBP.EBP.VK, 0, 0, 255, DH.TH.W, 0, false, null)
            {
                K = true
            };

            // Resolution in bits, 1..16. Because of this range the shift 16 - resolution in
            // UpdateLsLux stays between 0 and 15, and 1 << resolution stays at or below 65536.
            this.PropObjResolution = new CG(this.Properties, IdResolution, DH.YH.P, TBP.EBP.P, TBP.EBP.XK, 1, 1, 16, DH.TH.K, 0, false, null);

            // Holds the last input byte from a button or motion frame, or the shifted light
            // reading from UpdateLsLux. UpdateBackgroundColor reads it back.
            this.PropObjInputValue = new ZCP(this.Properties, IdInputValue, DH.YH.P, TBP.EBP.P,
                TBP.EBP.P, 0u, 0u, 65535u, DH.TH.P, 0, false, null);

            // QueryEventHigh and QueryEventLow answer from these two values. Light-sensor frames
            // in HandlePlugAndPlay overwrite the high byte.
            this.PropObjEventHigh = new CG(this.Properties, IdEventHigh, DH.YH.W, TBP.EBP.P,
                TBP.EBP.P, 0, 0, 255, DH.TH.P, 0, false, null);

            this.PropObjEventLow = new CG(this.Properties, IdEventLow, DH.YH.W, TBP.EBP.P,
                TBP.EBP.ZK, 0, 0, 255, DH.TH.P, 0, false, null);

            // Holds the raw 16-bit light reading. It is filled either from the frame's high byte
            // or through a queued job, and V runs UpdateLsLux once its state reads S.
            this.PropObjInWorkingState = new ZCP(this.Properties, IdInWorkingState, DH.YH.P, TBP.EBP.P,
                TBP.EBP.OK, 0u, 0u, 65535u, DH.TH.P, 0, false, null);

            // The short, long and double press flags start at 1 and the switch flag starts at 0.
            // TriggerUnplugAddress turns each flag into one bit of the configuration word.
            this.PropObjBtnShortPress = new CG(
                this.Properties, DaliDevicePropertyIds.PropIdBtnShortPress, DH.YH.P, TBP.EBP.P, TBP.EBP.P,
                1, 0, 1, DH.TH.P, 0, false, null);

            this.PropObjBtnLongPress = new CG(
                this.Properties, DaliDevicePropertyIds.PropIdBtnLongPress, DH.YH.P, TBP.EBP.P, TBP.EBP.P,
                1, 0, 1, DH.TH.P, 0, false, null);

            this.PropObjBtnDoublePress = new CG(
                this.Properties, DaliDevicePropertyIds.PropIdBtnDoublePress, DH.YH.P, TBP.EBP.P, TBP.EBP.P,
                1, 0, 1, DH.TH.P, 0, false, null);

            this.PropObjBtnSwitch = new CG(
                this.Properties, DaliDevicePropertyIds.PropIdBtnSwitch, DH.YH.P, TBP.EBP.P, TBP.EBP.P,
                0, 0, 1, DH.TH.P, 0, false, null);

            // Set to 1 with state S and a true flag each time a motion frame arrives in
            // HandlePlugAndPlay.
            this.PropObjPirMotion = new CG(
                this.Properties, DaliDevicePropertyIds.PropIdPirMotion, DH.YH.P, TBP.EBP.P, TBP.EBP.P,
                0, 0, 255, DH.TH.P, 0, true, null);

            this.PropObjPirBlockTimeMin = new CG(
                this.Properties, DaliDevicePropertyIds.PropIdPirBlockTimeMin, DH.YH.P, TBP.EBP.P, TBP.EBP.P,
                0, 0, 255, DH.TH.P, 0, false, null);

            this.PropObjPirBlockTimeMax = new CG(
                this.Properties, DaliDevicePropertyIds.PropIdPirBlockTimeMax, DH.YH.P, TBP.EBP.P, TBP.EBP.P,
                0, 0, 255, DH.TH.P, 0, false, null);

            // Computed by UpdateCurrentLuxValue from the shifted reading and the min..max range
            // below. With the default range 0..800, half of full scale gives 400.
            this.PropObjLsLuxCurrent = new SWP(
                this.Properties, DaliDevicePropertyIds.PropIdLsLuxCurrent, DH.YH.P, TBP.EBP.P, TBP.EBP.P,
                0, 0, int.MaxValue, DH.TH.P, 0, true, null);

            this.PropObjLsLuxMin = new SWP(
                this.Properties, DaliDevicePropertyIds.PropIdLsLuxMin, DH.YH.P, TBP.EBP.P, TBP.EBP.P,
                0, 0, int.MaxValue, DH.TH.P, 0, false, null);

            this.PropObjLsLuxMax = new SWP(
                this.Properties, DaliDevicePropertyIds.PropIdLsLuxMax, DH.YH.P, TBP.EBP.P, TBP.EBP.P,
                800, 1, int.MaxValue, DH.TH.P, 0, false, null);

            this.PropObjLsDelta = new CG(
                this.Properties, DaliDevicePropertyIds.PropIdLsDelta, DH.YH.P, TBP.EBP.P, TBP.EBP.P,
                0, 3, 24, DH.TH.P, 0, false, null);

            // The range 0..15.75 matches 63 steps of 0.25 in SetLsSendTimeMin.
            this.PropObjLsTransmitTimeMin = new RWP(this.Properties, DaliDevicePropertyIds.PropIdLsSendTimeMin, DH.YH.P, TBP.EBP.P,
                TBP.EBP.P, 0.0, 0.0, 15.75, DH.TH.P, 0, false, null, 0.00001d);

            // The range 0..155 matches 31 steps of 5 in SetLsSendTimeMax.
            this.PropObjLsTransmitTimeMax = new CG(
                this.Properties, DaliDevicePropertyIds.PropIdLsSendTimeMax, DH.YH.P, TBP.EBP.P, TBP.EBP.P,
                0, 0, 155, DH.TH.P, 0, false, null);

            // Together with a resolution above 8, a nonzero value makes HandlePlugAndPlay queue a
            // full 16-bit read instead of using only the frame's high byte.
            this.PropObjLsHighResSupport = new CG(
                this.Properties, DaliDevicePropertyIds.PropIdLsHighResolution, DH.YH.P, TBP.EBP.P, TBP.EBP.P,
                0, 0, 1, DH.TH.P, 0, false, null);

            // Cell positions of the identity fields in the memory bank: GTIN 3..8, firmware major
            // 9, minor 10, ID 11..14.
            this.PropObjGtin.CellIndex = 3;
            this.PropObjGtin.CellCount = 6;

            this.PropObjFirmwareMajor.CellIndex = 9;
            this.PropObjFirmwareMajor.CellCount = 1;

            this.PropObjFirmwareMinor.CellIndex = 10;
            this.PropObjFirmwareMinor.CellCount = 1;

            this.PropObjId.CellIndex = 11;
            this.PropObjId.CellCount = 4;
        }

        #region Properties

        /// <summary>
        /// Always 0. It is passed as the bitmask in every input signal event this class raises.
        /// </summary>
        public int Bitmask
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// With resolution 16 the result is 65536, which still fits an int. Every input signal
        /// event raised here carries this value.
        /// </summary>
        public int Cylcles
        {
            get
            {
                // Number of steps at the set resolution: 2^resolution, e.g. 1024 at 10 bits.
                return 1 << this.PropObjResolution.L;
            }
        }

        /// <summary>
        /// Read by the plug-and-play frame check, the settings dispatch in P, the diagnostics
        /// comparison and the colour logic.
        /// </summary>
        internal DaliRealInputDeviceType InputDeviceType
        {
            get
            {
                return this.inputDeviceType;
            }
        }
        #endregion

        #region Overrides of DaliRealDeviceInstanceData

        /// <summary>
        /// Only three command sets are handled; any other set returns true without side effects.
        /// The returned startFrameTime comes from the handler, and stopCmdHandling is never changed
        /// here.
        /// </summary>
        public override bool M(BG command, PCP busForm, ref bool stopCmdHandling)
        {
            bool startFrameTime = true;
            switch (command.CommandSetType)
            {
                case BG.IH.J:
                    startFrameTime = this.HandleCommandAux(command, busForm);
                    break;

                case BG.IH.U:
                    startFrameTime = this.HandleConfigOsmDaliLs(command, busForm);
                    break;

                case BG.IH.F:
                    startFrameTime = this.HandlePlugAndPlay(command, busForm);
                    break;
            }

            return startFrameTime;
        }

        /// <summary>
        /// The colour is refreshed before the reflection check. busForm is used only by the
        /// reflection step.
        /// </summary>
        public override void O(PCP busForm)
        {
            this.UpdateBackgroundColor();

            this.TriggerNotifyReflection(busForm);
        }

        /// <summary>
        /// Acts only for an instance that is not new and has a parent. In that case it sends an NBP
        /// carrying a UI object through the parent's tk.na.T.
        /// </summary>
        public override void F(bool isNew)
        {
            if (!isNew)
            {
                if (this.Parent != null)
                {
                    NBP args = new NBP(null, this.Parent.tk.F, null);
                    args.W(new UI());
                    this.Parent.tk.na.T(args);
                }
            }
        }

        /// <summary>
        /// Values above 255 saturate instead of wrapping.
        /// </summary>
        public static byte ClampToByte(uint val)
        {
            // Example: 300 gives 255 and 200 gives 200. UpdateBackgroundColor uses this to keep
            // the grey level in one byte.
            if (val > byte.MaxValue)
            {
                return byte.MaxValue;
            }

            return (byte)val;
        }

        #region Overrides of CGP

        /// <summary>
        /// The base handling runs before the null check, and the null check guards only the
        /// working-state hook below. HandlePlugAndPlay sets the working-state property's state to P
        /// before queuing a job for it, and UpdateLsLux runs here once that state reads S.
        /// </summary>
        public override void V(DH prop)
        {
            base.V(prop);

            if (prop == null)
            {
                return;
            }

            // A completed read of the full working-state value updates the lux value.
            if (prop.Id == IdInWorkingState &&
                prop.L == DH.YH.S)
            {
                this.UpdateLsLux();
            }
        }

        #endregion

        /// <summary>
        /// Calls without a bus reset leave every value as it is.
        /// </summary>
        public override void D(bool busResetExecuted)
        {
            if (busResetExecuted)
            {
                // After a bus reset, plug-and-play is set to 2, so setting changes are no longer
                // written until it changes again.
                this.PropObjPlugAndPlay.L = 2;
            }
        }

        /// <summary>
        /// Only the first matching branch runs, in the order status, diagnostics read,
        /// plug-and-play write, configuration, and then per-type settings. Setting events therefore
        /// reach a setter only when they match none of the earlier ids and plug-and-play is 0.
        /// </summary>
        public override void P(DaliDevicePropertyEventArgs e)
        {
            // We check if the property event addresses this device.
            if (!base.I(e.ProtocolType, e.ShortAddress))
            {
                return;
            }

            base.P(e);

            if (e.PropertyId == DaliDevicePropertyIds.PropIdStatus)
            {
                // Status events are handed to base.I with their event type only; the value is not
                // used here.
                base.I(e.EventType);
            }
            else if (e.PropertyId == IdDiagnosticsComm && (e.EventType == DaliDevicePropertyEventArgs.PropertyEventType.Read))
            {
                // The device reports its kind as 1 button, 2 motion, 3 light sensor. A mismatch is
                // only logged and handling goes on.
                byte val = Convert.ToByte(e.Value);
                // Each reported kind is compared with the type fixed in the constructor, and
                // unknown values are logged as well. Whatever the outcome, the configuration
                // property's state is then set to P.
                switch (val)
                {
                    case 1:
                        if (this.InputDeviceType != DaliRealInputDeviceType.ButtonSwitchInput)
                        {
                            _logger.Error("HandleWorkingAvailableAndSwitchToDiagnostics: DaliDeviceType: " + this.InputDeviceType + ", maybe unplugged address " + this.ShortAddress + ": " + this.zy() + CRP.P(5327));
                        }

                        break;

                    case 2:
                        if (this.InputDeviceType != DaliRealInputDeviceType.MotionDetector)
                        {
                            _logger.Error("HandleWorkingAvailableAndSwitchToDiagnostics: DaliDeviceType: " + this.InputDeviceType + ", maybe unplugged address " + this.ShortAddress + ": " + this.zy() + CRP.P(5327));
                        }

                        break;

                    case 3:
                        if (this.InputDeviceType != DaliRealInputDeviceType.LightSensor)
                        {
                            _logger.Error("HandleWorkingAvailableAndSwitchToDiagnostics: DaliDeviceType: " + this.InputDeviceType + ", maybe unplugged address " + this.ShortAddress + ": " + this.zy() + CRP.P(5327));
                        }
                        break;

                    default:
                        _logger.Error("HandleWorkingAvailableAndSwitchToDiagnostics: unknown DiagWorkingStateFeatures: " + val + ", maybe unplugged address " + this.ShortAddress + ": " + this.zy() + CRP.P(5327));
                        break;
                }

                ((DH)this.PropObjConfig).L = DH.YH.P;
            }
            else if (e.PropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdIsPlugAndPlay)
            {
                // Only byte-typed write events act. A nonzero value clears and marks the whole
                // configuration word, and zero rebuilds it from the stored settings for the
                // reported type.
                if (e.ValueType == DaliDevicePropertyEventArgs.PropertyValueType.Byte && e.EventType == DaliDevicePropertyEventArgs.PropertyEventType.Write)
                {
                    byte val = (byte)e.Value;

                    // The type comes from the value the device reported in diagnostics, not from
                    // the configured device type.
                    this.TriggerUnplugAddress((DaliRealInputDeviceType)this.PropObjDiagnosticsComm.L, val != 0);
                }
            }
            else if (e.PropertyId == IdConfig)
            {
                // The toggle comes from the current plug-and-play value. At 0 the word is rebuilt
                // from the stored settings, and at any other value it is cleared.
                try
                {
                    // Exceptions are swallowed here, so a failure while rebuilding from the
                    // configuration property never stops event handling.
                    this.TriggerUnplugAddress((DaliRealInputDeviceType)this.PropObjDiagnosticsComm.L, this.PropObjPlugAndPlay.L != 0);
                }
                catch (Exception)
                {
                }
            }
            else if (this.PropObjPlugAndPlay.L == 0)
            {
                // The setters are called with toggle set, so each change marks PropObjConfigValues
                // with K right away. Types not listed here, including None, fall through without
                // action.
                switch (this.InputDeviceType)
                {
                    case DaliRealInputDeviceType.ManualAnalogInput:
                    case DaliRealInputDeviceType.Encoder:
                    case DaliRealInputDeviceType.Buzzer:
                        // We can't handle those devices!
                        break;

                    case DaliRealInputDeviceType.ButtonSwitchInput:
                        if (e.PropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdBtnShortPress)
                        {
                            // Convert.ToByte throws OverflowException for values outside 0..255.
                            // This branch has no try block around it, so such an exception leaves
                            // P.
                            this.SetBtnShortPress(Convert.ToByte(e.Value), true);
                        }
                        else if (e.PropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdBtnLongPress)
                        {
                            this.SetBtnLongPress(Convert.ToByte(e.Value), true);
                        }
                        else if (e.PropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdBtnDoublePress)
                        {
                            this.SetBtnDoublePress(Convert.ToByte(e.Value), true);
                        }
                        else if (e.PropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdBtnSwitch)
                        {
                            this.SetBtnSwitch(Convert.ToByte(e.Value), true);
                        }

                        break;

                    case DaliRealInputDeviceType.MotionDetector:
                        if (e.PropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdPirBlockTimeMin)
                        {
                            this.SetPirBlockTimeMin(Convert.ToByte(e.Value), true);
                        }
                        else if (e.PropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdPirBlockTimeMax)
                        {
                            this.SetPirBlockTimeMax(Convert.ToByte(e.Value), true);
                        }
                        break;

                    case DaliRealInputDeviceType.LightSensor:
                        if (e.PropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdLsDelta)
                        {
                            this.SetLsDelta(Convert.ToByte(e.Value), true);
                        }
                        else if (e.PropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdLsSendTimeMin)
                        {
                            // Only the minimum send time is converted as a double, matching its
                            // 0.25 s steps; the maximum stays a byte.
                            this.SetLsSendTimeMin(Convert.ToDouble(e.Value), true);
                        }
                        else if (e.PropertyId == Torverex.Dali.DaliDevicePropertyIds.PropIdLsSendTimeMax)
                        {
                            this.SetLsSendTimeMax(Convert.ToByte(e.Value), true);
                        }
                        break;
                }

            }
        }

        /// <summary>
        /// Negative values become 0.
        /// </summary>
        public static uint PropExtRefreshInputDevice(int propValue)
        {
            // Example: -5 gives 0 and 7 gives 7.
            if (propValue >= 0)
            {
                return Convert.ToUInt32(propValue);
            }

            return 0;
        }

        /// <summary>
        /// Values above int.MaxValue saturate instead of overflowing.
        /// </summary>
        public static int ClampToInt(uint propValue)
        {
            // Example: 3000000000 gives int.MaxValue and 65535 gives 65535. UpdateLsLux and
            // UpdateBackgroundColor use it to pass the uint input value as an int.
            if (propValue <= int.MaxValue)
            {
                return Convert.ToInt32(propValue);
            }

            return int.MaxValue;
        }

        /// <summary>
        /// The DTR getters answer queries from the inherited bytes SP, VP and ZP, which the Dtr0,
        /// Dtr1 and Dtr2 special commands in HandleConfigOsmDaliLs write.
        /// </summary>
        protected byte GetDtr0()
        {
            return this.SP;
        }

        protected byte GetDtr1()
        {
            return this.VP;
        }

        protected byte GetDtr2()
        {
            return this.ZP;
        }

        protected byte GetStatus()
        {
            return this.PropObjStatus.L;
        }

        protected byte GetPlugAndPlayType()
        {
            // Answers with the diagnostics value rather than the configured input type.
            return this.PropObjDiagnosticsComm.L;
        }

        /// <summary>
        /// The three random address getters answer from the inherited bytes PP, KP and AP, high to
        /// low.
        /// </summary>
        protected byte GetRandomAddressH()
        {
            return this.PP;
        }

        protected byte GetRandomAddressM()
        {
            return this.KP;
        }

        protected byte GetRandomAddressL()
        {
            return this.AP;
        }

        /// <summary>
        /// The byte is decoded through GG.P, which writes the short address only on success, so a
        /// failed decode leaves the property as it is. This path writes PropObjShortAddress
        /// directly, while ProgramShortAddress goes through base.I.
        /// </summary>
        protected void StoreShortAddress(byte randomAddressL)
        {
            byte shortAddress = 0;

            if (GG.P(randomAddressL, ref shortAddress, false))
            {
                this.PropObjShortAddress.L = shortAddress;
            }
        }

        internal override void H()
        {

        }

        /// <summary>
        /// Only states P and W can advance, and only to the value 2 with state S. States S and K
        /// are left as they are.
        /// </summary>
        internal override void N()
        {
            switch ((DWP.YWP)this.PropObjValuesInitialized.L)
            {
                case DWP.YWP.P:
                case DWP.YWP.W:
                    // Values count as initialized once the device data is available and the
                    // configuration has been read back.
                    if (this.I && ((DH)this.PropObjConfig).L == DH.YH.S)
                    {
                        this.PropObjValuesInitialized.L((byte)2, DH.YH.S, false);
                    }
                    break;
                case DWP.YWP.S:
                    break;
                case DWP.YWP.K:
                    break;
            }
        }

        internal override void L()
        {
            base.L();
        }

        /// <summary>
        /// Status, and when asked the random address, are marked with state W before base.I
        /// receives the duration.
        /// </summary>
        internal override void E(long ticksFromDuration, bool resetRandomAddress)
        {
            ((DH)this.PropObjStatus).L = DH.YH.W;

            if (resetRandomAddress)
            {
                ((DH)this.PropObjRandomAddress).L = DH.YH.W;
            }

            base.I(ticksFromDuration);
        }

        private void SetBtnShortPress(byte value, bool toggle)
        {
            // Bit positions in the configuration word: short press 0, long press 3, double press
            // 6, switch 7.
            this.ButtonEventHoldingHelper(0, value != 0, toggle);
        }

        /// <summary>
        /// The long, double and switch setters differ from the short press setter only in the bit
        /// they pass to ButtonEventHoldingHelper.
        /// </summary>
        private void SetBtnLongPress(byte value, bool toggle)
        {
            this.ButtonEventHoldingHelper(3, value != 0, toggle);
        }

        private void SetBtnDoublePress(byte value, bool toggle)
        {
            this.ButtonEventHoldingHelper(6, value != 0, toggle);
        }

        private void SetBtnSwitch(byte value, bool toggle)
        {
            this.ButtonEventHoldingHelper(7, value != 0, toggle);
        }

        private void SetPirBlockTimeMin(byte value, bool toggle)
        {
            int pirBlockTime = this.PropObjConfigValues.L;

            // Motion block times share one 16-bit word: the minimum in the low byte, the maximum
            // in the high byte. The capability word gives the upper limit for each byte; zero
            // leaves the value unchanged.
            int max = this.PropObjConfig.L & 0xFF;

            if (max > 0)
            {
                if (value > max)
                {
                    value = (byte)max;
                }

                // Example: word 0x1E05, value 20 and a limit of 10 give 0x1E0A, so the high byte
                // survives.
                pirBlockTime = (value & 0xFF) | (pirBlockTime & 0xFF00);

                this.PropObjConfigValues.L = pirBlockTime;

                // With toggle clear the word is still updated but not marked; TriggerUnplugAddress
                // then marks it once after every field is set.
                if (toggle)
                {
                    ((DH)this.PropObjConfigValues).L = DH.YH.K;
                }
            }
        }

        private void SetPirBlockTimeMax(byte value, bool toggle)
        {
            int pirBlockTime = this.PropObjConfigValues.L;

            // Example: capability 0x3C0A allows up to 0x3C (60) for the maximum block time and up
            // to 0x0A (10) for the minimum.
            int max = (this.PropObjConfig.L & 0xFF00) >> 8;
            // A zero limit skips the write entirely, even when toggle is set.
            if (max > 0)
            {
                if (value > max)
                {
                    value = (byte)max;
                }

                // The value goes into the high byte and the low byte is kept, so setting the
                // maximum never disturbs the minimum.
                pirBlockTime = (value << 8) | (pirBlockTime & 0x00FF);

                this.PropObjConfigValues.L = pirBlockTime;

                if (toggle)
                {
                    ((DH)this.PropObjConfigValues).L = DH.YH.K;
                }
            }
        }

        private void SetLsDelta(byte value, bool toggle)
        {
            // Maps the 3..24 sensitivity range onto 0..7: 3 gives 0, 12 gives 3, 24 gives 7. A
            // value below 3 gives -1, which is raised to 0.
            int lsResp = (value / 3) - 1;

            if (lsResp < 0)
            {
                lsResp = 0;
            }

            if (lsResp > 7)
            {
                lsResp = 7;
            }

            // The local name matches the motion setters, but here it holds the whole configuration
            // word.
            int pirBlockTime = this.PropObjConfigValues.L;

            // Lowest three bits of the capability word hold the maximum for the sensitivity field;
            // zero means unsupported.
            int max = this.PropObjConfig.L & 0x07;
            if (max > 0)
            {
                // Example: a capability with low bits 0x05 and a delta of 24 gives 7, which is
                // limited to 5.
                if (lsResp > max)
                {
                    lsResp = (byte)max;
                }

                // 0xFFF8 keeps every bit above the 3-bit sensitivity field and also drops bits
                // above 15.
                pirBlockTime = (lsResp & 0x07) | (pirBlockTime & 0xFFF8);

                this.PropObjConfigValues.L = pirBlockTime;

                if (toggle)
                {
                    ((DH)this.PropObjConfigValues).L = DH.YH.K;
                }
            }
        }

        private void SetLsSendTimeMin(double value, bool toggle)
        {
            // Steps of 0.25 s, truncated: 1.6 gives 6, 15.75 gives 63, the top of the 6-bit field.
            int lsResp = (int)(value / 0.25);

            if (lsResp > 63)
            {
                lsResp = 63;
            }

            int pirBlockTime = this.PropObjConfigValues.L;

            // The capability word stores the maximum for this field in the same bit positions
            // (3..8); a zero maximum means the field is not supported and nothing is written.
            int max = (this.PropObjConfig.L >> 3) & 0x3F;
            if (max > 0)
            {
                // Example: capability bits 3..8 holding 40 limit 15.75 s (63 steps) to 40 steps.
                if (lsResp > max)
                {
                    lsResp = (byte)max;
                }

                // Bits 3..8 carry the value (mask 0x01F8); 0xFE07 keeps bits 0..2 and 9..15.
                // Example: 1.5 s gives 6, 6 << 3 = 0x30.
                pirBlockTime = (lsResp << 3) | (pirBlockTime & 0xFE07);
                this.PropObjConfigValues.L = pirBlockTime;

                if (toggle)
                {
                    ((DH)this.PropObjConfigValues).L = DH.YH.K;
                }
            }
        }

        private void SetLsSendTimeMax(byte value, bool toggle)
        {
            // Steps of 5, truncated: 27 gives 5, and 155 gives 31, the top of the 5-bit field.
            int lsResp = value / 5;

            if (lsResp > 31)
            {
                lsResp = 31;
            }

            int send = this.PropObjConfigValues.L;

            // Maximum for this field sits in bits 9..13 of the capability word; zero means
            // unsupported.
            int max = (this.PropObjConfig.L >> 9) & 0x1F;
            if (max > 0)
            {
                // Example: capability bits 9..13 holding 20 limit 155 (31 steps) to 20 steps.
                if (lsResp > max)
                {
                    lsResp = (byte)max;
                }

                // Bits 9..13 carry the value; 0x1FF keeps the lower nine bits, and bits 14..15 are
                // dropped. Example: 5 << 9 = 0x0A00.
                send = ((lsResp << 9) | (send & 0x1FF));

                this.PropObjConfigValues.L = send;

                if (toggle)
                {
                    ((DH)this.PropObjConfigValues).L = DH.YH.K;
                }
            }
        }

        /// <summary>
        /// Sets or clears one bit of the configuration word. With toggle set, the property is also
        /// marked for writing to the device.
        /// </summary>
        private void ButtonEventHoldingHelper(int item, bool value, bool toggle)
        {
            // Unlike the other setters there is no capability check, so a button bit is always
            // written.
            int buttonHold = this.PropObjConfigValues.L;

            buttonHold = GG.P(buttonHold, item, value);
            this.PropObjConfigValues.L = buttonHold;

            if (toggle)
            {
                ((DH)this.PropObjConfigValues).L = DH.YH.K;
            }
        }

        /// <summary>
        /// The reading passed in is already shifted to the configured resolution by UpdateLsLux.
        /// </summary>
        private void UpdateCurrentLuxValue(int luxValue)
        {
            // An empty or inverted lux range yields 0 and avoids a negative scale.
            if (this.PropObjLsLuxMin.L >= this.PropObjLsLuxMax.L)
            {
                this.PropObjLsLuxCurrent.L = 0;
                return;
            }
            
            // Linear scaling: reading / 2^resolution gives a fraction of the range. Example:
            // resolution 10, reading 512, range 0..800 gives 400 lux.
            double maxScalerValue = 1 << this.PropObjResolution.L;
            double rangeOfValues = this.PropObjLsLuxMax.L - this.PropObjLsLuxMin.L;
            double currentValue = (double)luxValue / maxScalerValue;
            // The cast truncates. Example: resolution 10, reading 1023 and range 0..800 give
            // 799.2, stored as 799, so the top of the range is never quite reached.
            this.PropObjLsLuxCurrent.L((int)(rangeOfValues * currentValue + this.PropObjLsLuxMin.L), DH.YH.S, false);
        }

        /// <summary>
        /// busForm serves only as a guard; the notification itself goes to this.Parent's tk with
        /// this device's short address.
        /// </summary>
        private void TriggerNotifyReflection(PCP busForm)
        {
            if (busForm?.tk == null)
            {
                return;
            }

            // Reflection is raised at most once every 5000 µs while the working-state data is
            // available.
            if (this.InWorkingStateAvailable && (this.resetTo < HighResolutionCounter.Microseconds))
            {
                this.Parent?.tk?.F(this.ShortAddress);
                // ResetAllDaliTimers sets this back to 0, which lets the next refresh notify at
                // once.
                this.resetTo = GG.P(HighResolutionCounter.Microseconds, 5000L);
            }
        }

        /// <summary>
        /// A frame for another protocol, address type or short address returns true without side
        /// effects. A missing tk returns false before anything changes.
        /// </summary>
        private bool HandlePlugAndPlay(BG command, PCP busForm)
        {
            if (command.ProtocolType != DaliProtocolType.SyrovioInput)
            {
                return true;
            }

            if (command.AddressType != DaliAddressType.Single)
            {
                return true;
            }

            if (command.Address != this.ShortAddress)
            {
                return true;
            }

            if (busForm?.tk == null)
            {
                return false;
            }

            // Bit 7 set: the low bits must equal this device's input type. Bit 7 clear: only 0 or
            // 1 is accepted. Anything else is rejected without setting the frame timer.
            if ((command.Data[1] & 0x80) == 0x80)
            {
                if ((command.Data[1] & ~0x80) != (byte)this.InputDeviceType)
                {
                    return false;
                }
            }
            else if ((command.Data[1] & ~0x80) > 0x01)
            {
                return false;
            }

            // The value stays 0 for input types without a case below, so those frames take the
            // else branch and only set the shorter highlight time.
            DaliInputSignalEventArgs.InputSignalType type = 0;

            switch (this.InputDeviceType)
            {
                case DaliRealInputDeviceType.ButtonSwitchInput:
                    type = DaliInputSignalEventArgs.InputSignalType.LogicalButtonSwitch;
                    break;

                case DaliRealInputDeviceType.MotionDetector:
                    type = DaliInputSignalEventArgs.InputSignalType.Motion;
                    // Every motion frame sets the motion flag again, whatever the first data byte
                    // holds.
                    this.PropObjPirMotion.L(0x01, DH.YH.S, true);
                    break;

                case DaliRealInputDeviceType.LightSensor:
                    // The first data byte is the high byte of the light reading. Above 8-bit
                    // resolution with high-resolution support, the full 16-bit value is read later
                    // through a queued job; otherwise the high byte alone is shifted into place.
                    this.PropObjEventHigh.L(command.Data[0], DH.YH.S, false);
                    if ((this.PropObjResolution.L > 8) && (this.PropObjLsHighResSupport.L > 0))
                    {
                        ((DH)this.PropObjInWorkingState).L = DH.YH.P;
                        this.UpdateJobQueue.Enqueue(new KWP(KWP.PWP.K, IdInWorkingState, null, DH.TH.P, false));
                    }
                    else
                    {
                        // Example: data byte 0x80 gives 0x8000, and at resolution 8 UpdateLsLux
                        // shifts it back down to 128.
                        this.PropObjInWorkingState.L = (uint)command.Data[0] << 8;
                        this.UpdateLsLux();
                    }

                    // A light sensor sends its signal through UpdateLsLux, so no generic input
                    // signal is raised here.
                    type = 0;
                    break;
            }

            if (type != 0)
            {
                // The event carries the first data byte, Bitmask (0) and Cylcles derived from the
                // current resolution.
                this.PropObjInputValue.L((uint)command.Data[0], DH.YH.S, false);

                busForm.tk.O(new DaliInputSignalEventArgs(type, busForm.tk.Id, this.DeviceId, busForm.tk.LineNo, command.ProtocolType,
                    command.Address, command.Data[0], this.Bitmask, this.Cylcles));

                // A button or motion signal keeps the red highlight for 5000 µs; the light sensor
                // path uses 1500 µs.
                this.diagnosticsEditTo = GG.P(HighResolutionCounter.Microseconds, this.diagnosticsEditTimeout);
            }
            else
            {
                this.diagnosticsEditTo = GG.P(HighResolutionCounter.Microseconds, this.setStatusTimeout);
            }

            return true;
        }

        /// <summary>
        /// With toggle set, every configuration bit is cleared and written. Otherwise the word is
        /// rebuilt from the stored per-type settings without marking each one, and it is marked
        /// once at the end. An unknown type returns before anything is marked.
        /// </summary>
        private void TriggerUnplugAddress(DaliRealInputDeviceType daliDeviceType, bool toggle)
        {
            // With toggle set, the type is not consulted, so even an unknown type clears and marks
            // the word.
            if (toggle)
            {
                this.PropObjConfigValues.L = 0;
                ((DH)this.PropObjConfigValues).L = DH.YH.K;
            }
            else
            {
                switch (daliDeviceType)
                {
                    case DaliRealInputDeviceType.ButtonSwitchInput:
                        this.SetBtnShortPress(this.PropObjBtnShortPress.L, false);
                        this.SetBtnLongPress(this.PropObjBtnLongPress.L, false);
                        this.SetBtnDoublePress(this.PropObjBtnDoublePress.L, false);
                        this.SetBtnSwitch(this.PropObjBtnSwitch.L, false);
                        break;

                    case DaliRealInputDeviceType.MotionDetector:
                        this.SetPirBlockTimeMin(this.PropObjPirBlockTimeMin.L, false);
                        this.SetPirBlockTimeMax(this.PropObjPirBlockTimeMax.L, false);
                        break;

                    case DaliRealInputDeviceType.LightSensor:
                        this.SetLsDelta(this.PropObjLsDelta.L, false);
                        this.SetLsSendTimeMin(this.PropObjLsTransmitTimeMin.L, false);
                        this.SetLsSendTimeMax(this.PropObjLsTransmitTimeMax.L, false);
                        break;

                    default:
                        return;
                }
            }

            ((DH)this.PropObjConfigValues).L = DH.YH.K;
        }

        /// <summary>
        /// Runs either directly from a light-sensor frame or from V after the queued working-state
        /// read.
        /// </summary>
        private void UpdateLsLux()
        {
            uint lux = this.PropObjInWorkingState.L;
            // The 16-bit reading is shifted down to the configured resolution. Example: resolution
            // 10 shifts by 6, so 0xFFC0 becomes 1023.
            int maxShift = 16 - this.PropObjResolution.L;
            // Casting to int first makes this an arithmetic shift. A uint above int.MaxValue would
            // come out negative; the input value is at most 65535.
            int currentLux = (int)lux >> maxShift;

            // The shifted reading becomes the input value. It is sent as the signal value and
            // later drives the grey level in UpdateBackgroundColor.
            this.PropObjInputValue.L((uint)currentLux, DH.YH.S, false);

            this.diagnosticsEditTo = GG.P(HighResolutionCounter.Microseconds, this.diagnosticsEditTimeout);

            PCP parent = this.Parent;
            // With no parent the event is skipped, but the input value, highlight time and lux
            // value are still updated.
            parent?.tk.O(new DaliInputSignalEventArgs(DaliInputSignalEventArgs.InputSignalType.LightSensorSolution, 
                parent.tk.Id, this.DeviceId, parent.tk.LineNo, DaliProtocolType.SyrovioInput, this.ShortAddress, ClampToInt(this.PropObjInputValue.L), this.Bitmask, this.Cylcles));

            // Lux scaling runs last, so the event carries the shifted reading while the lux
            // property gets the range-scaled value.
            this.UpdateCurrentLuxValue(currentLux);
        }

        private void UpdateBackgroundColor()
        {
            // Input types without a case below keep 0, meaning all channels and alpha are zero.
            uint argbVisualization = 0;
            byte red = 0;

            // Flips on every refresh, so the red highlight blinks while the highlight time has not
            // run out.
            toggleBackgroundColor = !toggleBackgroundColor;

            if (toggleBackgroundColor && (this.diagnosticsEditTo > HighResolutionCounter.Microseconds))
            {
                red = 255;
            }

            switch (this.InputDeviceType)
            {
                case DaliRealInputDeviceType.ButtonSwitchInput:
                    {
                        // Multi-press results clear the green state and pressed or toggle results
                        // set it; any other push value leaves it as it was.
                        DaliInputSignalEventArgs.PushValueType pushType = DaliInputSignalEventArgs.IntToPushValueType(ClampToInt(this.PropObjInputValue.L));

                        switch (pushType)
                        {
                            case DaliInputSignalEventArgs.PushValueType.ShortPress:
                            case DaliInputSignalEventArgs.PushValueType.DoublePress:
                            case DaliInputSignalEventArgs.PushValueType.LongPress:
                            case DaliInputSignalEventArgs.PushValueType.TripplePress:
                            case DaliInputSignalEventArgs.PushValueType.QuadruplePress:
                                {
                                    this.btnSwitchToggle = false;
                                    break;
                                }

                            case DaliInputSignalEventArgs.PushValueType.Pressed:
                            case DaliInputSignalEventArgs.PushValueType.Toggle:
                                {
                                    this.btnSwitchToggle = true;
                                    break;
                                }
                        }


                        // Red has priority over green. The green state holds between refreshes: a
                        // press clears it, and pressed or toggle sets it.
                        byte green = (byte)((red > 0) ? 0 : (this.btnSwitchToggle ? 255 : 0));

                        // Alpha is always 255 for the three handled types.
                        argbVisualization = DaliGeneric.ArgbToUInt(255, red, green, 0);
                    }
                    break;

                case DaliRealInputDeviceType.MotionDetector:
                    {
                        // A motion detector shows either red or black; it has no idle colour of
                        // its own.
                        argbVisualization = DaliGeneric.ArgbToUInt(255, red, 0, 0);
                    }
                    break;

                case DaliRealInputDeviceType.LightSensor:
                    {
                        // Scales the reading to grey 0..254. Example: resolution 8, value 128
                        // gives 128 * 254 / 256 = 127.
                        uint maxShift = 1U << this.PropObjResolution.L;
                        // The product stays below 2^32 because the input value is at most 65535.
                        // Example: resolution 10 and value 1023 give 1023 * 254 / 1024 = 253.
                        byte currentValue = ClampToByte(this.PropObjInputValue.L * 0xFE / maxShift);

                        if (red > 0)
                        {
                            argbVisualization = DaliGeneric.ArgbToUInt(255, red, 0, 0);
                        }
                        else
                        {
                            argbVisualization = DaliGeneric.ArgbToUInt(255, currentValue, currentValue, currentValue);
                        }
                    }
                    break;
            }

            // Only a change is flagged, so an unchanged colour raises no update.
            if (this.PropObjArgbVisualization.L != argbVisualization)
            {
                this.PropObjArgbVisualization.L = argbVisualization;
                ((DH)this.PropObjArgbVisualization).L = DH.YH.S;
            }
        }

        #region HandleConfigOsmDaliLs

        /// <summary>
        /// Handles the addressing sequence: the search address bytes are set first, then Compare,
        /// Withdraw and ProgramShortAddress act on them. Data[0] carries each command's byte.
        /// </summary>
        private bool HandleConfigOsmDaliLs(BG command, PCP busForm)
        {
            bool startFrameTime = true;
            GG.DaliOsmSpecialCommandType cmdType = (GG.DaliOsmSpecialCommandType)command.Command;

            switch (cmdType)
            {
                case GG.DaliOsmSpecialCommandType.Terminate:
                    {
                        // Terminate hands state P to base.BP, and Initialise below hands state K.
                        base.BP(DWP.TWP.P);

                        break;
                    }

                case GG.DaliOsmSpecialCommandType.Dtr0:
                    {
                        // Written here and answered later by QueryContentDtr0;
                        // StoreDtrAsShortAddress in HandleCommandAux also decodes this byte.
                        this.SP = command.Data[0];

                        break;
                    }

                case GG.DaliOsmSpecialCommandType.Initialise:
                    {
                        // Initialise and randomise apply only when sent twice, and randomise also
                        // obeys the bus option to ignore it.
                        if (command.IsSentTwice)
                        {
                            base.BP(DWP.TWP.K);
                        }

                        break;
                    }

                case GG.DaliOsmSpecialCommandType.Randomise:
                    {
                        // Unlike Initialise, this case reads busForm, so a randomise frame sent
                        // twice needs a bus form.
                        if (command.IsSentTwice && !busForm.IgnoreRandomiseDeviceCommand)
                        {
                            base.I();
                        }

                        break;
                    }

                case GG.DaliOsmSpecialCommandType.Compare:
                    {
                        // The search address is built from the three search bytes as H << 16 | M
                        // << 8 | L.
                        uint shortRandomAddress = (uint)this.WP << 16 | (uint)this.CP << 8 | this.RP;

                        if (base.I(shortRandomAddress))
                        {
                            // The first matching device creates the reply frame. If a reply
                            // already exists, another device answered too; that is marked as a
                            // second-slot response and the frame timer is not started.
                            if (busForm.SendResponseFrame == null)
                            {
                                // The reply byte is 0xFF; only its presence matters to the
                                // searching side.
                                busForm.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(0xFF, 0, 0, 8,
                                    DaliCommandFrame.GetTickCount(), 255, SignalDirection.ToEngine);
                            }
                            else
                            {
                                busForm.SendResponseFrame.ReflectionState = BusReflectionState.ResponseSecondSlot;
                                startFrameTime = false;
                            }
                        }

                        break;
                    }

                case GG.DaliOsmSpecialCommandType.Withdraw:
                    {
                        // Hands the inherited BP to this device's PP method.
                        this.PP(this.BP);

                        break;
                    }

                case GG.DaliOsmSpecialCommandType.SearchAddressH:
                    {
                        this.WP = command.Data[0];

                        break;
                    }

                case GG.DaliOsmSpecialCommandType.SearchAddressM:
                    {
                        this.CP = command.Data[0];

                        break;
                    }

                case GG.DaliOsmSpecialCommandType.SearchAddressL:
                    {
                        this.RP = command.Data[0];

                        break;
                    }

                case GG.DaliOsmSpecialCommandType.ProgramShortAddress:
                    {
                        byte randomAddressL = command.Data[0];
                        // 0xFF stays if the address byte can't be decoded, and the short address
                        // is then left unchanged.
                        byte shortAddress = 0xFF;

                        if (GG.P(randomAddressL, ref shortAddress, false))
                        {
                            base.I(this.BP, shortAddress);
                        }
                        break;
                    }

                case GG.DaliOsmSpecialCommandType.VerifyShortAddress:
                    {
                        // A zero result means no reply and the frame timer still starts; any other
                        // byte becomes the reply.
                        byte shortAddress = this.zx(command.Address);

                        if (shortAddress != 0)
                        {
                            busForm.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(shortAddress, 0, 0, 8,
                                DaliCommandFrame.GetTickCount(), 255, SignalDirection.ToEngine);
                            startFrameTime = false;
                        }
                        break;
                    }

                case GG.DaliOsmSpecialCommandType.QueryShortAddress:
                    {
                        // Same rule as the verify case: the reply goes out only when aaa returns a
                        // nonzero byte.
                        byte physSel = this.aaa(this.BP);

                        if (physSel != 0)
                        {
                            busForm.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(physSel, 0, 0, 8,
                                DaliCommandFrame.GetTickCount(), 255, SignalDirection.ToEngine);
                            startFrameTime = false;
                        }
                        break;
                    }

                case GG.DaliOsmSpecialCommandType.Dtr1:
                    {
                        this.VP = command.Data[0];
                        break;
                    }

                case GG.DaliOsmSpecialCommandType.Dtr2:
                    {
                        this.ZP = command.Data[0];
                        break;
                    }

                // Both cases accept the command without effect, and the frame timer still starts.
                case GG.DaliOsmSpecialCommandType.PhysicalSelection:
                    {
                        break;
                    }

                case GG.DaliOsmSpecialCommandType.WriteMemoryLocation:
                    {
                        break;
                    }
            }

            return startFrameTime;
        }

        #endregion

        #region HandleCommandAux

        /// <summary>
        /// Queries answer one byte through a reply frame on busForm. The listed commands below are
        /// accepted with no effect.
        /// </summary>
        private bool HandleCommandAux(BG command, PCP busForm)
        {
            bool startFrameTime = true;
            GG.QG cmdType = (GG.QG)command.Command;

            switch (cmdType)
            {
                case GG.QG.IdentifyDevices:
                case GG.QG.IdentifySelectedDevice:
                case GG.QG.DeliveryReset:
                case GG.QG.EnableWriteMemory:
                case GG.QG.QueryDeviceError:
                case GG.QG.QueryInTheLoop:
                case GG.QG.QueryChannelSize:
                case GG.QG.QueryMasterResolution:
                case GG.QG.ReadMemoryLocation:
                    {
                        break;
                    }

                case GG.QG.Reset:
                    {
                        // Only the quiescent deadline and the reflection deadline are cleared; the
                        // highlight deadline and colour toggles keep their values.
                        this.ResetAllDaliTimers();
                        break;
                    }

                case GG.QG.EnableSignal:
                    {
                        // Zero means signalling is enabled; long.MaxValue disables it for good; a
                        // time stamp keeps quiescent mode on until then.
                        this.quiescentMicroTime = 0;
                        break;
                    }

                case GG.QG.DisableSignal:
                    {
                        this.quiescentMicroTime = long.MaxValue;
                        break;
                    }

                case GG.QG.StartQuiescentMode:
                    {
                        // Quiescent mode ends one minute from now unless it is stopped sooner.
                        this.quiescentMicroTime = TimeUtils.AddMinutesToMicros(HighResolutionCounter.Microseconds, 1L);
                        break;
                    }

                case GG.QG.StopQuiescentMode:
                    {
                        this.quiescentMicroTime = 0;
                        break;
                    }

                case GG.QG.StoreDtrAsShortAddress:
                    {
                        // Storing the short address needs the command sent twice; the DTR0 byte is
                        // decoded first and nothing changes if that fails.
                        if (command.IsSentTwice)
                        {
                            this.StoreShortAddress(this.SP);
                        }
                        break;
                    }

                case GG.QG.QueryStatus:
                    {
                        // The answer is built only when the helper does not report an existing
                        // reply, so the first reply frame is kept.
                        if (!DWP.I(busForm.SendResponseFrame, ref startFrameTime))
                        {
                            busForm.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(this.GetStatus(), 0, 0, 8,
                                            DaliCommandFrame.GetTickCount(), 255, SignalDirection.ToEngine);
                        }
                        break;
                    }

                // The remaining query cases follow the same guard as QueryStatus and differ only
                // in the getter that supplies the reply byte.
                case GG.QG.QuerySignalGenerationEnabled:
                    {
                        if (!DWP.I(busForm.SendResponseFrame, ref startFrameTime))
                        {
                            busForm.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(this.GetSignalGenerationEnabled(), 0, 0, 8,
                                            DaliCommandFrame.GetTickCount(), 255, SignalDirection.ToEngine);
                        }
                        break;
                    }

                case GG.QG.QueryQuiescentModeEnabled:
                    {
                        if (!DWP.I(busForm.SendResponseFrame, ref startFrameTime))
                        {
                            busForm.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(this.GetQuiescentModeEnabled(), 0, 0, 8,
                                            DaliCommandFrame.GetTickCount(), 255, SignalDirection.ToEngine);
                        }
                        break;
                    }

                case GG.QG.QueryMissingShortAddress:
                    {
                        if (!DWP.I(busForm.SendResponseFrame, ref startFrameTime))
                        {
                            busForm.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(this.GetMissingShortAddress(), 0, 0, 8,
                                             DaliCommandFrame.GetTickCount(), 255, SignalDirection.ToEngine);
                        }
                        break;
                    }

                case GG.QG.QueryVersionNumber:
                    {
                        if (!DWP.I(busForm.SendResponseFrame, ref startFrameTime))
                        {
                            busForm.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(this.GetVersionNumber(), 0, 0, 8,
                                            DaliCommandFrame.GetTickCount(), 255, SignalDirection.ToEngine);
                        }
                        break;
                    }

                case GG.QG.QueryContentDtr0:
                    {
                        if (!DWP.I(busForm.SendResponseFrame, ref startFrameTime))
                        {
                            busForm.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(this.GetDtr0(), 0, 0, 8,
                                            DaliCommandFrame.GetTickCount(), 255, SignalDirection.ToEngine);
                        }
                        break;
                    }

                case GG.QG.QueryPlugAndPlayType:
                    {
                        if (!DWP.I(busForm.SendResponseFrame, ref startFrameTime))
                        {
                            busForm.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(this.GetPlugAndPlayType(), 0, 0, 8,
                                            DaliCommandFrame.GetTickCount(), 255, SignalDirection.ToEngine);
                        }
                        break;
                    }

                case GG.QG.QueryContentDtr1:
                    {
                        if (!DWP.I(busForm.SendResponseFrame, ref startFrameTime))
                        {
                            busForm.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(this.GetDtr1(), 0, 0, 8,
                                            DaliCommandFrame.GetTickCount(), 255, SignalDirection.ToEngine);
                        }
                        break;
                    }

                case GG.QG.QueryContentDtr2:
                    {
                        if (!DWP.I(busForm.SendResponseFrame, ref startFrameTime))
                        {
                            busForm.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(this.GetDtr2(), 0, 0, 8,
                                            DaliCommandFrame.GetTickCount(), 255, SignalDirection.ToEngine);
                        }
                        break;
                    }

                case GG.QG.QueryConfigurationFeatureHigh:
                    {
                        if (!DWP.I(busForm.SendResponseFrame, ref startFrameTime))
                        {
                            busForm.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(this.GetConfigurationFeatureHigh(), 0, 0, 8,
                                            DaliCommandFrame.GetTickCount(), 255, SignalDirection.ToEngine);
                        }
                        break;
                    }

                case GG.QG.QueryConfigurationFeatureLow:
                    {
                        if (!DWP.I(busForm.SendResponseFrame, ref startFrameTime))
                        {
                            busForm.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(this.GetConfigurationFeatureLow(), 0, 0, 8,
                                            DaliCommandFrame.GetTickCount(), 255, SignalDirection.ToEngine);
                        }
                        break;
                    }

                case GG.QG.QueryEventHigh:
                    {
                        if (!DWP.I(busForm.SendResponseFrame, ref startFrameTime))
                        {
                            busForm.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(this.GetEventHigh(), 0, 0, 8,
                                            DaliCommandFrame.GetTickCount(), 255, SignalDirection.ToEngine);
                        }
                        break;
                    }

                case GG.QG.QueryEventLow:
                    {
                        if (!DWP.I(busForm.SendResponseFrame, ref startFrameTime))
                        {
                            busForm.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(this.GetEventLow(), 0, 0, 8,
                                            DaliCommandFrame.GetTickCount(), 255, SignalDirection.ToEngine);
                        }
                        break;
                    }

                case GG.QG.QueryRandomAddressH:
                    {
                        if (!DWP.I(busForm.SendResponseFrame, ref startFrameTime))
                        {
                            busForm.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(this.GetRandomAddressH(), 0, 0, 8,
                                            DaliCommandFrame.GetTickCount(), 255, SignalDirection.ToEngine);
                        }
                        break;
                    }

                case GG.QG.QueryRandomAddressM:
                    {
                        if (!DWP.I(busForm.SendResponseFrame, ref startFrameTime))
                        {
                            busForm.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(this.GetRandomAddressM(), 0, 0, 8,
                                            DaliCommandFrame.GetTickCount(), 255, SignalDirection.ToEngine);
                        }
                        break;
                    }

                case GG.QG.QueryRandomAddressL:
                    {
                        if (!DWP.I(busForm.SendResponseFrame, ref startFrameTime))
                        {
                            busForm.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(this.GetRandomAddressL(), 0, 0, 8,
                                            DaliCommandFrame.GetTickCount(), 255, SignalDirection.ToEngine);
                        }
                        break;
                    }
            }

            return startFrameTime;
        }

        private byte GetMissingShortAddress()
        {
            // Short addresses are 0..63; any other value counts as missing and answers 255.
            return (byte)(this.ShortAddress < 64 ? 0 : 255);
        }

        private byte GetEventHigh()
        {
            // Answers the high byte last written by a light-sensor frame or by the property
            // itself.
            return this.PropObjEventHigh.L;
        }

        private byte GetEventLow()
        {
            return this.PropObjEventLow.L;
        }

        /// <summary>
        /// Only bit 3 of each configuration byte is answered, so the reply is 0 or 8.
        /// </summary>
        private byte GetConfigurationFeatureLow()
        {
            // Example: a word of 0x000C answers 8, and a word of 0x0007 answers 0.
            return (byte)(this.PropObjConfig.L & 8);
        }

        private byte GetConfigurationFeatureHigh()
        {
            // Example: a word of 0x0800 shifts to 0x08 and answers 8, and a word of 0x0400 answers
            // 0.
            return (byte)((this.PropObjConfig.L >> 8) & 8);
        }

        /// <summary>
        /// A time not yet reached, including disabled signalling, gives 255; zero or a past
        /// deadline gives 0. The signal-generation query answers 0 after a past deadline or
        /// disabled signalling, and 255 otherwise.
        /// </summary>
        private byte GetQuiescentModeEnabled()
        {
            // Example: a deadline one minute ahead gives 255, and once the counter passes it the
            // answer becomes 0.
            if (this.quiescentMicroTime != 0 && this.quiescentMicroTime >= HighResolutionCounter.Microseconds)
            {
                return 255;
            }

            return 0;
        }

        private void ResetAllDaliTimers()
        {
            this.quiescentMicroTime = 0;
            this.resetTo = 0;
        }

        private byte GetSignalGenerationEnabled()
        {
            // long.MaxValue comes only from DisableSignal, and it is checked first because it
            // would otherwise count as a deadline not yet reached.
            if (this.quiescentMicroTime == long.MaxValue)
            {
                return 0;
            }

            if (this.quiescentMicroTime != 0)
            {
                if (this.quiescentMicroTime >= HighResolutionCounter.Microseconds)
                {
                    return 255;
                }

                return 0;
            }

            return 255;
        }

        private byte GetVersionNumber()
        {
            // The inherited version property whose getter sequence the constructor set to WK.
            return this.PropObjVersionNo.L;
        }
        #endregion

        #endregion
    }
}
