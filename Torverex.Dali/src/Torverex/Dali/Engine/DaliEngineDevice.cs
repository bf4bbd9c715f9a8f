using System;
using System.Collections.Generic;
using Torverex.Base.Utils;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;
using DaliStdSpecialCommandType = Torverex.Dali.Engine.DaliCommandHelper.DaliStdSpecialCommandType;
using DaliStdGenericCommandType = Torverex.Dali.Engine.DaliCommandHelper.DaliStdGenericCommandType;
using ValueStateType = Torverex.Dali.Engine.PropertyObject.ValueStateType;
using PriorityType = Torverex.Dali.Engine.PropertyObject.PriorityType;
using RefreshMode = Torverex.Dali.Engine.PropertyObject.RefreshMode;
using DaliCommandSequenceType = Torverex.Dali.Engine.DaliCommandSequence.DaliCommandSequenceType;

namespace Torverex.Dali.Engine
{
    /// <summary>
    /// This is DaliEngineDevice device class.
    /// </summary>
    internal sealed class DaliEngineDevice : DaliEngineDeviceBase
    {
        public static int InstanceCount;

        /// <summary>
        /// Requested level: SetTargetLevel writes it, clamped into MinLevel..MaxLevel unless it is
        /// 0, and its setter sequence Std1SetArcValue sends it to gear; it has no getter sequence
        /// of its own.
        /// </summary>
        internal readonly BytePropertyObject PropObjTargetArcValue;
        /// <summary>
        /// Level read back from gear with Std1GetArcValue at high priority; OnPropertyChanged
        /// copies a change of it into the simulated current level, last active level and target.
        /// </summary>
        internal readonly BytePropertyObject PropObjActualLevel;
        /// <summary>
        /// Backing store for ActualArcValue, the level the simulation regards as current; nothing
        /// reads or writes it on the bus, so only this class and UpdateCurrentLevel change it.
        /// </summary>
        internal readonly BytePropertyObject PropObjCurrentLevel;
        /// <summary>
        /// Level that GoToLastActiveLevel recalls; the LastActiveLevel setter keeps it within
        /// 1..254 by dropping 0 and 255.
        /// </summary>
        internal readonly BytePropertyObject PropObjLastActiveLevel;
        /// <summary>
        /// Lower bound used by SetTargetLevel, UpdateCurrentLevel, ClampToMinMax and the LimitError
        /// flag; 0 is exempt from it everywhere it is applied.
        /// </summary>
        internal readonly BytePropertyObject PropObjMinLevel;
        internal readonly BytePropertyObject PropObjMaxLevel;
        internal readonly BytePropertyObject PropObjSystemFailureLevel;
        internal readonly BytePropertyObject PropObjPowerOnLevel;
        /// <summary>
        /// Fade time code 0..15; 0 lets the extended fade time decide the duration, as the
        /// FadeTimeInMilliSeconds getter shows.
        /// </summary>
        internal readonly BytePropertyObject PropObjFadeTime;
        /// <summary>
        /// Fade rate code 0..15, used by Up, Down and GetFadeTimeFadeRateReply; the FadeRate setter
        /// never stores 0.
        /// </summary>
        internal readonly BytePropertyObject PropObjFadeRate;
        /// <summary>
        /// Packed byte: base in bits 0-3 and multiplier in bits 4-6, read apart by
        /// ExtendedFadeTimeBase and ExtendedFadeTimeMultiplier.
        /// </summary>
        internal readonly BytePropertyObject PropObjExtendedFadeTime;
        /// <summary>
        /// Holds status bits 1 and 7 (mask 130), the same bits LampFailure and PowerCycleSeen read;
        /// OnPropertyChanged refreshes it after each status read.
        /// </summary>
        internal readonly BytePropertyObject PropObjStatusError;
        /// <summary>
        /// Colour temperature range limits, both kept between 2000 and 20000; the constructor
        /// starts the minimum at 2000 and the maximum at 20000.
        /// </summary>
        internal readonly UIntPropertyObject PropObjTemperatureKelvinMin;
        internal readonly UIntPropertyObject PropObjTemperatureKelvinMax;
        internal readonly BytePropertyObject PropObjBallastColorType;
        /// <summary>
        /// Power computed by UpdateLuminanceAndPower from the current level, interpolated between
        /// PropObjElectricPowerMin and PropObjElectricPowerMax.
        /// </summary>
        internal readonly DoublePropertyObject PropObjElectricPowerCurrent;
        /// <summary>
        /// Power reported while the level is below the minimum level's percentage; starts at 5.
        /// </summary>
        internal readonly DoublePropertyObject PropObjElectricPowerLightOff;
        internal readonly DoublePropertyObject PropObjElectricPowerMin;
        internal readonly DoublePropertyObject PropObjElectricPowerMax;
        /// <summary>
        /// Percentage (0..100) of the last level passed to SetLevel, through the current dimming
        /// curve.
        /// </summary>
        internal readonly DoublePropertyObject PropObjLuminancePercentCurrent;
        /// <summary>
        /// Sixteen scene levels indexed 0..15; a value of 255 marks a scene the device is not part
        /// of, and the scene code skips it.
        /// </summary>
        internal readonly List<BytePropertyObject> PropObjScenes;
        internal readonly BytePropertyObject PropObjOperatingMode;
        internal readonly BytePropertyObject PropObjLightSourceType;
        internal readonly BytePropertyObject PropObjManufacturerSpecificMode;
        /// <summary>
        /// Simulated light output; every level, colour and temperature change ends in one of its
        /// FadeTo methods, and ProcessUnreadFsmResults and OnConnectionLost update it.
        /// </summary>
        internal readonly DaliLightOutputSimulation LightOutput;

        /// <summary>
        /// Timestamp in microseconds at which the lamp-failure blink toggles next; 0 makes the next
        /// ProcessUnreadFsmResults call toggle at once.
        /// </summary>
        private long TimerEndBlink;
        private bool TimerBlinkOn;
        /// <summary>
        /// True when SimulationActive(true) saved and zeroed a valid fade time, so
        /// SimulationActive(false) knows to restore SavedFadeTime.
        /// </summary>
        private bool ActualFadeTimeUsed;
        /// <summary>
        /// Current level saved when simulation starts and restored, without fade, when it stops.
        /// </summary>
        private byte SavedActualLevelDuringStandby;
        private byte SavedFadeTime;
        /// <summary>
        /// Copy of the FadeRunning flag, kept apart from the status bit, because SetStatusBit
        /// leaves the status unchanged on non-simulator devices; OnPropertyChanged reads this
        /// field.
        /// </summary>
        private bool fadeRunning;
        /// <summary>
        /// Chooses how GetFadingTimeInMicroSecs picks a duration; the step and up/down commands set
        /// it to NoFade around their SetLevel call and back to FadeInPwm afterwards.
        /// </summary>
        private LookupTableFadeUsageType lookupTableFadeUsage;
        /// <summary>
        /// Selects whether SetLevel and GoToScene fade intensity only, intensity with colour
        /// temperature, or RGB values from the DT8 device.
        /// </summary>
        internal BrightnessColorControlMode ColorControlMode;

        #region Private data/types
        /// <summary>
        /// One behaviour object per device type; AddRealDevice fills it (DT6 and DT8 only) and it
        /// drives device-type replies, extended commands and colour handling.
        /// </summary>
        private readonly Dictionary<DaliRealBallastDeviceType, DaliEngineRealDevice> realDevices = new Dictionary<DaliRealBallastDeviceType, DaliEngineRealDevice>();
        /// <summary>
        /// Device type enabled by the previous EnableDeviceType frame; SimulateFrame overwrites it
        /// after every frame, so it stays set for exactly one following frame.
        /// </summary>
        protected DaliRealBallastDeviceType activeDeviceType = DaliRealBallastDeviceType.None;
        internal enum BrightnessColorControlMode { LuminousFlux, ColourTemperature, RedGreenBlueWhite }
        /// <summary>
        /// FadeInPwm uses the configured fade time, NoFade uses a fixed short value and
        /// AutoFadeInProgress yields 0 in GetFadingTimeInMicroSecs.
        /// </summary>
        private enum LookupTableFadeUsageType { FadeInPwm, NoFade, AutoFadeInProgress }
        #endregion

        /// <summary>
        /// Creates every property object on the shared Properties collection, each with its id,
        /// initial value state, set and get command sequences, priority and limits, then places
        /// identity values into memory cells.
        /// </summary>
        public DaliEngineDevice(byte shortAddress, uint serialNumber, Guid deviceGuid, DaliDeviceState deviceState, bool isSimulated, bool isPersistent, DaliDeviceType deviceType)
            : base(DaliProtocolType.DaliStandard, shortAddress, serialNumber, deviceGuid, deviceState, isSimulated, isPersistent, deviceType)
        {
            lookupTableFadeUsage = LookupTableFadeUsageType.FadeInPwm;
            fadeRunning = false;
            ColorControlMode = BrightnessColorControlMode.LuminousFlux;
            LightOutput = new DaliLightOutputSimulation(this);
            // A device with serial number 0 counts as available even when it is not online.
            IsAvailable = deviceState == DaliDeviceState.Online || serialNumber == 0u;
            TimerEndBlink = 0L;
            TimerBlinkOn = false;
            // The random address and version number come from the base class; only their read
            // sequences and priority are set here.
            PropObjRandomAddress.GetterDaliCommandSequenceType = DaliCommandSequenceType.Std1GetRandomAddress;
            PropObjRandomAddress.Priority = PriorityType.Normal;
            PropObjVersionNo.GetterDaliCommandSequenceType = DaliCommandSequenceType.Std1GetVersionNo;
            // Group membership is a 16-bit mask with limit 65535, written with Std1SetGroup and
            // read with Std1GetGroup at deferred priority.
            PropObjMemberOfGroups = new UIntPropertyObject(Properties, DaliDevicePropertyIds.PropIdMemberOfGroups, ValueStateType.Undefined, DaliCommandSequenceType.Std1SetGroup, DaliCommandSequenceType.Std1GetGroup, 0u, 0u, 65535u, PriorityType.Deferred, 0u, true, (byte)255, null);
            PropObjTargetArcValue = new BytePropertyObject(Properties, DaliDevicePropertyIds.PropIdTargetLevel, ValueStateType.Undefined, DaliCommandSequenceType.Std1SetArcValue, DaliCommandSequenceType.None, (byte)0, (byte)0, (byte)254, PriorityType.Normal, 0u, true, (byte)255, null);
            PropObjActualLevel = new BytePropertyObject(Properties, DaliDevicePropertyIds.PropIdActualLevel, ValueStateType.Undefined, DaliCommandSequenceType.None, DaliCommandSequenceType.Std1GetArcValue, (byte)0, (byte)0, (byte)254, PriorityType.High, 0u, false, (byte)255, null);
            PropObjCurrentLevel = new BytePropertyObject(Properties, DaliDevicePropertyIds.PropIdCurrentLevel, ValueStateType.Undefined, DaliCommandSequenceType.None, DaliCommandSequenceType.None, (byte)0, (byte)0, (byte)254, PriorityType.None, 0u, false, (byte)255, null);
            PropObjLastActiveLevel = new BytePropertyObject(Properties, DaliDevicePropertyIds.PropIdLastActiveLevel, ValueStateType.Undefined, DaliCommandSequenceType.None, DaliCommandSequenceType.None, (byte)254, (byte)1, (byte)254, PriorityType.None, 0u, false, (byte)255, null);
            PropObjMinLevel = new BytePropertyObject(Properties, DaliDevicePropertyIds.PropIdMinLevel, ValueStateType.ReadPending, DaliCommandSequenceType.Std1SetMinLevel, DaliCommandSequenceType.Std1GetMinLevel, (byte)0, (byte)0, (byte)254, PriorityType.Normal, 0u, true, (byte)255, null);
            PropObjMaxLevel = new BytePropertyObject(Properties, DaliDevicePropertyIds.PropIdMaxLevel, ValueStateType.ReadPending, DaliCommandSequenceType.Std1SetMaxLevel, DaliCommandSequenceType.Std1GetMaxLevel, (byte)0, (byte)0, (byte)254, PriorityType.Normal, 0u, true, (byte)255, null);
            // System failure and power-on levels allow up to 255, unlike the arc level properties
            // whose limit is 254.
            PropObjSystemFailureLevel = new BytePropertyObject(Properties, DaliDevicePropertyIds.PropIdSystemFailureLevel, GetInitialValueState(), DaliCommandSequenceType.Std1SetSystemFailureLevel, DaliCommandSequenceType.Std1GetSystemFailureLevel, (byte)0, (byte)0, (byte)255, PriorityType.Normal, 0u, true, (byte)255, null);
            PropObjPowerOnLevel = new BytePropertyObject(Properties, DaliDevicePropertyIds.PropIdPowerOnLevel, GetInitialValueState(), DaliCommandSequenceType.Std1SetPowerOnLevel, DaliCommandSequenceType.Std1GetPowerOnLevel, (byte)0, (byte)0, (byte)255, PriorityType.Normal, 0u, true, (byte)255, null);
            PropObjFadeTime = new BytePropertyObject(Properties, DaliDevicePropertyIds.PropIdFadeTime, ValueStateType.ReadPending, DaliCommandSequenceType.Std1SetFadeTime, DaliCommandSequenceType.Std1GetFadeTime, (byte)0, (byte)0, (byte)15, PriorityType.Normal, 0u, true, (byte)255, null);
            PropObjFadeRate = new BytePropertyObject(Properties, DaliDevicePropertyIds.PropIdFadeRate, ValueStateType.ReadPending, DaliCommandSequenceType.Std1SetFadeRate, DaliCommandSequenceType.Std1GetFadeRate, (byte)0, (byte)0, (byte)15, PriorityType.Normal, 0u, true, (byte)255, null);
            PropObjBallastColorType = new BytePropertyObject(Properties, DaliDevicePropertyIds.PropIdBallastColorType, ValueStateType.Undefined, DaliCommandSequenceType.None, DaliCommandSequenceType.None, (byte)0, (byte)0, (byte)8, PriorityType.Normal, 0u, false, (byte)255, null);
            // The status byte is read with Std1GetStatus and marked volatile; the flag properties
            // further down each map to one of its bits.
            PropObjStatus = new BytePropertyObject(Properties, DaliDevicePropertyIds.PropIdStatus, GetInitialValueState(), DaliCommandSequenceType.None, DaliCommandSequenceType.Std1GetStatus, (byte)0, (byte)0, (byte)255, PriorityType.Normal, 0u, false, (byte)255, null) { IsVolatile = true };
            PropObjLuminancePercentCurrent = new DoublePropertyObject(Properties, DaliDevicePropertyIds.PropIdLuminancePercentCurrent, ValueStateType.Undefined, DaliCommandSequenceType.None, DaliCommandSequenceType.None, 0d, 0d, 100d, PriorityType.None, 0u, true, (byte)255, null, 1e-05);
            PropObjElectricPowerCurrent = new DoublePropertyObject(Properties, DaliDevicePropertyIds.PropIdElectricPowerCurrent, ValueStateType.Undefined, DaliCommandSequenceType.None, DaliCommandSequenceType.None, 0d, 0d, double.MaxValue, PriorityType.None, 0u, true, (byte)255, null, 1e-05);
            PropObjElectricPowerLightOff = new DoublePropertyObject(Properties, DaliDevicePropertyIds.PropIdElectricPowerLightOff, ValueStateType.Undefined, DaliCommandSequenceType.None, DaliCommandSequenceType.None, 5d, 0d, double.MaxValue, PriorityType.None, 0u, false, (byte)255, null, 1e-05);
            PropObjElectricPowerMin = new DoublePropertyObject(Properties, DaliDevicePropertyIds.PropIdElectricPowerMin, ValueStateType.Undefined, DaliCommandSequenceType.None, DaliCommandSequenceType.None, 10d, 0d, double.MaxValue, PriorityType.None, 0u, false, (byte)255, null, 1e-05);
            PropObjElectricPowerMax = new DoublePropertyObject(Properties, DaliDevicePropertyIds.PropIdElectricPowerMax, ValueStateType.Undefined, DaliCommandSequenceType.None, DaliCommandSequenceType.None, 20d, 0d, double.MaxValue, PriorityType.None, 0u, false, (byte)255, null, 1e-05);
            PropObjStatusError = new BytePropertyObject(Properties, DaliDevicePropertyIds.PropIdStatusError, GetInitialValueState(), DaliCommandSequenceType.None, DaliCommandSequenceType.None, (byte)0, (byte)0, (byte)255, PriorityType.None, 0u, true, (byte)255, null);
            PropObjScenes = new List<BytePropertyObject>();
            // Scene ids are PropIdSceneX followed by the number 0..15, and each scene gets a
            // dictionary holding its number as a byte alongside the Std1SetSceneLevel sequence.
            for (int sceneNumber = 0; sceneNumber < 16; sceneNumber++)
            {
                PropObjScenes.Add(new BytePropertyObject(Properties, DaliDevicePropertyIds.PropIdSceneX + sceneNumber.ToString(), GetInitialValueState(), DaliCommandSequenceType.Std1SetSceneLevel, DaliCommandSequenceType.None, (byte)255, (byte)0, (byte)255, PriorityType.Normal, 0u, false, (byte)255, new Dictionary<string, object>() { [""] = (byte)sceneNumber }));
            }
            // Extended fade time is the only one here using version-2 sequences
            // (Std2SetExtendedFadeTime, Std2GetExtendedFadeTime).
            PropObjExtendedFadeTime = new BytePropertyObject(Properties, DaliDevicePropertyIds.PropIdExtendedFadeTime, GetInitialValueState(), DaliCommandSequenceType.Std2SetExtendedFadeTime, DaliCommandSequenceType.Std2GetExtendedFadeTime, (byte)0, (byte)0, (byte)255, PriorityType.Normal, 0u, false, (byte)255, null);
            PropObjOperatingMode = new BytePropertyObject(Properties, DaliDevicePropertyIds.PropIdOperatingMode, ValueStateType.Undefined, DaliCommandSequenceType.None, DaliCommandSequenceType.None, (byte)0, (byte)0, (byte)255, PriorityType.None, 0u, false, (byte)255, null);
            PropObjLightSourceType = new BytePropertyObject(Properties, DaliDevicePropertyIds.PropIdLightSourceType, ValueStateType.Undefined, DaliCommandSequenceType.None, DaliCommandSequenceType.None, (byte)0, (byte)0, (byte)255, PriorityType.None, 0u, false, (byte)255, null);
            PropObjManufacturerSpecificMode = new BytePropertyObject(Properties, DaliDevicePropertyIds.PropIdManufacturerSpecificMode, ValueStateType.Undefined, DaliCommandSequenceType.None, DaliCommandSequenceType.None, (byte)0, (byte)0, (byte)255, PriorityType.None, 0u, false, (byte)255, null);
            // Assigns non-overlapping cell ranges: GTIN cells 3-8, firmware major 9, minor 10 and
            // identifier 11-14.
            PropObjGtin.CellIndex = 3;
            PropObjGtin.CellCount = 6;
            PropObjFirmwareMajor.CellIndex = 9;
            PropObjFirmwareMajor.CellCount = 1;
            PropObjFirmwareMinor.CellIndex = 10;
            PropObjFirmwareMinor.CellCount = 1;
            PropObjId.CellIndex = 11;
            PropObjId.CellCount = 4;
            // Both temperature limits are bounded to 2000..20000; the minimum starts at 2000 and
            // the maximum at 20000.
            PropObjTemperatureKelvinMin = new UIntPropertyObject(Properties, DaliDevicePropertyIds.PropIdTemperatureKelvinMin, ValueStateType.Undefined, DaliCommandSequenceType.None, DaliCommandSequenceType.None, 2000u, 2000u, 20000u, PriorityType.None, 0u, false, (byte)255, null);
            PropObjTemperatureKelvinMax = new UIntPropertyObject(Properties, DaliDevicePropertyIds.PropIdTemperatureKelvinMax, ValueStateType.Undefined, DaliCommandSequenceType.None, DaliCommandSequenceType.None, 20000u, 2000u, 20000u, PriorityType.None, 0u, false, (byte)255, null);
        }

        /// <summary>
        /// Full blink period; ProcessUnreadFsmResults toggles every half of it, so 1000 gives a
        /// toggle every 500 ms.
        /// </summary>
        public static readonly int DaliEngineDevice_BlinkTimerInMs = 1000;

        /// <summary>
        /// Set in the constructor here; IsFsmGroupSet, SetFsmGroup, AddToGroup and RemoveFromGroup
        /// all work on its low 16 bits.
        /// </summary>
        public UIntPropertyObject PropObjMemberOfGroups { get; protected set; }

        public BytePropertyObject PropObjDeviceExtensionType { get; protected set; }

        /// <summary>
        /// Gets the fade time in milliseconds, taking the extended fade time into account.
        /// </summary>
        public uint FadeTimeInMilliSeconds
        {
            // When the fade time is non-zero or the extended value is 0, the standard 0..15 fade
            // time code decides the result.
            get
            {
                if (PropObjFadeTime.ObjectValue == 0 && PropObjExtendedFadeTime.ObjectValue > 0)
                {
                    // A fade time of 0 hands control to the extended fade time. The result is
                    // (base + 1) times the unit the multiplier selects (0, 100 ms, 1 s, 10 s,
                    // 1 min). For example, 0x23 gives base 3 and multiplier 2, so 4000 is returned.
                    return (uint)(ExtendedFadeTimeBase + 1) * DaliGeneric.DaliExtendedFadeTimeUnitsInMs[ExtendedFadeTimeMultiplier];
                }
                // Standard path: DaliCommandHelper turns the 0..15 code into milliseconds, so with
                // fade time 0 and extended time 0 this is the helper's value for 0.
                return DaliCommandHelper.FadeTimeToMilliSeconds(PropObjFadeTime.ObjectValue);
            }
        }

        protected uint MemberOfGroups
        {
            get { return PropObjMemberOfGroups.ObjectValue; }
            // Writes with Valid state, so the value counts as known locally and not as confirmed
            // by gear.
            set { PropObjMemberOfGroups.SetValue(value, ValueStateType.Valid, false, default(Guid)); }
        }

        protected byte TargetLevel
        {
            get { return PropObjTargetArcValue.ObjectValue; }
        }

        protected byte LastActiveLevel
        {
            get { return PropObjLastActiveLevel.ObjectValue; }
            set
            {
                // 0 and 255 are ignored, so switching off or a 255 scene value never changes the
                // recall level; 128 is stored, 0 leaves the old value.
                if (value > 0 && value < 255)
                {
                    PropObjLastActiveLevel.SetValue(value, ValueStateType.Valid, false, default(Guid));
                }
            }
        }

        protected byte PowerOnLevel
        {
            get { return PropObjPowerOnLevel.ObjectValue; }
            set { PropObjPowerOnLevel.SetValue(value, ValueStateType.Valid, false, default(Guid)); }
        }

        protected byte SystemFailureLevel
        {
            get { return PropObjSystemFailureLevel.ObjectValue; }
            set { PropObjSystemFailureLevel.SetValue(value, ValueStateType.Valid, false, default(Guid)); }
        }

        protected byte MinLevel
        {
            get { return PropObjMinLevel.ObjectValue; }
            set { PropObjMinLevel.SetValue(value, ValueStateType.Valid, false, default(Guid)); }
        }

        protected byte MaxLevel
        {
            get { return PropObjMaxLevel.ObjectValue; }
            set { PropObjMaxLevel.SetValue(value, ValueStateType.Valid, false, default(Guid)); }
        }

        protected byte FadeRate
        {
            get { return PropObjFadeRate.ObjectValue; }
            set
            {
                byte rate;
                // Clamps into 1..15: 0 becomes 1 and any value above 15 becomes 15, so a DTR value
                // of 200 stores 15.
                if (value <= 15)
                {
                    rate = value != 0 ? value : (byte)1;
                }
                else
                {
                    rate = 15;
                }
                PropObjFadeRate.SetValue(rate, ValueStateType.Valid, false, default(Guid));
            }
        }

        protected byte FadeTime
        {
            get { return PropObjFadeTime.ObjectValue; }
            set
            {
                // Values above 15 are clipped to 15; 0 is kept and hands the duration to the
                // extended fade time.
                byte time = value <= 15 ? value : (byte)15;
                PropObjFadeTime.SetValue(time, ValueStateType.Valid, false, default(Guid));
            }
        }

        protected byte ExtendedFadeTimeBase
        {
            // Any packed value above 79 reads as base 0; otherwise the low nibble is the base, so
            // 0x23 gives 3 and 0x4F (79) gives 15.
            get { return (byte)(PropObjExtendedFadeTime.ObjectValue > 79 ? 0 : PropObjExtendedFadeTime.ObjectValue & 15); }
            set
            {
                // A base above 15 clears the whole packed byte, multiplier included; otherwise the
                // base replaces the low nibble and bits 4-6 are kept.
                if (value > 15)
                {
                    PropObjExtendedFadeTime.ObjectValue = 0;
                }
                else
                {
                    // Mask 112 keeps bits 4-6 only, so with a stored 0x23 and new base 9 the
                    // result is 0x29.
                    byte multiplier = (byte)(PropObjExtendedFadeTime.ObjectValue & 112);
                    PropObjExtendedFadeTime.ObjectValue = (byte)(value | multiplier);
                }
                // ObjectValue is written directly, so the state has to be set to Valid separately
                // here.
                PropObjExtendedFadeTime.ValueState = ValueStateType.Valid;
            }
        }

        protected byte ExtendedFadeTimeMultiplier
        {
            // Above 79 the multiplier reads as 0; otherwise bits 4-6 give it, so 0x23 yields 2.
            get { return (byte)(PropObjExtendedFadeTime.ObjectValue > 79 ? 0 : PropObjExtendedFadeTime.ObjectValue >> 4 & 7); }
            set
            {
                // Multipliers above 4 clear the whole byte; otherwise the multiplier is moved into
                // bits 4-6 and the low nibble kept, so base 3 with multiplier 4 becomes 0x43.
                if (value > 4)
                {
                    PropObjExtendedFadeTime.ObjectValue = 0;
                }
                else
                {
                    byte fadeBase = (byte)(PropObjExtendedFadeTime.ObjectValue & 15);
                    PropObjExtendedFadeTime.ObjectValue = (byte)(value << 4 | fadeBase);
                }
                PropObjExtendedFadeTime.ValueState = ValueStateType.Valid;
            }
        }

        protected byte OperatingMode
        {
            get { return PropObjOperatingMode.ObjectValue; }
            set { PropObjOperatingMode.SetValue(value, ValueStateType.Valid, false, default(Guid)); }
        }

        protected bool VarWriteEnableStateEnabled { get; set; }

        protected bool ControlGearFailure
        {
            // Bit 0 of the status byte; the setter goes through SetStatusBit and so changes it
            // only on simulator devices.
            get { return DaliCommandHelper.IsBitSet(PropObjStatus.ObjectValue, 0); }
            set { SetStatusBit(0, value); }
        }

        protected bool LampFailure
        {
            get { return DaliCommandHelper.IsBitSet(PropObjStatus.ObjectValue, 1); }
            set
            {
                // Unlike the other status flags, this setter writes only for non-simulator devices
                // and returns early on simulator devices or when bit 1 already holds the value.
                if (IsSimulatorDevice || DaliCommandHelper.HasBitValue(PropObjStatus.ObjectValue, value, 1))
                {
                    return;
                }
                // SetValue with two arguments is used here, unlike the four-argument Valid writes
                // elsewhere.
                PropObjStatus.SetValue((byte)DaliCommandHelper.SetBit(PropObjStatus.ObjectValue, 1, value), false);
            }
        }

        protected bool LampPowerOn
        {
            get { return DaliCommandHelper.IsBitSet(PropObjStatus.ObjectValue, 2); }
            set { SetStatusBit(2, value); }
        }

        protected bool LimitError
        {
            get { return DaliCommandHelper.IsBitSet(PropObjStatus.ObjectValue, 3); }
            set { SetStatusBit(3, value); }
        }

        protected bool ResetState
        {
            get { return DaliCommandHelper.IsBitSet(PropObjStatus.ObjectValue, 5); }
            set { SetStatusBit(5, value); }
        }

        protected bool MissingShortAddress
        {
            get { return DaliCommandHelper.IsBitSet(PropObjStatus.ObjectValue, 6); }
            set { SetStatusBit(6, value); }
        }

        protected bool PowerCycleSeen
        {
            get { return DaliCommandHelper.IsBitSet(PropObjStatus.ObjectValue, 7); }
            set { SetStatusBit(7, value); }
        }

        /// <summary>
        /// Returned as the physical minimum reply; ResetToDefaults sets it to 0.
        /// </summary>
        protected byte VarPhm { get; set; }

        /// <summary>
        /// The getter reads status bit 4 while the setter also stores the private fadeRunning
        /// field; on non-simulator devices the bit stays as it is, so the two can differ.
        /// </summary>
        internal bool FadeRunning
        {
            get { return DaliCommandHelper.IsBitSet(PropObjStatus.ObjectValue, 4); }
            set
            {
                fadeRunning = value;
                SetStatusBit(4, value);
            }
        }

        /// <summary>
        /// Wraps PropObjCurrentLevel without touching its value state; UpdateCurrentLevel is the
        /// path that clamps and marks it Valid.
        /// </summary>
        internal byte ActualArcValue
        {
            get { return PropObjCurrentLevel.ObjectValue; }
            set { PropObjCurrentLevel.ObjectValue = value; }
        }

        public byte ArcToDmxValue(byte level)
        {
            // Converts a level to percent on the current curve and scales by 2.54, so 100% gives
            // 254 and 50% gives 127; the cast truncates.
            return (byte)(DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, level, false) * 2.54);
        }

        public double ArcToFraction(byte level)
        {
            // Same curve conversion as ArcToDmxValue but as 0..1, which is what the LightOutput
            // FadeTo methods take.
            return DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, level, false) / 100d;
        }

        /// <summary>
        /// Resets the simulated device to its default values.
        /// </summary>
        public void ResetToDefaults()
        {
            // Non-simulator devices keep their values; defaults apply only to the simulated
            // device.
            if (!IsSimulatorDevice)
            {
                return;
            }

            MinLevel = 0;
            MaxLevel = 254;
            FadeRate = 7;
            FadeTime = 0;
            // ActualArcValue is set before SetLevel so the simulated level is already 254 when the
            // output fade begins.
            ActualArcValue = 254;
            // Goes through SetLevel so the target, light output, LimitError and luminance and
            // power all follow the new level.
            SetLevel(254, HighResolutionCounter.Microseconds, true);
            LastActiveLevel = 254;
            PowerOnLevel = 254;
            SystemFailureLevel = 254;
            ExtendedFadeTimeBase = 0;
            ExtendedFadeTimeMultiplier = 0;
            OperatingMode = 0;
            VarWriteEnableStateEnabled = false;
            ControlGearFailure = false;
            LampFailure = false;
            LampPowerOn = true;
            LimitError = false;
            FadeRunning = false;
            ResetState = true;
            // Short addresses 0..63 are programmed addresses; 64 and above set the missing-address
            // flag, so 255 gives true.
            MissingShortAddress = ShortAddress >= 64;
            PowerCycleSeen = false;
            MemberOfGroups = 0u;
            foreach (BytePropertyObject scene in PropObjScenes)
            {
                // 255 marks every scene as unused, so GoToScene then ignores each of them.
                scene.ObjectValue = 255;
            }
            VarPhm = 0;
            // Each real device type resets its own data after the base values are restored.
            foreach (DaliEngineRealDevice device in this.realDevices.Values)
            {
                device.Reset();
            }
        }

        /// <summary>
        /// Checks, if the device supports version 2.0 of the standard.
        /// </summary>
        /// <returns>True, if the version number is greater than 1, false otherwise.</returns>
        public bool HasVersion20()
        {
            // A version number of 2 or more counts as version 2.0; SimulateStdGeneric answers the
            // version-2-only queries only then.
            return (this.PropObjVersionNo.ObjectValue > 1);
        }

        /// <summary>
        /// Called to check, if the device has the indicated group in FsmGroups.
        /// </summary>
        /// <param name="number">The group number to check.</param>
        /// <returns>True if the group is set.</returns>
        public override bool IsFsmGroupSet(byte number)
        {
            // Only groups 0..15 exist in the 16-bit mask; 16 and above throw rather than testing
            // bits outside it.
            if (number >= 16)
            {
                throw new ArgumentException("Illegal argument");
            }

            // Tests one bit: with groups 0x0005, groups 0 and 2 are set and group 1 is not.
            return (((uint)this.PropObjMemberOfGroups.ObjectValue & (1 << number)) > 0);
        }

        /// <summary>
        /// Called to set/clear a group in FsmGroups.
        /// </summary>
        /// <param name="number">The group number to set/clear.</param>
        /// <param name="value">True to set the group, false to clear the group.</param>
        public override void SetFsmGroup(byte number, bool value)
        {
            if (number >= 16)
            {
                throw new ArgumentException("Illegal argument");
            }

            // Setting ORs the bit in and clearing ANDs with its complement, so other group bits
            // stay unchanged; ObjectValue is written directly without changing the value state.
            uint groupValue = (uint)(1 << number);
            if (value)
            {
                this.PropObjMemberOfGroups.ObjectValue |= groupValue;
                return;
            }

            this.PropObjMemberOfGroups.ObjectValue &= (~groupValue);
        }

        /// <summary>
        /// Clamps any integer into 0..254, so -5 gives 0 and 300 gives 254.
        /// </summary>
        public static byte ClampArc(int level)
        {
            if (level < 0)
            {
                return 0;
            }
            if (level > 254)
            {
                return 254;
            }
            return (byte)level;
        }

        /// <summary>
        /// Like ClampArc but the lower bound is 1, so StepDown can never reach 0 through it.
        /// </summary>
        public static byte ClampArcNonZero(int level)
        {
            if (level < 1)
            {
                return 1;
            }
            if (level > 254)
            {
                return 254;
            }
            return (byte)level;
        }

        /// <summary>
        /// Clamps into MinLevel..MaxLevel with no exception for 0, so with min 85 a level of 0
        /// becomes 85.
        /// </summary>
        public byte ClampToMinMax(int level)
        {
            if (level < PropObjMinLevel.ObjectValue)
            {
                return PropObjMinLevel.ObjectValue;
            }
            if (level > PropObjMaxLevel.ObjectValue)
            {
                return PropObjMaxLevel.ObjectValue;
            }
            return (byte)level;
        }

        /// <summary>
        /// Called if the simulator is up and running to process 
        /// all unread normalized frames.
        /// </summary>
        /// <param name="result">The current state machine result.</param>
        public override void ProcessUnreadFsmResults(DaliFsmResult result)
        {
            // Refreshes the simulated output on every pass before the blink check.
            LightOutput.Update(false);

            // Check if we should blink at the lamp level.
            if (ObjStatusLampFailure && this.TimerEndBlink < HighResolutionCounter.Microseconds)
            {
                // Each toggle flips between the on and off lamp-failure messages for this short
                // address; either call is skipped when the context or session is null.
                this.TimerBlinkOn = !this.TimerBlinkOn; // Change our blink state.

                // If we are on now, then switch on the lamp.
                if (this.TimerBlinkOn)
                {
                    this.DeviceContext?.SessionContext?.SendLampFailureForShortAddress(true, this.ShortAddress);
                }
                else
                {
                    this.DeviceContext?.SessionContext?.SendLampFailureForShortAddress(false, this.ShortAddress);
                }

                // Schedules the next toggle half a period ahead, so with 1000 ms the lamp-failure
                // message alternates every 500 ms.
                this.TimerEndBlink = DaliCommandHelper.AddMilliSecondsToMicros(HighResolutionCounter.Microseconds, (long)(DaliEngineDevice_BlinkTimerInMs / 2));
            }
        }

        /// <summary>
        /// Called if the simulator state changed.
        /// </summary>
        /// <param name="fade">True if we have to fade.</param>
        public override void SimulationActive(bool fade)
        {
            // Entering simulation with a valid fade time saves it, sets it to 0 and refreshes the
            // session and temporary value, so the device starts with zero fade; an unknown fade
            // time is left alone.
            if (fade)
            {
                if (PropObjFadeTime.ValueState == ValueStateType.Valid)
                {
                    this.ActualFadeTimeUsed = true;
                    this.SavedFadeTime = this.FadeTime;
                    this.FadeTime = 0;
                    this.PropObjFadeTime.RefreshValue(RefreshMode.SessionAndTemporary, this.FadeTime);
                }
                else
                {
                    this.ActualFadeTimeUsed = false;
                }

                // The current level is saved in both cases so leaving simulation can return to it.
                this.SavedActualLevelDuringStandby = this.ActualArcValue;
            }
            else
            {
                // The fade time is restored only if it was saved on entry, so a fade time that was
                // not Valid then is not overwritten.
                if (this.ActualFadeTimeUsed)
                {
                    this.FadeTime = this.SavedFadeTime;
                    this.PropObjFadeTime.RefreshValue(RefreshMode.SessionAndTemporary, this.SavedFadeTime);
                }
                // Restores the saved level without fading and refreshes the target so the session
                // sees the restored value.
                SetLevel(this.SavedActualLevelDuringStandby, HighResolutionCounter.Microseconds, false);
                this.PropObjTargetArcValue.RefreshValue(RefreshMode.SessionAndTemporary, this.SavedActualLevelDuringStandby);
            }

            // Resets the blink timer so the next ProcessUnreadFsmResults toggles immediately.
            this.TimerEndBlink = 0;
        }

        public override void OnPropertyChanged(DaliDevicePropertyEventArgs e)
        {
            // Events for another protocol or short address are dropped before the base class sees
            // them.
            if (!IsAddressedTo(e.ProtocolType, e.ShortAddress))
            {
                return;
            }

            base.OnPropertyChanged(e);
            if (e.PropertyId == DaliDevicePropertyIds.PropIdActualLevel)
            {
                // Same as not running or not simulated: a simulator device in the middle of a fade
                // ignores actual-level events, while others apply them anyway.
                if (!fadeRunning || !IsSimulatorDevice && fadeRunning)
                {
                    // Stops any running fade, adopts the read level as both last active and
                    // current level, and jumps the output there with duration 0.
                    LightOutput.Stop();
                    LastActiveLevel = (byte)e.Value;
                    ActualArcValue = (byte)e.Value;
                    LightOutput.FadeToIntensity(HighResolutionCounter.Microseconds, 0L, ArcToFraction(ActualArcValue));
                    // The target is set from the actual level property, so target and actual agree
                    // after a read.
                    PropObjTargetArcValue.SetValue(PropObjActualLevel.ObjectValue, ValueStateType.Valid, false, default(Guid));
                    return;
                }
            }
            else if (e.PropertyId == DaliDevicePropertyIds.PropIdStatus)
            {
                // The base class handles the status event first; the status-error copy is then
                // updated from the new status byte.
                HandleStatusEvent(e.EventType);
                if (e.EventType == DaliDevicePropertyEventArgs.PropertyEventType.Read)
                {
                    // Mask 130 keeps bits 7 and 1, so status 0x86 gives 0x82 and status 0x04 gives
                    // 0.
                    byte statusError = (byte)(PropObjStatus.ObjectValue & 130);
                    if (PropObjStatusError.ObjectValue != statusError)
                    {
                        PropObjStatusError.SetValue(statusError, e.EventType == DaliDevicePropertyEventArgs.PropertyEventType.Confirmed ? ValueStateType.Confirmed : ValueStateType.Valid, false, default(Guid));
                        return;
                    }
                }
            }
            else
            {
                // Other properties go to each real device, which decides whether the event
                // concerns it.
                foreach (KeyValuePair<DaliRealBallastDeviceType, DaliEngineRealDevice> entry in this.realDevices)
                {
                    entry.Value?.OnPropertyChanged(e);
                }
            }
        }

        /// <summary>
        /// Called to simulate the DALI data, given in <paramref name="frame"/>.
        /// </summary>
        /// <param name="frame">The frame to simulate.</param>
        /// <param name="result">The result that receives the response frame.</param>
        /// <param name="sendToBusAgain">Set to true if the active device type was lost.</param>
        /// <returns>The simulation result.</returns>
        public override bool SimulateFrame(DaliFsmCommand frame, DaliFsmResult result, ref bool sendToBusAgain)
        {
            // Dispatches by command set; only the special command set can return a device type, so
            // any other frame leaves realDevice as None.
            bool ret = false;
            DaliRealBallastDeviceType realDevice = DaliRealBallastDeviceType.None;
            switch (frame.CommandSetType)
            {
                case DaliFsmCommand.CommandSet.DirectArcPower:
                    ret = SimulateStdGeneric(frame);
                    break;
                case DaliFsmCommand.CommandSet.Standard:
                    ret = SimulateStdGeneric(frame, result);
                    break;
                case DaliFsmCommand.CommandSet.Special:
                    ret = SimulateStdGeneric(frame, result, ref realDevice);
                    break;
            }

            // Raised only when a device type was enabled before this frame and none is now, so the
            // frame after an EnableDeviceType asks to be sent again.
            if (this.activeDeviceType != realDevice && realDevice == DaliRealBallastDeviceType.None)
            {
                sendToBusAgain = true;
            }

            // The enable state lasts one frame: an EnableDeviceType frame sets it and the next
            // frame clears it unless it is another EnableDeviceType.
            this.activeDeviceType = realDevice;
            if (!IsSimulatorDevice)
            {
                // Non-simulator devices compute state changes but never reply; the reply frame is
                // cleared after processing.
                result.SendResponseFrame = null;
            }

            return ret;
        }

        /// <summary>
        /// Calculates the level of a running fade at the current time.
        /// </summary>
        public static byte CalculateFadeLevel(DaliBallastDimmingCurveType curve, long startMicros, long durationMs, byte fromLevel, byte toLevel)
        {
            // Returns the end level at once when nothing changes or the fade has already ended.
            if (fromLevel == toLevel)
            {
                return toLevel;
            }

            long now = HighResolutionCounter.Microseconds;
            // A start of 0 µs with a 1000 ms fade ends at 1,000,000 µs; any later 'now' returns
            // toLevel.
            if (TimeUtils.AddMilliSecondsToMicros(startMicros, durationMs) < now)
            {
                return toLevel;
            }

            // Interpolates linearly in percent on the given curve, not in arc steps; from 20% to
            // 80% over 1000 ms, 250 ms in gives 20 + 60 × 0.25 = 35%, then converted back to a
            // level.
            double elapsedMs = TimeUtils.MicrosToMilliSecondsAsDouble(now - startMicros);
            double fromPercent = DaliGeneric.ConvertArcByteToPercent(curve, fromLevel, false);
            if (toLevel > fromLevel)
            {
                double up = DaliGeneric.ConvertArcByteToPercent(curve, toLevel, false) - DaliGeneric.ConvertArcByteToPercent(curve, fromLevel, false);
                up = fromPercent + up * elapsedMs / durationMs;
                return DaliGeneric.ConvertArcPercentToByte(curve, up, false);
            }

            // Falling fade: the same formula with the difference subtracted; 80% to 20% over 1000
            // ms gives 65% after 250 ms.
            double down = DaliGeneric.ConvertArcByteToPercent(curve, fromLevel, false) - DaliGeneric.ConvertArcByteToPercent(curve, toLevel, false);
            down = fromPercent - down * elapsedMs / durationMs;
            return DaliGeneric.ConvertArcPercentToByte(curve, down, false);
        }

        /// <summary>
        /// Calculates the number of steps reached with the given fade rate after the given duration.
        /// </summary>
        public static byte CalculateStepsForFadeRate(byte fadeRate, long durationMs)
        {
            // Steps per second come from the fade rate table; the duration is capped at twice the
            // time a full 254-step ramp takes.
            double stepsPerSecond = DaliGeneric.GetFadeRateStepsPerSecond(fadeRate);
            double maxDuration = 254d / stepsPerSecond * 2000d;
            // With 50 steps per second the cap is 254 / 50 × 2000 = 10160 ms; 1000 ms then gives
            // 1000 × 50 × 0.98 / 1000 = 49 steps, and results are kept within 0..254.
            double steps = (durationMs > maxDuration ? maxDuration : durationMs) * stepsPerSecond * 0.98 / 1000d;
            if (steps < 0d)
            {
                steps = 0d;
            }
            else if (steps > 254d)
            {
                steps = 254d;
            }
            return (byte)steps;
        }

        protected override void OnConnectionLost(DaliConnectionEventArgs e)
        {
            // The output is updated in its connection-lost mode, the actual level is invalidated
            // and every scene becomes Invalid until read again.
            LightOutput.Update(true);
            PropObjActualLevel.RefreshValue(RefreshMode.Invalidate, null);
            InvalidateScenes();
        }

        protected byte SetTargetLevel(byte level)
        {
            // Non-zero levels are clamped into MinLevel..MaxLevel; with min 85 and max 200, 40
            // becomes 85 and 230 becomes 200, while 0 stays 0.
            if (level != 0)
            {
                if (level < MinLevel)
                {
                    PropObjTargetArcValue.ObjectValue = MinLevel;
                }
                else if (level > MaxLevel)
                {
                    PropObjTargetArcValue.ObjectValue = MaxLevel;
                }
                else
                {
                    PropObjTargetArcValue.ObjectValue = level;
                }
            }
            else
            {
                PropObjTargetArcValue.ObjectValue = level;
            }

            PropObjTargetArcValue.ValueState = ValueStateType.Valid;
            // Returns the clamped value so callers such as GoToScene can fade to what was stored.
            return PropObjTargetArcValue.ObjectValue;
        }

        /// <summary>
        /// Shared path for all level commands: clamp and store the target, pick a fade duration,
        /// drive the output by colour mode, then set LimitError and recompute luminance and power.
        /// </summary>
        protected void SetLevel(byte level, long microSecs, bool useFade = true)
        {
            SetTargetLevel(level);
            // With useFade false the change is immediate; otherwise the duration depends on
            // lookupTableFadeUsage, which the step commands switch temporarily.
            long fadeTime = useFade ? GetFadingTimeInMicroSecs() : 0L;
            bool fadeIntensityOnly = true;
            // Colour modes only apply when a DT8 device exists and is enabled; otherwise intensity
            // is faded alone.
            if (ColorControlMode != BrightnessColorControlMode.LuminousFlux)
            {
                DaliEngineRealDeviceDt8 colorDevice = GetColorControlDevice();
                if (colorDevice != null && colorDevice.IsEnabled)
                {
                    switch (ColorControlMode)
                    {
                        case BrightnessColorControlMode.ColourTemperature:
                            {
                                fadeIntensityOnly = false;
                                uint mirek;
                                colorDevice.GetTemporaryColourTemperature(out mirek);
                                // A temporary temperature of 65535 means no temperature set; the
                                // output is then left as it is by this call, because
                                // fadeIntensityOnly is already false.
                                if (mirek != 65535u)
                                {
                                    LightOutput.FadeToIntensityAndTemperature(microSecs, fadeTime, DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, level, false) / 100d, (double)DaliGeneric.MirekToKelvin(mirek));
                                }
                                break;
                            }
                        case BrightnessColorControlMode.RedGreenBlueWhite:
                            {
                                fadeIntensityOnly = false;
                                double red = colorDevice.PropObjColorValueRed.ObjectValue / 254d;
                                double green = colorDevice.PropObjColorValueGreen.ObjectValue / 254d;
                                double blue = colorDevice.PropObjColorValueBlue.ObjectValue / 254d;
                                // In white mix mode 1 with white set, white lifts each channel:
                                // red 0.5 with white 0.25 gives 0.5 × 0.75 + 0.25 = 0.625 before
                                // scaling by intensity.
                                if (colorDevice.PropObjWhiteMixMode.ObjectValue == 1 && colorDevice.PropObjColorValueWhite.ObjectValue != 255)
                                {
                                    double white = colorDevice.PropObjColorValueWhite.ObjectValue / 254d;
                                    double remaining = 1d - white;
                                    red = red * remaining + white;
                                    green = green * remaining + white;
                                    blue = blue * remaining + white;
                                }
                                // The colour channels are scaled by the level's curve percentage,
                                // so at 50% the red from the example becomes 0.3125.
                                double intensity = DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, level, false) / 100d;
                                red *= intensity;
                                green *= intensity;
                                blue *= intensity;
                                LightOutput.FadeToRgb(microSecs, fadeTime, red, green, blue);
                                break;
                            }
                    }
                }
            }

            // The output fade uses the level as passed, while the target property holds the
            // clamped value.
            if (fadeIntensityOnly)
            {
                LightOutput.FadeToIntensity(microSecs, fadeTime, DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, level, false) / 100d);
            }

            // Set only for non-zero levels outside the bounds: with min 85, level 40 sets it and
            // level 0 clears it.
            LimitError = level != 0 && (level < MinLevel || level > MaxLevel);
            UpdateLuminanceAndPower(level);
        }

        protected void DirectArcPowerControl(byte level, long microSecs)
        {
            // Direct arc power fades with the current duration; only non-zero levels become the
            // last active level.
            SetLevel(level, microSecs, true);
            if (level > 0)
            {
                LastActiveLevel = level;
            }
        }

        protected void RecallMaxLevel()
        {
            // The current level jumps first and SetLevel runs without fade, so the recall is
            // immediate.
            ActualArcValue = MaxLevel;
            PrepareFade();
            SetLevel(MaxLevel, HighResolutionCounter.Microseconds, false);
            LastActiveLevel = MaxLevel;
        }

        protected void RecallMinLevel()
        {
            ActualArcValue = MinLevel;
            PrepareFade();
            SetLevel(MinLevel, HighResolutionCounter.Microseconds, false);
            LastActiveLevel = MinLevel;
        }

        protected void SwitchOff()
        {
            // Off takes effect at once with no fade, and the last active level stays for a later
            // GoToLastActiveLevel.
            ActualArcValue = 0;
            PrepareFade();
            SetLevel(0, HighResolutionCounter.Microseconds, false);
        }

        protected void Up()
        {
            PrepareFade();
            this.lookupTableFadeUsage = LookupTableFadeUsageType.NoFade;
            // Moves from the current level by a fifth of the fade rate's steps per second, clamped
            // to min/max; with 50 steps per second that is 10 steps, using the NoFade duration.
            SetLevel(ClampToMinMax(ActualArcValue + (int)(DaliGeneric.GetFadeRateStepsPerSecond(FadeRate) * 0.2)), HighResolutionCounter.Microseconds, true);
            this.lookupTableFadeUsage = LookupTableFadeUsageType.FadeInPwm;
        }

        protected void Down()
        {
            PrepareFade();
            this.lookupTableFadeUsage = LookupTableFadeUsageType.NoFade;
            SetLevel(ClampToMinMax(ActualArcValue - (int)(DaliGeneric.GetFadeRateStepsPerSecond(FadeRate) * 0.2)), HighResolutionCounter.Microseconds, true);
            this.lookupTableFadeUsage = LookupTableFadeUsageType.FadeInPwm;
        }

        protected void StepUp()
        {
            // A device at target 0 ignores step up; OnAndStepUp is the variant that also works
            // from off.
            if (TargetLevel == 0)
            {
                return;
            }

            PrepareFade();
            this.lookupTableFadeUsage = LookupTableFadeUsageType.NoFade;
            SetLevel(ClampToMinMax(TargetLevel + 1), HighResolutionCounter.Microseconds, true);
            this.lookupTableFadeUsage = LookupTableFadeUsageType.FadeInPwm;
        }

        protected void OnAndStepUp()
        {
            // No off check, so from 0 the next level is ClampToMinMax(1), which with min 85 gives
            // 85.
            PrepareFade();
            this.lookupTableFadeUsage = LookupTableFadeUsageType.NoFade;
            SetLevel(ClampToMinMax(TargetLevel + 1), HighResolutionCounter.Microseconds, true);
            this.lookupTableFadeUsage = LookupTableFadeUsageType.FadeInPwm;
        }

        protected void StepDownAndOff()
        {
            PrepareFade();
            this.lookupTableFadeUsage = LookupTableFadeUsageType.NoFade;
            // One step down from the current level; below MinLevel it becomes 0, so with min 85 a
            // level of 85 turns off and 100 becomes 99.
            int level = ActualArcValue - 1;
            if (level < PropObjMinLevel.ObjectValue)
            {
                level = 0;
            }
            if (level > PropObjMaxLevel.ObjectValue)
            {
                level = PropObjMaxLevel.ObjectValue;
            }
            SetLevel(ClampArc(level), HighResolutionCounter.Microseconds, true);
            this.lookupTableFadeUsage = LookupTableFadeUsageType.FadeInPwm;
        }

        protected void EnableDapcSequence()
        {
        }

        protected void GoToLastActiveLevel()
        {
            // Uses the normal fade duration; the last active level is 254 on a new device.
            SetLevel(LastActiveLevel, HighResolutionCounter.Microseconds, true);
        }

        protected void GoToScene(byte sceneNumber)
        {
            // Scene numbers outside the 16 scenes are ignored.
            if (sceneNumber >= PropObjScenes.Count)
            {
                return;
            }

            // Fade time and timestamp are taken once so colour and intensity fades in this call
            // share the same start and duration.
            long fadeTime = GetFadingTimeInMicroSecs();
            long now = HighResolutionCounter.Microseconds;
            if (ColorControlMode == BrightnessColorControlMode.LuminousFlux)
            {
                byte sceneLevel = PropObjScenes[sceneNumber].ObjectValue;
                // A scene level of 255 means the device is not in the scene, so nothing changes.
                if (sceneLevel < 255)
                {
                    SetLevel(sceneLevel, HighResolutionCounter.Microseconds, true);
                }
                return;
            }

            DaliEngineRealDeviceDt8 colorDevice = GetColorControlDevice();
            if (colorDevice == null || !colorDevice.IsEnabled)
            {
                return;
            }

            switch (ColorControlMode)
            {
                case BrightnessColorControlMode.ColourTemperature:
                    {
                        uint mirek = colorDevice.PropObjSceneColourTemperatures[sceneNumber].ObjectValue;
                        byte level = PropObjScenes[sceneNumber].ObjectValue;
                        // The scene's temperature goes to the colour device before the level
                        // check, so a scene with level 255 can still change temperature.
                        colorDevice.SetColourTemperatureMirek(mirek);
                        if (level == 255)
                        {
                            if (mirek != 65535u)
                            {
                                LightOutput.FadeToTemperature(now, fadeTime, (double)DaliGeneric.MirekToKelvin(mirek));
                            }
                            return;
                        }

                        // The scene level is clamped like any other target, and the output fades
                        // to the clamped value.
                        level = SetTargetLevel(level);
                        if (mirek != 65535u)
                        {
                            LightOutput.FadeToIntensityAndTemperature(now, fadeTime, DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, level, false) / 100d, (double)DaliGeneric.MirekToKelvin(mirek));
                            return;
                        }

                        LightOutput.FadeToIntensity(now, fadeTime, DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, level, false) / 100d);
                        return;
                    }
                case BrightnessColorControlMode.RedGreenBlueWhite:
                    {
                        uint rgbw = colorDevice.PropObjSceneRgbwValues[sceneNumber].ObjectValue;
                        bool useTemporaryColor = true;
                        // The scene's own level is only checked for 255 here; the RGB values alone
                        // decide the output.
                        if (PropObjScenes[sceneNumber].ObjectValue != 255)
                        {
                            byte red, green, blue, white;
                            DaliGeneric.UIntToRgbw(rgbw, out red, out green, out blue, out white);
                            // Any channel of 255 marks the stored colour as unset, and the
                            // temporary colour is applied instead.
                            if (red != 255 && green != 255 && blue != 255)
                            {
                                useTemporaryColor = false;
                                double redPercent = DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, red, false);
                                double greenPercent = DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, green, false);
                                double bluePercent = DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, blue, false);
                                double whitePercent = DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, white, false);
                                // The channel bytes pass through percent and back on the same
                                // curve before being stored in the colour device.
                                colorDevice.SetRgbw(
                                    DaliGeneric.ConvertArcPercentToByte(CurrentDimmingCurve, redPercent, false),
                                    DaliGeneric.ConvertArcPercentToByte(CurrentDimmingCurve, greenPercent, false),
                                    DaliGeneric.ConvertArcPercentToByte(CurrentDimmingCurve, bluePercent, false),
                                    DaliGeneric.ConvertArcPercentToByte(CurrentDimmingCurve, whitePercent, false));
                                // Output uses the raw stored bytes over 254, with the same white
                                // mixing as SetLevel, but no intensity scaling.
                                double redFraction = red / 254d;
                                double greenFraction = green / 254d;
                                double blueFraction = blue / 254d;
                                if (colorDevice.PropObjWhiteMixMode.ObjectValue == 1 && colorDevice.PropObjColorValueWhite.ObjectValue != 255)
                                {
                                    double whiteFraction = colorDevice.PropObjColorValueWhite.ObjectValue / 254d;
                                    double remaining = 1d - whiteFraction;
                                    redFraction = redFraction * remaining + whiteFraction;
                                    greenFraction = greenFraction * remaining + whiteFraction;
                                    blueFraction = blueFraction * remaining + whiteFraction;
                                }
                                LightOutput.FadeToRgb(now, fadeTime, redFraction, greenFraction, blueFraction);
                            }
                        }

                        if (useTemporaryColor)
                        {
                            GetColorControlDevice()?.ApplyTemporaryColor();
                        }
                        return;
                    }
            }
        }

        protected void SetScene(byte sceneNumber, byte level)
        {
            if (sceneNumber >= PropObjScenes.Count)
            {
                return;
            }

            DaliEngineRealDeviceDt8 colorDevice = GetColorControlDevice();
            // If the colour device stores the scene colour itself, the level from DTR0 is not
            // written to the scene.
            if (colorDevice != null && colorDevice.StoreSceneColor(sceneNumber))
            {
                return;
            }

            PropObjScenes[sceneNumber]?.SetValue(level, ValueStateType.Valid, false, default(Guid));
        }

        protected void RemoveFromScene(byte sceneNumber)
        {
            if (sceneNumber >= PropObjScenes.Count)
            {
                return;
            }

            // The colour device drops its scene colour first, then the scene level becomes 255.
            GetColorControlDevice()?.RemoveSceneColor(sceneNumber);
            PropObjScenes[sceneNumber]?.SetValue((byte)255, ValueStateType.Valid, false, default(Guid));
        }

        protected void SetFadeTimeFromDtr(byte value)
        {
            FadeTime = value;
        }

        protected void SetExtendedFadeTime(byte value)
        {
            PropObjExtendedFadeTime.SetValue(value, ValueStateType.Valid, false, default(Guid));
        }

        protected void SetFadeRateFromDtr(byte value)
        {
            FadeRate = value;
        }

        protected void SetShortAddressFromDtr(byte value)
        {
            byte address = 0;
            // Only simulator devices change their programmed address; DTR0 goes through
            // IsShortAddress, which fills the address when the byte is a valid short address.
            if (IsSimulatorDevice && DaliCommandHelper.IsShortAddress(value, ref address, false))
            {
                ProgrammedShortAddress = address;
            }
        }

        protected DaliRealBallastDeviceType EnableDeviceType(byte deviceType)
        {
            // Only device types 0..9 with a registered real device are enabled; any other byte
            // returns None.
            if (deviceType <= 9)
            {
                DaliRealBallastDeviceType type = (DaliRealBallastDeviceType)deviceType;
                if (this.realDevices.ContainsKey(type))
                {
                    return type;
                }
            }

            return DaliRealBallastDeviceType.None;
        }

        protected DaliEngineRealDeviceDt8 GetColorControlDevice()
        {
            DaliEngineRealDevice device;
            // Returns null when no DT8 device is registered; callers check before using colour
            // data.
            if (this.realDevices.TryGetValue(DaliRealBallastDeviceType.Dt8ColorControl, out device))
            {
                return device as DaliEngineRealDeviceDt8;
            }

            return null;
        }

        /// <summary>
        /// The reply helpers each give the byte a query answers with; flag replies are 1 for set
        /// and 0 for clear.
        /// </summary>
        protected byte GetStatusReply()
        {
            return PropObjStatus.ObjectValue;
        }

        protected byte GetLampFailureReply()
        {
            return (byte)(LampFailure ? 1 : 0);
        }

        protected byte GetLampPowerOnReply()
        {
            return (byte)(LampPowerOn ? 1 : 0);
        }

        protected byte GetLimitErrorReply()
        {
            return (byte)(LimitError ? 1 : 0);
        }

        protected byte GetResetStateReply()
        {
            return (byte)(ResetState ? 1 : 0);
        }

        protected byte GetMissingShortAddressReply()
        {
            // Uses the base class check, not the MissingShortAddress status bit.
            return (byte)(IsShortAddressMissing() ? 1 : 0);
        }

        protected byte GetVersionNumberReply()
        {
            return PropObjVersionNo.ObjectValue;
        }

        protected byte GetContentDtr0Reply()
        {
            return DataTransferRegisterDTR0;
        }

        protected byte GetContentDtr1Reply()
        {
            return DataTransferRegisterDTR1;
        }

        protected byte GetContentDtr2Reply()
        {
            return DataTransferRegisterDTR2;
        }

        protected int GetDeviceTypeReply()
        {
            // More than one real device answers 255, exactly one answers its type, none gives -1,
            // which the query case does not answer.
            if (this.realDevices.Count > 1)
            {
                return 255;
            }

            foreach (DaliRealBallastDeviceType type in this.realDevices.Keys)
            {
                return (int)type;
            }

            return -1;
        }

        protected byte GetPhysicalMinimumReply()
        {
            return VarPhm;
        }

        protected byte GetPowerFailureReply()
        {
            return (byte)(PowerCycleSeen ? 1 : 0);
        }

        protected byte GetOperatingModeReply()
        {
            return OperatingMode;
        }

        protected byte GetLightSourceTypeReply()
        {
            return PropObjLightSourceType.ObjectValue;
        }

        protected byte GetActualLevelReply()
        {
            return ActualArcValue;
        }

        protected byte GetMaxLevelReply()
        {
            return MaxLevel;
        }

        protected byte GetMinLevelReply()
        {
            return MinLevel;
        }

        protected byte GetPowerOnLevelReply()
        {
            return PowerOnLevel;
        }

        protected byte GetSystemFailureLevelReply()
        {
            return SystemFailureLevel;
        }

        protected byte GetFadeTimeFadeRateReply()
        {
            // Fade time goes in the high nibble and rate in the low, so time 3 and rate 7 give
            // 0x37 (55).
            return (byte)(FadeTime << 4 | FadeRate);
        }

        protected byte GetManufacturerSpecificModeReply()
        {
            return PropObjManufacturerSpecificMode.ObjectValue;
        }

        protected byte GetNextDeviceTypeReply()
        {
            // The reply is 254 in every case.
            return 254;
        }

        protected byte GetExtendedFadeTimeReply()
        {
            return PropObjExtendedFadeTime.ObjectValue;
        }

        protected byte GetReservedReply()
        {
            return 0;
        }

        protected byte GetControlGearFailureReply()
        {
            return (byte)(ControlGearFailure ? 1 : 0);
        }

        protected bool GetSceneLevel(byte sceneNumber, out byte level)
        {
            // The out value is 0 whenever the scene number is out of range and false is returned.
            level = 0;
            if (sceneNumber >= PropObjScenes.Count)
            {
                return false;
            }

            level = PropObjScenes[sceneNumber].ObjectValue;
            return true;
        }

        protected byte GetGroupsLowReply()
        {
            // Group mask 0x0A05 gives 0x05 here and 0x0A from GetGroupsHighReply.
            return (byte)(MemberOfGroups & 255u);
        }

        protected byte GetGroupsHighReply()
        {
            return (byte)(MemberOfGroups >> 8 & 255u);
        }

        protected byte GetRandomAddressHReply()
        {
            return RandomAddressH;
        }

        protected byte GetRandomAddressMReply()
        {
            return RandomAddressM;
        }

        protected byte GetRandomAddressLReply()
        {
            return RandomAddressL;
        }

        protected bool ReadMemoryLocation(byte bank, byte location, out byte value)
        {
            value = 0;
            // Each check returns false with value 0: no banks, a bank number past the list, a null
            // bank, a location past the bank or of 255 or more, or a null cell.
            if (MemoryBanks == null)
            {
                return false;
            }
            if (bank >= MemoryBanks.Count)
            {
                return false;
            }

            DaliMemoryBank memoryBank = MemoryBanks[bank];
            if (memoryBank == null)
            {
                return false;
            }
            if (location >= memoryBank.Count || location >= 255)
            {
                return false;
            }
            if (memoryBank[location] == null)
            {
                return false;
            }

            // A cell without a value reads as 0 but still succeeds.
            value = memoryBank[location].Value.HasValue ? memoryBank[location].Value.Value : (byte)0;
            // DTR0 is the location register, so it moves to the next cell after each read; at 255
            // the byte wraps to 0.
            DataTransferRegisterDTR0 = (byte)(DataTransferRegisterDTR0 + 1);
            return true;
        }

        protected void EnableWriteMemory()
        {
        }

        /// <summary>
        /// Clamps like SetTargetLevel but into the current level; 0 is kept, other values are kept
        /// within MinLevel..MaxLevel.
        /// </summary>
        internal byte UpdateCurrentLevel(byte level)
        {
            if (level != 0)
            {
                if (level < MinLevel)
                {
                    PropObjCurrentLevel.ObjectValue = MinLevel;
                }
                else if (level > MaxLevel)
                {
                    PropObjCurrentLevel.ObjectValue = MaxLevel;
                }
                else
                {
                    PropObjCurrentLevel.ObjectValue = level;
                }
            }
            else
            {
                PropObjCurrentLevel.ObjectValue = level;
            }

            PropObjCurrentLevel.ValueState = ValueStateType.Valid;
            // While a step or up/down command is running (NoFade), each current level also becomes
            // the last active level; 0 is skipped by the setter.
            if (this.lookupTableFadeUsage == LookupTableFadeUsageType.NoFade)
            {
                LastActiveLevel = PropObjCurrentLevel.ObjectValue;
            }

            return PropObjCurrentLevel.ObjectValue;
        }

        internal void AddRealDevices(HashSet<DaliRealBallastDeviceType> types)
        {
            // Null is accepted and adds nothing; duplicates are ignored by AddRealDevice.
            if (types != null)
            {
                foreach (DaliRealBallastDeviceType type in types)
                {
                    AddRealDevice(type);
                }
            }
        }

        internal void GetSceneColor(byte sceneNumber, out double hue, out double saturation, out double level, out uint kelvin, out bool hasHue, out bool hasSaturation, out bool hasLevel, out bool hasKelvin)
        {
            // Every output is reset first so an early return leaves all flags false.
            hue = 0d;
            saturation = 0d;
            level = 0d;
            kelvin = 0u;
            hasHue = false;
            hasSaturation = false;
            hasLevel = false;
            hasKelvin = false;
            // 16 and above are ignored.
            if (sceneNumber >= 16)
            {
                return;
            }

            switch (ColorControlMode)
            {
                case BrightnessColorControlMode.LuminousFlux:
                    // Flux mode only gives a level, as a percentage, and only for scenes the
                    // device is part of.
                    if (PropObjScenes[sceneNumber].ObjectValue != 255)
                    {
                        level = DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, PropObjScenes[sceneNumber].ObjectValue, false);
                        hasLevel = true;
                    }
                    break;
                case BrightnessColorControlMode.ColourTemperature:
                    {
                        DaliEngineRealDeviceDt8 colorDevice = GetColorControlDevice();
                        if (colorDevice != null)
                        {
                            uint mirek = colorDevice.PropObjSceneColourTemperatures[sceneNumber].ObjectValue;
                            // 65535 means no temperature stored for the scene, so hasKelvin stays
                            // false; the level is reported on its own.
                            if (mirek != 65535u)
                            {
                                kelvin = DaliGeneric.MirekToKelvin(mirek);
                                hasKelvin = true;
                            }
                            if (PropObjScenes[sceneNumber].ObjectValue != 255)
                            {
                                level = DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, PropObjScenes[sceneNumber].ObjectValue, false);
                                hasLevel = true;
                            }
                        }
                        break;
                    }
                case BrightnessColorControlMode.RedGreenBlueWhite:
                    {
                        DaliEngineRealDeviceDt8 colorDevice = GetColorControlDevice();
                        if (colorDevice != null)
                        {
                            byte red, green, blue, white;
                            DaliGeneric.UIntToRgbw(colorDevice.PropObjSceneRgbwValues[sceneNumber].ObjectValue, out red, out green, out blue, out white);
                            // A full RGB colour gives hue, saturation and level from the channel
                            // values, ignoring the scene level; an unset colour falls back to the
                            // scene level.
                            if (red != 255 && green != 255 && blue != 255)
                            {
                                DaliGeneric.RgbToHueSaturationLevel(
                                    DaliGeneric.ConvertArcByteToDouble(CurrentDimmingCurve, red, false),
                                    DaliGeneric.ConvertArcByteToDouble(CurrentDimmingCurve, green, false),
                                    DaliGeneric.ConvertArcByteToDouble(CurrentDimmingCurve, blue, false),
                                    out hue,
                                    out saturation,
                                    out level);
                                hasHue = true;
                                hasSaturation = true;
                                hasLevel = true;
                                return;
                            }
                            if (PropObjScenes[sceneNumber].ObjectValue != 255)
                            {
                                level = DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, PropObjScenes[sceneNumber].ObjectValue, false);
                                hasLevel = true;
                            }
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Gets the fading time for the current fade usage.
        /// </summary>
        /// <returns>The fading time.</returns>
        internal long GetFadingTimeInMicroSecs()
        {
            long fadingInMicros = 0;
            // FadeInPwm returns the FadeTimeInMilliSeconds value, NoFade the fixed 200 and
            // AutoFadeInProgress 0.
            switch (this.lookupTableFadeUsage)
            {
                case LookupTableFadeUsageType.FadeInPwm:
                    fadingInMicros = this.FadeTimeInMilliSeconds;
                    break;
                case LookupTableFadeUsageType.NoFade:
                    fadingInMicros = 200;
                    break;
                case LookupTableFadeUsageType.AutoFadeInProgress:
                    break;
            }
            
            return fadingInMicros;
        }

        internal override void ResetActiveDeviceType()
        {
            // Called from outside to drop a pending device-type enable before the next frame.
            this.activeDeviceType = DaliRealBallastDeviceType.None;
        }

        internal void PrepareFade()
        {
        }

        internal override void UpdateValuesInitialized()
        {
            // Moves the initialisation step forward one stage per call, each after its properties
            // are known.
            switch ((InitializationStep)PropObjValuesInitialized.ObjectValue)
            {
                case InitializationStep.NotStarted:
                    // A confirmed status moves a connected device to step 1 at once.
                    if (IsConnected && PropObjStatus.ValueState == ValueStateType.Confirmed)
                    {
                        PropObjValuesInitialized.SetValue((byte)1, ValueStateType.Valid, false, default(Guid));
                        return;
                    }

                    // Otherwise the device stays here until connected and both groups and actual
                    // level are Valid or Confirmed with no read error; then step 2.
                    if (!IsConnected
                        || (PropObjMemberOfGroups.ValueState != ValueStateType.Valid && PropObjMemberOfGroups.ValueState != ValueStateType.Confirmed)
                        || (int)PropObjMemberOfGroups.ReadError != 0
                        || (PropObjActualLevel.ValueState != ValueStateType.Valid && PropObjActualLevel.ValueState != ValueStateType.Confirmed)
                        || (int)PropObjActualLevel.ReadError != 0)
                    {
                        return;
                    }

                    PropObjValuesInitialized.SetValue((byte)2, ValueStateType.Valid, false, default(Guid));
                    return;
                case InitializationStep.ValuesRead:
                    // From ValuesRead, a Valid status moves on to step 3; any other status waits.
                    if (!IsConnected || PropObjStatus.ValueState != ValueStateType.Valid)
                    {
                        return;
                    }

                    PropObjValuesInitialized.SetValue((byte)3, ValueStateType.Valid, false, default(Guid));
                    return;
            }
        }

        /// <summary>
        /// Called to reset this model only. It does NOT reset any properties.
        /// </summary>
        /// <param name="microSecs">The current microseconds from the session.</param>
        /// <param name="resetDeviceState">True if we should fully reset the device state, false otherwise.</param>
        internal override void ResetFiniteStateMachineData(long microSecs, bool resetDeviceState)
        {
            // The status is read again after every reset; the random address only on a full reset.
            PropObjStatus.ValueState = ValueStateType.ReadPending;

            if (resetDeviceState)
            {
                PropObjRandomAddress.ValueState = ValueStateType.ReadPending;
            }

            base.ResetDeviceState(microSecs);
        }

        internal override void InvalidateReadableProperties()
        {
            base.InvalidateReadableProperties();
            // Marks level, limits and fade settings for reading after the base class invalidates
            // its own properties.
            PropObjActualLevel.ValueState = ValueStateType.ReadPending;
            PropObjPowerOnLevel.ValueState = ValueStateType.ReadPending;
            PropObjSystemFailureLevel.ValueState = ValueStateType.ReadPending;
            PropObjMinLevel.ValueState = ValueStateType.ReadPending;
            PropObjMaxLevel.ValueState = ValueStateType.ReadPending;
            PropObjFadeTime.ValueState = ValueStateType.ReadPending;
            PropObjFadeRate.ValueState = ValueStateType.ReadPending;
        }

        internal void AddRealDevice(DaliRealBallastDeviceType type)
        {
            if (this.realDevices.ContainsKey(type))
            {
                return;
            }

            // Only DT6 and DT8 have behaviour objects; other types leave the dictionary unchanged.
            switch (type)
            {
                case DaliRealBallastDeviceType.Dt6LedModules:
                    this.realDevices.Add(type, new DaliEngineRealDeviceDt6(this));
                    break;
                case DaliRealBallastDeviceType.Dt8ColorControl:
                    this.realDevices.Add(type, new DaliEngineRealDeviceDt8(this));
                    break;
            }
        }

        private void SetStatusBit(int bit, bool value)
        {
            // Simulator devices only, and only when the bit differs, so unchanged bits cause no
            // write.
            if (!IsSimulatorDevice || DaliCommandHelper.HasBitValue(PropObjStatus.ObjectValue, value, bit))
            {
                return;
            }
            PropObjStatus.SetValue((byte)DaliCommandHelper.SetBit(PropObjStatus.ObjectValue, bit, value), false);
        }

        private void InvalidateScenes()
        {
            // Invalid rather than ReadPending; the scene objects have no getter sequence.
            foreach (BytePropertyObject scene in PropObjScenes)
            {
                scene.ValueState = ValueStateType.Invalid;
            }
        }

        private void UpdateLuminanceAndPower(byte level)
        {
            double percent = DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, level, false);
            PropObjLuminancePercentCurrent.SetValue(percent, ValueStateType.Valid, false, default(Guid));
            // If the minimum power is not below the maximum, the power is 0 and no interpolation
            // is done.
            if (PropObjElectricPowerMin.ObjectValue >= PropObjElectricPowerMax.ObjectValue)
            {
                PropObjElectricPowerCurrent.ObjectValue = 0d;
                return;
            }

            // Below the minimum level's percentage, including 0 when min is above 0, the off power
            // is reported.
            double minPercent = DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, PropObjMinLevel.ObjectValue, false);
            if (percent < minPercent)
            {
                PropObjElectricPowerCurrent.SetValue(PropObjElectricPowerLightOff.ObjectValue, ValueStateType.Valid, false, default(Guid));
                return;
            }

            double maxPercent = DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, PropObjMaxLevel.ObjectValue, false);
            // Linear between minimum and maximum: with powers 10 and 20, min 10% and max 100%, a
            // level at 55% gives 10 / 90 × 45 + 10 = 15.
            double power = (PropObjElectricPowerMax.ObjectValue - PropObjElectricPowerMin.ObjectValue) / (maxPercent - minPercent) * (percent - minPercent) + PropObjElectricPowerMin.ObjectValue;
            if (power < PropObjElectricPowerMin.ObjectValue)
            {
                PropObjElectricPowerCurrent.SetValue(PropObjElectricPowerLightOff.ObjectValue, ValueStateType.Valid, false, default(Guid));
                return;
            }
            // Levels above the maximum level's percentage stay at the maximum power.
            if (power > PropObjElectricPowerMax.ObjectValue)
            {
                PropObjElectricPowerCurrent.SetValue(PropObjElectricPowerMax.ObjectValue, ValueStateType.Valid, false, default(Guid));
                return;
            }

            PropObjElectricPowerCurrent.SetValue(power, ValueStateType.Valid, false, default(Guid));
        }

        private void SetMinLevelFromDtr(byte value)
        {
            MinLevel = value;
        }

        private void SetMaxLevelFromDtr(byte value)
        {
            MaxLevel = value;
        }

        /// <summary>
        /// Steps one below the target with the NoFade duration, never below 1.
        /// </summary>
        private void StepDown()
        {
            // Like StepUp, StepDown does nothing while the target is off.
            if (TargetLevel == 0)
            {
                return;
            }

            PrepareFade();
            this.lookupTableFadeUsage = LookupTableFadeUsageType.NoFade;
            SetLevel(ClampArcNonZero(TargetLevel - 1), HighResolutionCounter.Microseconds, true);
            this.lookupTableFadeUsage = LookupTableFadeUsageType.FadeInPwm;
        }

        private void AddToGroup(byte number)
        {
            // Group numbers here come from the command code, 0..15; bits above 15 are ignored so
            // the mask stays 16-bit.
            uint groupValue = 1u << number;
            UIntPropertyObject groups = PropObjMemberOfGroups;
            groups.ObjectValue = groups.ObjectValue | (groupValue > 65535u ? 0u : groupValue);
        }

        private void RemoveFromGroup(byte number)
        {
            // Clearing with the bit's complement keeps all other groups; numbers above 15 leave
            // the mask unchanged.
            uint groupValue = 1u << number;
            if (groupValue > 65535u)
            {
                return;
            }

            PropObjMemberOfGroups.SetValue(~groupValue & PropObjMemberOfGroups.ObjectValue, ValueStateType.Valid, false, default(Guid));
        }

        /// <summary>
        /// Called to handle the simulation of a direct arc power command.
        /// </summary>
        /// <param name="frame">The frame to check.</param>
        /// <returns>The simulation result.</returns>
        private bool SimulateStdGeneric(DaliFsmCommand frame)
        {
            // The single data byte is the requested level, and the frame's timestamp becomes the
            // fade start.
            DirectArcPowerControl(frame.Data[0], frame.TimestampInMicros);
            return true;
        }

        /// <summary>
        /// Called to handle the simulation of standard DALI commands.
        /// </summary>
        /// <param name="frame">The frame to check.</param>
        /// <param name="result">The result that receives the response frame.</param>
        /// <returns>The simulation result.</returns>
        private bool SimulateStdGeneric(DaliFsmCommand frame, DaliFsmResult result)
        {
            bool ret = true;
            // The low byte of the command selects the action; ret stays true unless a query
            // handler changes it.
            var command = (DaliStdGenericCommandType)(byte)frame.Command;
            switch (command)
            {
                case DaliStdGenericCommandType.Off:
                    SwitchOff();
                    break;
                case DaliStdGenericCommandType.Up:
                    Up();
                    break;
                case DaliStdGenericCommandType.Down:
                    Down();
                    break;
                case DaliStdGenericCommandType.StepUp:
                    StepUp();
                    break;
                case DaliStdGenericCommandType.RecallMaxLevel:
                    RecallMaxLevel();
                    break;
                case DaliStdGenericCommandType.RecallMinLevel:
                    RecallMinLevel();
                    break;
                case DaliStdGenericCommandType.StepDown:
                    StepDown();
                    break;
                case DaliStdGenericCommandType.StepDownAndOff:
                    StepDownAndOff();
                    break;
                case DaliStdGenericCommandType.OnAndStepUp:
                    OnAndStepUp();
                    break;
                case DaliStdGenericCommandType.EnableDapcSequence:
                    EnableDapcSequence();
                    break;
                case DaliStdGenericCommandType.GoToLastActiveLevel:
                    GoToLastActiveLevel();
                    break;
                case DaliStdGenericCommandType.GoToScene0:
                case DaliStdGenericCommandType.GoToScene1:
                case DaliStdGenericCommandType.GoToScene2:
                case DaliStdGenericCommandType.GoToScene3:
                case DaliStdGenericCommandType.GoToScene4:
                case DaliStdGenericCommandType.GoToScene5:
                case DaliStdGenericCommandType.GoToScene6:
                case DaliStdGenericCommandType.GoToScene7:
                case DaliStdGenericCommandType.GoToScene8:
                case DaliStdGenericCommandType.GoToScene9:
                case DaliStdGenericCommandType.GoToScene10:
                case DaliStdGenericCommandType.GoToScene11:
                case DaliStdGenericCommandType.GoToScene12:
                case DaliStdGenericCommandType.GoToScene13:
                case DaliStdGenericCommandType.GoToScene14:
                case DaliStdGenericCommandType.GoToScene15:
                    // Scene commands are 16 codes in a row, so subtracting 16 gives 0..15.
                    byte sceneNo = (byte)(frame.Command - 16); // Get scene number.
                    GoToScene(sceneNo);
                    break;
                case DaliStdGenericCommandType.SetMaxLevelFromDtr0:
                    // Configuration commands act only when the frame was sent twice; a single one
                    // is ignored.
                    if (frame.IsSentTwice)
                    {
                        SetMaxLevelFromDtr(DataTransferRegisterDTR0);
                    }
                    break;
                case DaliStdGenericCommandType.SetMinLevelFromDtr0:
                    if (frame.IsSentTwice)
                    {
                        SetMinLevelFromDtr(DataTransferRegisterDTR0);
                    }
                    break;
                case DaliStdGenericCommandType.SetSystemFailureLevelFromDtr0:
                    if (frame.IsSentTwice)
                    {
                        SetSystemFailureLevelFromDtr();
                    }
                    break;
                case DaliStdGenericCommandType.SetPowerOnLevelFromDtr0:
                    if (frame.IsSentTwice)
                    {
                        SetPowerOnLevelFromDtr();
                    }
                    break;
                case DaliStdGenericCommandType.SetFadeTimeFromDtr0:
                    if (frame.IsSentTwice)
                    {
                        SetFadeTimeFromDtr(DataTransferRegisterDTR0);
                    }
                    break;
                case DaliStdGenericCommandType.SetFadeRateFromDtr0:
                    if (frame.IsSentTwice)
                    {
                        SetFadeRateFromDtr(DataTransferRegisterDTR0);
                    }
                    break;
                case DaliStdGenericCommandType.SetExtendedFadeTimeFromDtr0:
                    if (frame.IsSentTwice)
                    {
                        SetExtendedFadeTime(DataTransferRegisterDTR0);
                    }
                    break;
                case DaliStdGenericCommandType.SetScene0FromDtr0:
                case DaliStdGenericCommandType.SetScene1FromDtr0:
                case DaliStdGenericCommandType.SetScene2FromDtr0:
                case DaliStdGenericCommandType.SetScene3FromDtr0:
                case DaliStdGenericCommandType.SetScene4FromDtr0:
                case DaliStdGenericCommandType.SetScene5FromDtr0:
                case DaliStdGenericCommandType.SetScene6FromDtr0:
                case DaliStdGenericCommandType.SetScene7FromDtr0:
                case DaliStdGenericCommandType.SetScene8FromDtr0:
                case DaliStdGenericCommandType.SetScene9FromDtr0:
                case DaliStdGenericCommandType.SetScene10FromDtr0:
                case DaliStdGenericCommandType.SetScene11FromDtr0:
                case DaliStdGenericCommandType.SetScene12FromDtr0:
                case DaliStdGenericCommandType.SetScene13FromDtr0:
                case DaliStdGenericCommandType.SetScene14FromDtr0:
                case DaliStdGenericCommandType.SetScene15FromDtr0:
                    if (frame.IsSentTwice)
                    {
                        // Code offsets: set scene minus 64, remove scene minus 80, add to group
                        // minus 96, remove from group minus 112, each giving 0..15.
                        var number = (byte)(frame.Command - 64);
                        SetScene(number, DataTransferRegisterDTR0);
                    }
                    break;
                case DaliStdGenericCommandType.RemoveFromScene0:
                case DaliStdGenericCommandType.RemoveFromScene1:
                case DaliStdGenericCommandType.RemoveFromScene2:
                case DaliStdGenericCommandType.RemoveFromScene3:
                case DaliStdGenericCommandType.RemoveFromScene4:
                case DaliStdGenericCommandType.RemoveFromScene5:
                case DaliStdGenericCommandType.RemoveFromScene6:
                case DaliStdGenericCommandType.RemoveFromScene7:
                case DaliStdGenericCommandType.RemoveFromScene8:
                case DaliStdGenericCommandType.RemoveFromScene9:
                case DaliStdGenericCommandType.RemoveFromScene10:
                case DaliStdGenericCommandType.RemoveFromScene11:
                case DaliStdGenericCommandType.RemoveFromScene12:
                case DaliStdGenericCommandType.RemoveFromScene13:
                case DaliStdGenericCommandType.RemoveFromScene14:
                case DaliStdGenericCommandType.RemoveFromScene15:
                    if (frame.IsSentTwice)
                    {
                        var number = (byte)(frame.Command - 80);
                        RemoveFromScene(number);
                    }
                    break;
                case DaliStdGenericCommandType.StoreActualLevelInDtr0:
                    if (frame.IsSentTwice)
                    {
                        StoreActualLevelInDtr0();
                    }
                    break;
                case DaliStdGenericCommandType.AddToGroup0:
                case DaliStdGenericCommandType.AddToGroup1:
                case DaliStdGenericCommandType.AddToGroup2:
                case DaliStdGenericCommandType.AddToGroup3:
                case DaliStdGenericCommandType.AddToGroup4:
                case DaliStdGenericCommandType.AddToGroup5:
                case DaliStdGenericCommandType.AddToGroup6:
                case DaliStdGenericCommandType.AddToGroup7:
                case DaliStdGenericCommandType.AddToGroup8:
                case DaliStdGenericCommandType.AddToGroup9:
                case DaliStdGenericCommandType.AddToGroup10:
                case DaliStdGenericCommandType.AddToGroup11:
                case DaliStdGenericCommandType.AddToGroup12:
                case DaliStdGenericCommandType.AddToGroup13:
                case DaliStdGenericCommandType.AddToGroup14:
                case DaliStdGenericCommandType.AddToGroup15:
                    if (frame.IsSentTwice)
                    {
                        var number = (byte)(frame.Command - 96);
                        AddToGroup(number);
                    }
                    break;
                case DaliStdGenericCommandType.RemoveFromGroup0:
                case DaliStdGenericCommandType.RemoveFromGroup1:
                case DaliStdGenericCommandType.RemoveFromGroup2:
                case DaliStdGenericCommandType.RemoveFromGroup3:
                case DaliStdGenericCommandType.RemoveFromGroup4:
                case DaliStdGenericCommandType.RemoveFromGroup5:
                case DaliStdGenericCommandType.RemoveFromGroup6:
                case DaliStdGenericCommandType.RemoveFromGroup7:
                case DaliStdGenericCommandType.RemoveFromGroup8:
                case DaliStdGenericCommandType.RemoveFromGroup9:
                case DaliStdGenericCommandType.RemoveFromGroup10:
                case DaliStdGenericCommandType.RemoveFromGroup11:
                case DaliStdGenericCommandType.RemoveFromGroup12:
                case DaliStdGenericCommandType.RemoveFromGroup13:
                case DaliStdGenericCommandType.RemoveFromGroup14:
                case DaliStdGenericCommandType.RemoveFromGroup15:
                    if (frame.IsSentTwice)
                    {
                        var number = (byte)(frame.Command - 112);
                        RemoveFromGroup(number);
                    }
                    break;

                // Queries
                case DaliStdGenericCommandType.QueryStatus:
                    // When HasOriginalAnswer finds a reply already in the result, no simulated
                    // reply is built and the status is set to 0 and Invalid instead.
                    if (!HasOriginalAnswer(result.SendResponseFrame, ref ret))
                    {
                        // Send to session.
                        result.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetStatusReply(), 0, 0, 8, DaliCommandFrame.GetTickCount(), Byte.MaxValue, SignalDirection.ToEngine);
                    }
                    else
                    {
                        // Reset status in case of control gear.
                        PropObjStatus.SetValue((byte)0, ValueStateType.Invalid, false, default(Guid));
                    }
                    break;
                case DaliStdGenericCommandType.QueryControlGearPresent:
                    if (!HasOriginalAnswer(result.SendResponseFrame, ref ret))
                    {
                        result.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(255, 0, 0, 8, DaliCommandFrame.GetTickCount(), Byte.MaxValue, SignalDirection.ToEngine);
                    }
                    break;
                case DaliStdGenericCommandType.QueryLampFailure:
                    if (!HasOriginalAnswer(result.SendResponseFrame, ref ret))
                    {
                        result.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetLampFailureReply(), 0, 0, 8, DaliCommandFrame.GetTickCount(), Byte.MaxValue, SignalDirection.ToEngine);
                    }
                    break;
                case DaliStdGenericCommandType.QueryLampPowerOn:
                    if (!HasOriginalAnswer(result.SendResponseFrame, ref ret))
                    {
                        result.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetLampPowerOnReply(), 0, 0, 8, DaliCommandFrame.GetTickCount(), Byte.MaxValue, SignalDirection.ToEngine);
                    }
                    break;
                case DaliStdGenericCommandType.QueryLimitError:
                    if (!HasOriginalAnswer(result.SendResponseFrame, ref ret))
                    {
                        result.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetLimitErrorReply(), 0, 0, 8, DaliCommandFrame.GetTickCount(), Byte.MaxValue, SignalDirection.ToEngine);
                    }
                    break;
                case DaliStdGenericCommandType.QueryResetState:
                    if (!HasOriginalAnswer(result.SendResponseFrame, ref ret))
                    {
                        result.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetResetStateReply(), 0, 0, 8, DaliCommandFrame.GetTickCount(), Byte.MaxValue, SignalDirection.ToEngine);
                    }
                    break;
                case DaliStdGenericCommandType.QueryMissingShortAddress:
                    // Only a device with short address 255 answers, and its frame passes 255 as
                    // the second argument.
                    if (this.ShortAddress == 255 && !HasOriginalAnswer(result.SendResponseFrame, ref ret))
                    {
                        result.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetMissingShortAddressReply(), 255, 0, 8, DaliCommandFrame.GetTickCount(), Byte.MaxValue, SignalDirection.ToEngine);
                    }
                    break;
                case DaliStdGenericCommandType.QueryVersionNo:
                    if (!HasOriginalAnswer(result.SendResponseFrame, ref ret))
                    {
                        result.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetVersionNumberReply(), 0, 0, 8, DaliCommandFrame.GetTickCount(), Byte.MaxValue, SignalDirection.ToEngine);
                    }
                    break;
                case DaliStdGenericCommandType.QueryContentDtr0:
                    if (!HasOriginalAnswer(result.SendResponseFrame, ref ret))
                    {
                        result.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetContentDtr0Reply(), 0, 0, 8, DaliCommandFrame.GetTickCount(), Byte.MaxValue, SignalDirection.ToEngine);
                    }
                    break;
                case DaliStdGenericCommandType.QueryDeviceType:
                    {
                        // If there are no real ballast devices, we don't answer.
                        int deviceType = GetDeviceTypeReply();
                        // Skipped when no real device is registered (-1).
                        if (deviceType >= 0 && deviceType <= 255 && !HasOriginalAnswer(result.SendResponseFrame, ref ret))
                        {
                            result.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame((byte)deviceType, 0, 0, 8, DaliCommandFrame.GetTickCount(), Byte.MaxValue, SignalDirection.ToEngine);
                        }
                        break;
                    }
                case DaliStdGenericCommandType.QueryPhysicalMinimum:
                    if (!HasOriginalAnswer(result.SendResponseFrame, ref ret))
                    {
                        result.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetPhysicalMinimumReply(), 0, 0, 8, DaliCommandFrame.GetTickCount(), Byte.MaxValue, SignalDirection.ToEngine);
                    }
                    break;
                case DaliStdGenericCommandType.QueryPowerFailure:
                    if (!HasOriginalAnswer(result.SendResponseFrame, ref ret))
                    {
                        result.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetPowerFailureReply(), 0, 0, 8, DaliCommandFrame.GetTickCount(), Byte.MaxValue, SignalDirection.ToEngine);
                    }
                    break;
                case DaliStdGenericCommandType.QueryContentDtr1:
                    if (!HasOriginalAnswer(result.SendResponseFrame, ref ret))
                    {
                        result.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetContentDtr1Reply(), 0, 0, 8, DaliCommandFrame.GetTickCount(), Byte.MaxValue, SignalDirection.ToEngine);
                    }
                    break;
                case DaliStdGenericCommandType.QueryContentDtr2:
                    if (!HasOriginalAnswer(result.SendResponseFrame, ref ret))
                    {
                        result.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetContentDtr2Reply(), 0, 0, 8, DaliCommandFrame.GetTickCount(), Byte.MaxValue, SignalDirection.ToEngine);
                    }
                    break;
                case DaliStdGenericCommandType.QueryOperatingMode:
                    // Version-2 queries are answered only when the version number is above 1;
                    // otherwise no reply is built.
                    if (HasVersion20() && !HasOriginalAnswer(result.SendResponseFrame, ref ret))
                    {
                        result.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetOperatingModeReply(), 0, 0, 8, DaliCommandFrame.GetTickCount(), Byte.MaxValue, SignalDirection.ToEngine);
                    }
                    break;
                case DaliStdGenericCommandType.QueryLightSourceType:
                    if (HasVersion20() && !HasOriginalAnswer(result.SendResponseFrame, ref ret))
                    {
                        result.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetLightSourceTypeReply(), 0, 0, 8, DaliCommandFrame.GetTickCount(), Byte.MaxValue, SignalDirection.ToEngine);
                    }
                    break;
                case DaliStdGenericCommandType.QueryActualLevel:
                    if (!HasOriginalAnswer(result.SendResponseFrame, ref ret))
                    {
                        result.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetActualLevelReply(), 0, 0, 8, DaliCommandFrame.GetTickCount(), Byte.MaxValue, SignalDirection.ToEngine);
                    }
                    break;
                case DaliStdGenericCommandType.QueryMaxLevel:
                    if (!HasOriginalAnswer(result.SendResponseFrame, ref ret))
                    {
                        result.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetMaxLevelReply(), 0, 0, 8, DaliCommandFrame.GetTickCount(), Byte.MaxValue, SignalDirection.ToEngine);
                    }
                    break;
                case DaliStdGenericCommandType.QueryMinLevel:
                    if (!HasOriginalAnswer(result.SendResponseFrame, ref ret))
                    {
                        result.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetMinLevelReply(), 0, 0, 8, DaliCommandFrame.GetTickCount(), Byte.MaxValue, SignalDirection.ToEngine);
                    }
                    break;
                case DaliStdGenericCommandType.QueryPowerOnLevel:
                    if (!HasOriginalAnswer(result.SendResponseFrame, ref ret))
                    {
                        result.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetPowerOnLevelReply(), 0, 0, 8, DaliCommandFrame.GetTickCount(), Byte.MaxValue, SignalDirection.ToEngine);
                    }
                    break;
                case DaliStdGenericCommandType.QuerySystemFailureLevel:
                    if (!HasOriginalAnswer(result.SendResponseFrame, ref ret))
                    {
                        result.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetSystemFailureLevelReply(), 0, 0, 8, DaliCommandFrame.GetTickCount(), Byte.MaxValue, SignalDirection.ToEngine);
                    }
                    break;
                case DaliStdGenericCommandType.QueryFadeTimeFadeRate:
                    if (!HasOriginalAnswer(result.SendResponseFrame, ref ret))
                    {
                        result.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetFadeTimeFadeRateReply(), 0, 0, 8, DaliCommandFrame.GetTickCount(), Byte.MaxValue, SignalDirection.ToEngine);
                    }
                    break;
                case DaliStdGenericCommandType.QueryManufacturerSpecificMode:
                    if (HasVersion20() && !HasOriginalAnswer(result.SendResponseFrame, ref ret))
                    {
                        result.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetManufacturerSpecificModeReply(), 0, 0, 8, DaliCommandFrame.GetTickCount(), Byte.MaxValue, SignalDirection.ToEngine);
                    }
                    break;
                case DaliStdGenericCommandType.QueryNextDeviceType:
                    if (HasVersion20() && !HasOriginalAnswer(result.SendResponseFrame, ref ret))
                    {
                        result.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetNextDeviceTypeReply(), 0, 0, 8, DaliCommandFrame.GetTickCount(), Byte.MaxValue, SignalDirection.ToEngine);
                    }
                    break;
                case DaliStdGenericCommandType.QueryExtendedFadeTime:
                    if (HasVersion20() && !HasOriginalAnswer(result.SendResponseFrame, ref ret))
                    {
                        result.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetExtendedFadeTimeReply(), 0, 0, 8, DaliCommandFrame.GetTickCount(), Byte.MaxValue, SignalDirection.ToEngine);
                    }
                    break;
                case DaliStdGenericCommandType.QueryControlGearFailure:
                    if (HasVersion20() && !HasOriginalAnswer(result.SendResponseFrame, ref ret))
                    {
                        result.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetControlGearFailureReply(), 0, 0, 8, DaliCommandFrame.GetTickCount(), Byte.MaxValue, SignalDirection.ToEngine);
                    }
                    break;
                case DaliStdGenericCommandType.QuerySceneLevel0:
                case DaliStdGenericCommandType.QuerySceneLevel1:
                case DaliStdGenericCommandType.QuerySceneLevel2:
                case DaliStdGenericCommandType.QuerySceneLevel3:
                case DaliStdGenericCommandType.QuerySceneLevel4:
                case DaliStdGenericCommandType.QuerySceneLevel5:
                case DaliStdGenericCommandType.QuerySceneLevel6:
                case DaliStdGenericCommandType.QuerySceneLevel7:
                case DaliStdGenericCommandType.QuerySceneLevel8:
                case DaliStdGenericCommandType.QuerySceneLevel9:
                case DaliStdGenericCommandType.QuerySceneLevel10:
                case DaliStdGenericCommandType.QuerySceneLevel11:
                case DaliStdGenericCommandType.QuerySceneLevel12:
                case DaliStdGenericCommandType.QuerySceneLevel13:
                case DaliStdGenericCommandType.QuerySceneLevel14:
                case DaliStdGenericCommandType.QuerySceneLevel15:
                    {
                        // Query scene codes are 16 in a row, so subtracting 176 gives scene 0..15.
                        var number = (byte)(frame.Command - 176);
                        byte sceneValue;
                        if (GetSceneLevel(number, out sceneValue) && !HasOriginalAnswer(result.SendResponseFrame, ref ret))
                        {
                            result.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(sceneValue, 0, 0, 8, DaliCommandFrame.GetTickCount(), Byte.MaxValue, SignalDirection.ToEngine);
                        }
                        break;
                    }
                case DaliStdGenericCommandType.QueryGroup0To7:
                    if (!HasOriginalAnswer(result.SendResponseFrame, ref ret))
                    {
                        result.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetGroupsLowReply(), 0, 0, 8, DaliCommandFrame.GetTickCount(), Byte.MaxValue, SignalDirection.ToEngine);
                    }
                    break;
                case DaliStdGenericCommandType.QueryGroup8To15:
                    if (!HasOriginalAnswer(result.SendResponseFrame, ref ret))
                    {
                        result.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetGroupsHighReply(), 0, 0, 8, DaliCommandFrame.GetTickCount(), Byte.MaxValue, SignalDirection.ToEngine);
                    }
                    break;
                case DaliStdGenericCommandType.QueryRandomAddressH:
                    if (!HasOriginalAnswer(result.SendResponseFrame, ref ret))
                    {
                        result.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetRandomAddressHReply(), 0, 0, 8, DaliCommandFrame.GetTickCount(), Byte.MaxValue, SignalDirection.ToEngine);
                    }
                    break;
                case DaliStdGenericCommandType.QueryRandomAddressM:
                    if (!HasOriginalAnswer(result.SendResponseFrame, ref ret))
                    {
                        result.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetRandomAddressMReply(), 0, 0, 8, DaliCommandFrame.GetTickCount(), Byte.MaxValue, SignalDirection.ToEngine);
                    }
                    break;
                case DaliStdGenericCommandType.QueryRandomAddressL:
                    if (!HasOriginalAnswer(result.SendResponseFrame, ref ret))
                    {
                        result.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetRandomAddressLReply(), 0, 0, 8, DaliCommandFrame.GetTickCount(), Byte.MaxValue, SignalDirection.ToEngine);
                    }
                    break;
                case DaliStdGenericCommandType.ReadMemoryLocationFromDtr0Dtr1:
                    {
                        byte data1;
                        // DTR1 selects the bank and DTR0 the location; a failed read gives no
                        // reply.
                        if (ReadMemoryLocation(DataTransferRegisterDTR1, DataTransferRegisterDTR0, out data1))
                        {
                            // The return value is not used here, so the simulated reply replaces
                            // any existing one, and ret is forced to false.
                            HasOriginalAnswer(result.SendResponseFrame, ref ret);
                            result.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(data1, 0, 0, 8, DaliCommandFrame.GetTickCount(), Byte.MaxValue, SignalDirection.ToEngine);
                            ret = false;
                        }
                        break;
                    }
                case DaliStdGenericCommandType.SetShortAddressFromDtr0:
                    if (frame.IsSentTwice)
                    {
                        SetShortAddressFromDtr(DataTransferRegisterDTR0);
                    }
                    break;
                case DaliStdGenericCommandType.EnableWriteMemory:
                    if (frame.IsSentTwice)
                    {
                        EnableWriteMemory();
                    }
                    break;
                case DaliStdGenericCommandType.ApplicationExtendedCommand0:
                case DaliStdGenericCommandType.ApplicationExtendedCommand1:
                case DaliStdGenericCommandType.ApplicationExtendedCommand2:
                case DaliStdGenericCommandType.ApplicationExtendedCommand3:
                case DaliStdGenericCommandType.ApplicationExtendedCommand4:
                case DaliStdGenericCommandType.ApplicationExtendedCommand5:
                case DaliStdGenericCommandType.ApplicationExtendedCommand6:
                case DaliStdGenericCommandType.ApplicationExtendedCommand7:
                case DaliStdGenericCommandType.ApplicationExtendedCommand8:
                case DaliStdGenericCommandType.ApplicationExtendedCommand9:
                case DaliStdGenericCommandType.ApplicationExtendedCommand10:
                case DaliStdGenericCommandType.ApplicationExtendedCommand11:
                case DaliStdGenericCommandType.ApplicationExtendedCommand12:
                case DaliStdGenericCommandType.ApplicationExtendedCommand13:
                case DaliStdGenericCommandType.ApplicationExtendedCommand14:
                case DaliStdGenericCommandType.ApplicationExtendedCommand15:
                case DaliStdGenericCommandType.ApplicationExtendedCommand16:
                case DaliStdGenericCommandType.ApplicationExtendedCommand17:
                case DaliStdGenericCommandType.ApplicationExtendedCommand18:
                case DaliStdGenericCommandType.ApplicationExtendedCommand19:
                case DaliStdGenericCommandType.ApplicationExtendedCommand20:
                case DaliStdGenericCommandType.ApplicationExtendedCommand21:
                case DaliStdGenericCommandType.ApplicationExtendedCommand22:
                case DaliStdGenericCommandType.ApplicationExtendedCommand23:
                case DaliStdGenericCommandType.ApplicationExtendedCommand24:
                case DaliStdGenericCommandType.ApplicationExtendedCommand25:
                case DaliStdGenericCommandType.ApplicationExtendedCommand26:
                case DaliStdGenericCommandType.ApplicationExtendedCommand27:
                case DaliStdGenericCommandType.ApplicationExtendedCommand28:
                case DaliStdGenericCommandType.ApplicationExtendedCommand29:
                case DaliStdGenericCommandType.ApplicationExtendedCommand30:
                case DaliStdGenericCommandType.QueryExtendedVersionNo:
                    {
                        DaliEngineRealDevice real;
                        // Extended commands go to the device type enabled by the frame before;
                        // with none enabled they are ignored and ret stays true.
                        if (this.activeDeviceType != DaliRealBallastDeviceType.None &&
                            this.realDevices.TryGetValue(this.activeDeviceType, out real))
                        {
                            ret = real.ProcessApplicationExtendedCommand(frame, result);
                        }
                        break;
                    }
            }

            return ret;
        }

        private void SetPowerOnLevelFromDtr()
        {
            PropObjPowerOnLevel.SetValue(DataTransferRegisterDTR0, ValueStateType.Valid, false, default(Guid));
        }

        private void SetSystemFailureLevelFromDtr()
        {
            // The colour device stores its system failure colour before the level is taken from
            // DTR0.
            GetColorControlDevice()?.StoreSystemFailureColor();
            PropObjSystemFailureLevel.SetValue(DataTransferRegisterDTR0, ValueStateType.Valid, false, default(Guid));
        }

        private void StoreActualLevelInDtr0()
        {
            // The colour device stores its colour data before DTR0 gets the current level.
            GetColorControlDevice()?.StoreActualColorInDtr();
            DataTransferRegisterDTR0 = ActualArcValue;
        }

        /// <summary>
        /// Called to handle the simulation of special DALI commands.
        /// </summary>
        /// <param name="frame">The frame to check.</param>
        /// <param name="result">The result that receives the response frame.</param>
        /// <param name="realDevice">Receives the enabled device type.</param>
        /// <returns>The simulation result.</returns>
        private bool SimulateStdGeneric(DaliFsmCommand frame, DaliFsmResult result, ref DaliRealBallastDeviceType realDevice)
        {
            bool ret = true;

            // The special command set writes the data transfer and search registers and runs the
            // addressing steps.
            DaliStdSpecialCommandType command = (DaliStdSpecialCommandType)(byte)frame.Command;
            switch (command)
            {
                case DaliStdSpecialCommandType.Dtr0:
                    DataTransferRegisterDTR0 = frame.Data[0];
                    break;
                case DaliStdSpecialCommandType.Dtr1:
                    DataTransferRegisterDTR1 = frame.Data[0];
                    break;
                case DaliStdSpecialCommandType.Dtr2:
                    DataTransferRegisterDTR2 = frame.Data[0];
                    break;
                case DaliStdSpecialCommandType.Terminate:
                    // Terminate needs no repeat; Initialise and Randomise act only when sent
                    // twice.
                    SetInitialisationState(InitialisationState.Off);
                    break;
                case DaliStdSpecialCommandType.Initialise:
                    if (frame.IsSentTwice)
                    {
                        SetInitialisationState(InitialisationState.Enabled);
                    }
                    break;
                case DaliStdSpecialCommandType.Randomise:
                    // The result may ask for randomising to be skipped, even when the command was
                    // sent twice.
                    if (frame.IsSentTwice && !result.IgnoreRandomizeDeviceCommand)
                    {
                        Randomise();
                    }
                    break;
                case DaliStdSpecialCommandType.Compare:
                    // Builds the 24-bit search address: H 0x12, M 0x34, L 0x56 give 0x123456; a
                    // match answers 255.
                    uint address = (uint)this.SearchAddressH << 16 | (uint)this.SearchAddressM << 8 | this.SearchAddressL;
                    if (CompareSearchAddress(address) && !HasOriginalAnswer(result.SendResponseFrame, ref ret))
                    {
                        // Send to session.
                        result.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(255, 0, 0, 8, DaliCommandFrame.GetTickCount(), Byte.MaxValue, SignalDirection.ToEngine);
                    }
                    break;
                case DaliStdSpecialCommandType.Withdraw:
                    // Withdraw acts on this device's own random address.
                    WithdrawAddress(RandomAddress);
                    break;
                case DaliStdSpecialCommandType.SearchAddressH:
                    SearchAddressH = frame.Data[0];
                    break;
                case DaliStdSpecialCommandType.SearchAddressM:
                    SearchAddressM = frame.Data[0];
                    break;
                case DaliStdSpecialCommandType.SearchAddressL:
                    SearchAddressL = frame.Data[0];
                    break;
                case DaliStdSpecialCommandType.ProgrammShortAddress:
                    byte arg = frame.Data[0];
                    byte addr = Byte.MaxValue;
                    // The address is applied only when the data byte is a valid short address, and
                    // then with the random address.
                    if (DaliCommandHelper.IsShortAddress(arg, ref addr, false))
                    {
                        SetShortAddress(RandomAddress, addr);
                    }
                    break;
                case DaliStdSpecialCommandType.VerifyShortAddress:
                    // Replies only when the check returns a non-zero byte.
                    byte validAddress = VerifyShortAddress(frame.Address);
                    if (validAddress != 0 && !HasOriginalAnswer(result.SendResponseFrame, ref ret))
                    {
                        // Send to session.
                        result.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(validAddress, 0, 0, 8, DaliCommandFrame.GetTickCount(), Byte.MaxValue, SignalDirection.ToEngine);
                    }
                    break;
                case DaliStdSpecialCommandType.QueryShortAddress:
                    byte queryShortAddress = QueryShortAddress(RandomAddress);
                    if (queryShortAddress != 0 && !HasOriginalAnswer(result.SendResponseFrame, ref ret))
                    {
                        // Send to session.
                        result.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(queryShortAddress, 0, 0, 8, DaliCommandFrame.GetTickCount(), Byte.MaxValue, SignalDirection.ToEngine);
                    }
                    break;
                case DaliStdSpecialCommandType.EnableDeviceType:
                    // The result goes out through realDevice, and SimulateFrame keeps it for
                    // exactly the next frame.
                    realDevice = EnableDeviceType(frame.Data[0]);
                    break;
            }

            return ret;
        }
    }
}
