/*
 * Models one DALI standard control gear on top of DWP. It keeps the gear's configuration and state
 * as property objects registered in Properties, decodes incoming frames in M, and turns level,
 * scene and colour changes into calls on lightOutput. M routes each command by its set type to the
 * direct-arc-power, standard or special handler. Level commands funnel through ApplyLevel, which
 * clamps the target with SetTargetLevel, takes a fade duration from fadeKind, drives lightOutput
 * for plain dimming, colour temperature or RGB, and then refreshes the limit-error flag and the
 * power estimate. Queries answer by assigning context.SendResponseFrame. Extensions live as NWP
 * handlers keyed by DaliRealBallastDeviceType, and an EnableDeviceType command arms one of them
 * for the following command.
 */
using System;
using System.Collections.Generic;
using Torverex.Base.Utils;
using Torverex.Dali;
using Torverex.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;

namespace A{
internal sealed class GWP:DWP
{
    /// <summary>
    /// Chooses the branch taken by ApplyLevel, GoToScene and GetSceneValues. Any mode other than
    /// Dimmable also needs the Dt8ColorControl handler from GetColorControl before it changes
    /// anything.
    /// </summary>
    internal enum ColorMode
    {
        Dimmable = 0,
        ColorTemperature = 1,
        Rgb = 2
    }

    /// <summary>
    /// Sets what GetFadeDuration returns: Configured gives FadeTimeMs, Step gives a fixed 200 ms,
    /// and Instant falls to the default of 0. The step and up/down commands set Step for one
    /// ApplyLevel call only, then set it back to Configured.
    /// </summary>
    private enum FadeKind
    {
        Configured = 0,
        Step = 1,
        Instant = 2
    }

    /// <summary>
    /// O uses it as K / 2, that is 500, when it schedules the next identify toggle from the
    /// microsecond counter.
    /// </summary>
    public static readonly int K = 1000;

    public static int pa;

    internal readonly CG propTargetLevel;

    internal readonly CG propActualLevel;

    internal readonly CG propCurrentLevel;

    internal readonly CG propLastActiveLevel;

    internal readonly CG propMinLevel;

    internal readonly CG propMaxLevel;

    internal readonly CG propSystemFailureLevel;

    internal readonly CG propPowerOnLevel;

    internal readonly CG propFadeTime;

    internal readonly CG propFadeRate;

    internal readonly CG propExtendedFadeTime;

    internal readonly CG propStatusError;

    internal readonly ZCP propTemperatureKelvinMin;

    internal readonly ZCP propTemperatureKelvinMax;

    internal readonly CG propBallastColorType;

    internal readonly RWP propElectricPowerCurrent;

    internal readonly RWP propElectricPowerLightOff;

    internal readonly RWP propElectricPowerMin;

    internal readonly RWP propElectricPowerMax;

    internal readonly RWP propLuminancePercentCurrent;

    /// <summary>
    /// Holds sixteen entries, one for each scene index 0..15. The value 255 (byte.MaxValue) marks a
    /// scene the gear does not take part in; GoToScene, GetSceneValues, TryGetSceneLevel and
    /// RemoveFromScene all depend on that value.
    /// </summary>
    internal readonly List<CG> propScenes;

    internal readonly CG propOperatingMode;

    internal readonly CG propLightSourceType;

    internal readonly CG propManufacturerSpecificMode;

    /// <summary>
    /// ApplyLevel, GoToScene and P pass brightness fractions in 0..1, kelvin values or RGB
    /// fractions to this object through its K, P, W and S calls. O and Q call its P with a bool.
    /// </summary>
    internal readonly SG lightOutput;

    /// <summary>
    /// Holds at most one handler per device type. AddDeviceType fills it for Dt6LedModules and
    /// Dt8ColorControl only. GetColorControl, GetEnabledDeviceType, GetDeviceTypeCode, P, I() and
    /// the extended-command branch all read it.
    /// </summary>
    private readonly Dictionary<DaliRealBallastDeviceType, NWP> deviceTypeHandlers = new Dictionary<DaliRealBallastDeviceType, NWP>();

    /// <summary>
    /// M overwrites this after every command with the type that HandleSpecialCommand reported, and
    /// that type is None unless the command was EnableDeviceType. An enabled type therefore lasts
    /// for exactly the next command; H() also clears it.
    /// </summary>
    protected DaliRealBallastDeviceType enabledDeviceType = DaliRealBallastDeviceType.None;

    /// <summary>
    /// Counter value after which O flips identifyLightOn. Setting it to 0 lets the next O call flip
    /// at once while base.PP is true.
    /// </summary>
    private long nextIdentifyToggleMicros;

    private bool identifyLightOn;

    /// <summary>
    /// F(true) fills fadeTimeOverridden, savedLevel and savedFadeTime, and F(false) reads them
    /// back, so the two calls must come in that order.
    /// </summary>
    private bool fadeTimeOverridden;

    private byte savedLevel;

    private byte savedFadeTime;

    /// <summary>
    /// Holds the last value written to FadeRunning, even when the status bit itself is left
    /// unchanged. P reads it to decide whether an actual-level report may overwrite the current
    /// level.
    /// </summary>
    private bool fadeRunningFlag;

    private FadeKind fadeKind;

    /// <summary>
    /// Stays Dimmable unless code outside this class changes it, since nothing in this class
    /// assigns it after the constructor.
    /// </summary>
    internal ColorMode colorMode;

    private ZCP memberOfGroups;

    private CG deviceExtensionType;

    private bool writeEnableState;

    /// <summary>
    /// QueryPhysicalMinimum reports this field through VarPhm and GetPhysicalMinimum, and I() sets
    /// it back to 0.
    /// </summary>
    private byte physicalMinimum;

    /// <summary>
    /// Bit n of its L value means membership of group n, for n from 0 to 15. The constructor limits
    /// the value to the range 0..65535, which is sixteen bits.
    /// </summary>
    public ZCP PropObjMemberOfGroups
    {
        get{
            return memberOfGroups;
        }
        protected set{
            memberOfGroups = value;
        }
    }

    public CG PropObjDeviceExtensionType
    {
        get{
            return deviceExtensionType;
        }
        protected set{
            deviceExtensionType = value;
        }
    }

    /// <summary>
    /// Uses the extended fade time only when the plain fade time is 0 and the extended byte is
    /// nonzero. Example: an extended byte of 0x23 (35) gives base 3 and multiplier 2, so the result
    /// is 6. Any other case goes through GG.P with the 0..15 fade time.
    /// </summary>
    public uint FadeTimeMs
    {
        get
        {
            if (propFadeTime.L == 0 && propExtendedFadeTime.L > 0)
            {
                return (uint)ExtendedFadeTimeBase * ExtendedFadeTimeMultiplier;
            }

            return GG.P((int)propFadeTime.L);
        }
    }

    /// <summary>
    /// Reads and writes the same group bits that J, U, AddToGroup and RemoveFromGroup use, and
    /// GetGroupsLow/GetGroupsHigh split it into two bytes.
    /// </summary>
    protected uint GroupMask
    {
        get
        {
            return PropObjMemberOfGroups.L;
        }
        set
        {
            PropObjMemberOfGroups.L(value, DH.YH.S, false);
        }
    }

    protected byte TargetLevel => propTargetLevel.L;

    /// <summary>
    /// The setter ignores 0 and 255, so switching off or a scene mask value never becomes the last
    /// active level; the stored value stays in 1..254.
    /// </summary>
    protected byte LastActiveLevel
    {
        get{
            return propLastActiveLevel.L;
        }
        set{
            if (value > 0 && value < byte.MaxValue)
                propLastActiveLevel.L(value, DH.YH.S, false);
        }
    }

    protected byte PowerOnLevel
    {
        get
        {
            return propPowerOnLevel.L;
        }
        set
        {
            propPowerOnLevel.L(value, DH.YH.S, false);
        }
    }

    protected byte SystemFailureLevel
    {
        get
        {
            return propSystemFailureLevel.L;
        }
        set
        {
            propSystemFailureLevel.L(value, DH.YH.S, false);
        }
    }

    /// <summary>
    /// The value is stored as given, with no check against MaxLevel. SetTargetLevel,
    /// SetCurrentLevel and PP test the minimum before the maximum.
    /// </summary>
    protected byte MinLevel
    {
        get
        {
            return propMinLevel.L;
        }
        set
        {
            propMinLevel.L(value, DH.YH.S, false);
        }
    }

    protected byte MaxLevel
    {
        get
        {
            return propMaxLevel.L;
        }
        set
        {
            propMaxLevel.L(value, DH.YH.S, false);
        }
    }

    /// <summary>
    /// Clamps into 1..15: 0 is stored as 1, and anything above 15 is stored as 15, so 20 becomes
    /// 15.
    /// </summary>
    protected byte FadeRate
    {
        get
        {
            return propFadeRate.L;
        }
        set
        {
            propFadeRate.L(value > 15 ? (byte)15 : (value == 0 ? (byte)1 : value), DH.YH.S, false);
        }
    }

    /// <summary>
    /// Values of 16 and above are stored as 15, and 0..15 pass through unchanged. Example:
    /// SetFadeTime(40) stores 15.
    /// </summary>
    protected byte FadeTime
    {
        get
        {
            return propFadeTime.L;
        }
        set
        {
            propFadeTime.L(value < 16 ? value : (byte)15, DH.YH.S, false);
        }
    }

    /// <summary>
    /// The extended fade byte keeps the base in bits 0-3 and the multiplier in bits 4-6. Any byte
    /// above 79 (0x4F, which is multiplier 4 with base 15 and the largest these setters build)
    /// reads back as 0. Setting a base above 15 clears the whole byte; otherwise the multiplier
    /// bits under mask 0x70 are kept.
    /// </summary>
    protected byte ExtendedFadeTimeBase
    {
        get{
            return (byte)((propExtendedFadeTime.L > 79) ? 0 : (propExtendedFadeTime.L & 0xF));
        }
        set{
            if (value > 15){
                propExtendedFadeTime.L = 0;
            }
            else{
                byte multiplierBits = (byte)(propExtendedFadeTime.L & 0x70);
                propExtendedFadeTime.L = (byte)(value | multiplierBits);
            }

            ((DH)propExtendedFadeTime).L = DH.YH.S;
        }
    }

    /// <summary>
    /// Setting a multiplier above 4 clears the whole byte; otherwise it is shifted into bits 4-6
    /// and the low-nibble base is kept. Example: with base 3, setting multiplier 2 stores (2
    /// &lt;&lt; 4) | 3 = 0x23.
    /// </summary>
    protected byte ExtendedFadeTimeMultiplier
    {
        get{
            return (byte)((propExtendedFadeTime.L > 79) ? 0 : ((propExtendedFadeTime.L >> 4) & 7));
        }
        set{
            if (value > 4){
                propExtendedFadeTime.L = 0;
            }
            else{
                byte baseBits = (byte)(propExtendedFadeTime.L & 0xF);
                propExtendedFadeTime.L = (byte)((value << 4) | baseBits);
            }

            ((DH)propExtendedFadeTime).L = DH.YH.S;
        }
    }

    protected byte OperatingMode
    {
        get
        {
            return propOperatingMode.L;
        }
        set
        {
            propOperatingMode.L(value, DH.YH.S, false);
        }
    }

    protected bool VarWriteEnableStateEnabled
    {
        get
        {
            return writeEnableState;
        }
        set
        {
            writeEnableState = value;
        }
    }

    /// <summary>
    /// Each status flag below passes one index of PropObjStatus.L to GG.S or GG.P: 0
    /// ControlGearFailure, 1 LampFailure, 2 LampOn, 3 LimitError, 4 FadeRunning, 5 ResetState, 6
    /// MissingShortAddress, 7 PowerCycleSeen. A setter writes only when its GG.P test of the
    /// current byte and the new value returns false, and its guard also checks IsSimulatorDevice.
    /// </summary>
    protected bool ControlGearFailure
    {
        get
        {
            return GG.S(PropObjStatus.L, 0);
        }
        set
        {
            if (IsSimulatorDevice && !GG.P(PropObjStatus.L, value, 0))
                PropObjStatus.L((byte)GG.P(PropObjStatus.L, 0, value), false);
        }
    }

    protected bool LampFailure
    {
        get
        {
            return GG.S(PropObjStatus.L, 1);
        }
        set
        {
            if (!IsSimulatorDevice && !GG.P(PropObjStatus.L, value, 1))
                PropObjStatus.L((byte)GG.P(PropObjStatus.L, 1, value), false);
        }
    }

    protected bool LampOn
    {
        get
        {
            return GG.S(PropObjStatus.L, 2);
        }
        set
        {
            if (IsSimulatorDevice && !GG.P(PropObjStatus.L, value, 2))
                PropObjStatus.L((byte)GG.P(PropObjStatus.L, 2, value), false);
        }
    }

    protected bool LimitError
    {
        get
        {
            return GG.S(PropObjStatus.L, 3);
        }
        set
        {
            if (IsSimulatorDevice && !GG.P(PropObjStatus.L, value, 3))
                PropObjStatus.L((byte)GG.P(PropObjStatus.L, 3, value), false);
        }
    }

    /// <summary>
    /// Records fadeRunningFlag before the guard, so P sees the new value even when the status byte
    /// is not rewritten.
    /// </summary>
    internal bool FadeRunning
    {
        get
        {
            return GG.S(PropObjStatus.L, 4);
        }
        set
        {
            fadeRunningFlag = value;
            if (IsSimulatorDevice && !GG.P(PropObjStatus.L, value, 4))
                PropObjStatus.L((byte)GG.P(PropObjStatus.L, 4, value), false);
        }
    }

    protected bool ResetState
    {
        get
        {
            return GG.S(PropObjStatus.L, 5);
        }
        set
        {
            if (IsSimulatorDevice && !GG.P(PropObjStatus.L, value, 5))
                PropObjStatus.L((byte)GG.P(PropObjStatus.L, 5, value), false);
        }
    }

    protected bool MissingShortAddress
    {
        get
        {
            return GG.S(PropObjStatus.L, 6);
        }
        set
        {
            if (IsSimulatorDevice && !GG.P(PropObjStatus.L, value, 6))
                PropObjStatus.L((byte)GG.P(PropObjStatus.L, 6, value), false);
        }
    }

    protected bool PowerCycleSeen
    {
        get
        {
            return GG.S(PropObjStatus.L, 7);
        }
        set
        {
            if (IsSimulatorDevice && !GG.P(PropObjStatus.L, value, 7))
                PropObjStatus.L((byte)GG.P(PropObjStatus.L, 7, value), false);
        }
    }

    protected byte VarPhm
    {
        get
        {
            return physicalMinimum;
        }
        set
        {
            physicalMinimum = value;
        }
    }

    /// <summary>
    /// Writing here skips the Min/Max clamp that SetCurrentLevel applies. The recall commands and
    /// Off set the level through this direct path before they call ApplyLevel.
    /// </summary>
    internal byte CurrentLevel
    {
        get
        {
            return propCurrentLevel.L;
        }
        set
        {
            propCurrentLevel.L = value;
        }
    }

    /// <summary>
    /// Creates each property object against the shared Properties collection with a default, a
    /// minimum and a maximum. Examples are LastActiveLevel defaulting to 254 within 1..254, and
    /// fade time and fade rate limited to 0..15. It then places the identification properties into
    /// cells.
    /// </summary>
    public GWP(byte address, uint randomAddress, Guid deviceGuid, DaliDeviceState state, bool flagA, bool flagB, DaliDeviceType deviceType)
        : base(DaliProtocolType.DaliStandard, address, randomAddress, deviceGuid, state, flagA, flagB, deviceType)
    {
        fadeKind = FadeKind.Configured;
        fadeRunningFlag = false;
        colorMode = ColorMode.Dimmable;
        lightOutput = new SG(this);
        // True when the gear starts Online or has no random address, that is 0.
        base.WP = state == DaliDeviceState.Online || randomAddress == 0;
        nextIdentifyToggleMicros = 0L;
        identifyLightOn = false;
        PropObjRandomAddress.GetterDaliCommandSequenceType = TBP.EBP.S;
        PropObjRandomAddress.Priority = DH.TH.W;
        PropObjVersionNo.GetterDaliCommandSequenceType = TBP.EBP.V;
        PropObjMemberOfGroups = new ZCP(Properties, DaliDevicePropertyIds.PropIdMemberOfGroups, DH.YH.P, TBP.EBP.J, TBP.EBP.U, 0u, 0u, 65535u, DH.TH.U, 0u, allowConfiguration: true);
        propTargetLevel = new CG(Properties, DaliDevicePropertyIds.PropIdTargetLevel, DH.YH.P, TBP.EBP.K, TBP.EBP.P, 0, 0, 254, DH.TH.W, 0u, allowConfiguration: true);
        propActualLevel = new CG(Properties, DaliDevicePropertyIds.PropIdActualLevel, DH.YH.P, TBP.EBP.P, TBP.EBP.W, 0, 0, 254, DH.TH.S, 0u, allowConfiguration: false);
        propCurrentLevel = new CG(Properties, DaliDevicePropertyIds.PropIdCurrentLevel, DH.YH.P, TBP.EBP.P, TBP.EBP.P, 0, 0, 254, DH.TH.P, 0u, allowConfiguration: false);
        propLastActiveLevel = new CG(Properties, DaliDevicePropertyIds.PropIdLastActiveLevel, DH.YH.P, TBP.EBP.P, TBP.EBP.P, 254, 1, 254, DH.TH.P, 0u, allowConfiguration: false);
        propMinLevel = new CG(Properties, DaliDevicePropertyIds.PropIdMinLevel, DH.YH.W, TBP.EBP.O, TBP.EBP.F, 0, 0, 254, DH.TH.W, 0u, allowConfiguration: true);
        propMaxLevel = new CG(Properties, DaliDevicePropertyIds.PropIdMaxLevel, DH.YH.W, TBP.EBP.M, TBP.EBP.Q, 0, 0, 254, DH.TH.W, 0u, allowConfiguration: true);
        propSystemFailureLevel = new CG(Properties, DaliDevicePropertyIds.PropIdSystemFailureLevel, zz(), TBP.EBP.H, TBP.EBP.N, 0, 0, byte.MaxValue, DH.TH.W, 0u, allowConfiguration: true);
        propPowerOnLevel = new CG(Properties, DaliDevicePropertyIds.PropIdPowerOnLevel, zz(), TBP.EBP.E, TBP.EBP.L, 0, 0, byte.MaxValue, DH.TH.W, 0u, allowConfiguration: true);
        propFadeTime = new CG(Properties, DaliDevicePropertyIds.PropIdFadeTime, DH.YH.W, TBP.EBP.T, TBP.EBP.D, 0, 0, 15, DH.TH.W, 0u, allowConfiguration: true);
        propFadeRate = new CG(Properties, DaliDevicePropertyIds.PropIdFadeRate, DH.YH.W, TBP.EBP.I, TBP.EBP.BP, 0, 0, 15, DH.TH.W, 0u, allowConfiguration: true);
        propBallastColorType = new CG(Properties, DaliDevicePropertyIds.PropIdBallastColorType, DH.YH.P, TBP.EBP.P, TBP.EBP.P, 0, 0, 8, DH.TH.W, 0u, allowConfiguration: false);
        PropObjStatus = new CG(Properties, DaliDevicePropertyIds.PropIdStatus, zz(), TBP.EBP.P, TBP.EBP.PP, 0, 0, byte.MaxValue, DH.TH.W, 0u, allowConfiguration: false)
        {
            K = true
        };
        propLuminancePercentCurrent = new RWP(Properties, DaliDevicePropertyIds.PropIdLuminancePercentCurrent, DH.YH.P, TBP.EBP.P, TBP.EBP.P, 0.0, 0.0, 100.0, DH.TH.P, 0u, allowConfiguration: true, null, 1E-05);
        propElectricPowerCurrent = new RWP(Properties, DaliDevicePropertyIds.PropIdElectricPowerCurrent, DH.YH.P, TBP.EBP.P, TBP.EBP.P, 0.0, 0.0, double.MaxValue, DH.TH.P, 0u, allowConfiguration: true, null, 1E-05);
        // Default power figures are 5 with the light off, 10 at MinLevel and 20 at MaxLevel.
        // UpdateElectricPower interpolates between them.
        propElectricPowerLightOff = new RWP(Properties, DaliDevicePropertyIds.PropIdElectricPowerLightOff, DH.YH.P, TBP.EBP.P, TBP.EBP.P, 5.0, 0.0, double.MaxValue, DH.TH.P, 0u, allowConfiguration: false, null, 1E-05);
        propElectricPowerMin = new RWP(Properties, DaliDevicePropertyIds.PropIdElectricPowerMin, DH.YH.P, TBP.EBP.P, TBP.EBP.P, 10.0, 0.0, double.MaxValue, DH.TH.P, 0u, allowConfiguration: false, null, 1E-05);
        propElectricPowerMax = new RWP(Properties, DaliDevicePropertyIds.PropIdElectricPowerMax, DH.YH.P, TBP.EBP.P, TBP.EBP.P, 20.0, 0.0, double.MaxValue, DH.TH.P, 0u, allowConfiguration: false, null, 1E-05);
        propStatusError = new CG(Properties, DaliDevicePropertyIds.PropIdStatusError, zz(), TBP.EBP.P, TBP.EBP.P, 0, 0, byte.MaxValue, DH.TH.P, 0u, allowConfiguration: true);
        propScenes = new List<CG>();
        // Creates sixteen scene properties named PropIdSceneX followed by the index 0..15. Each
        // one carries its own index as a byte in its extra dictionary and starts at 255, meaning
        // the gear is in no scene.
        for (int i = 0; i < 16; ++i)
        {
            propScenes.Add(new CG(Properties, DaliDevicePropertyIds.PropIdSceneX + i.ToString(), zz(), TBP.EBP.AP, TBP.EBP.P, byte.MaxValue, 0, byte.MaxValue, DH.TH.W, 0u, allowConfiguration: false, new Dictionary<string, object>{[CRP.P(7241)] = (byte)i}));
        }
        propExtendedFadeTime = new CG(Properties, DaliDevicePropertyIds.PropIdExtendedFadeTime, zz(), TBP.EBP.PK, TBP.EBP.KK, 0, 0, byte.MaxValue, DH.TH.W, 0u, allowConfiguration: false);
        propOperatingMode = new CG(Properties, DaliDevicePropertyIds.PropIdOperatingMode, DH.YH.P, TBP.EBP.P, TBP.EBP.P, 0, 0, byte.MaxValue, DH.TH.P, 0u, allowConfiguration: false);
        propLightSourceType = new CG(Properties, DaliDevicePropertyIds.PropIdLightSourceType, DH.YH.P, TBP.EBP.P, TBP.EBP.P, 0, 0, byte.MaxValue, DH.TH.P, 0u, allowConfiguration: false);
        propManufacturerSpecificMode = new CG(Properties, DaliDevicePropertyIds.PropIdManufacturerSpecificMode, DH.YH.P, TBP.EBP.P, TBP.EBP.P, 0, 0, byte.MaxValue, DH.TH.P, 0u, allowConfiguration: false);
        // Places GTIN, firmware major, firmware minor and Id in adjacent cell ranges 3-8, 9, 10
        // and 11-14, which do not overlap.
        PropObjGtin.CellIndex = 3;
        PropObjGtin.CellCount = 6;
        PropObjFirmwareMajor.CellIndex = 9;
        PropObjFirmwareMajor.CellCount = 1;
        PropObjFirmwareMinor.CellIndex = 10;
        PropObjFirmwareMinor.CellCount = 1;
        PropObjId.CellIndex = 11;
        PropObjId.CellCount = 4;
        // Both colour-temperature limits are bounded to 2000..20000; the minimum defaults to 2000
        // and the maximum to 20000.
        propTemperatureKelvinMin = new ZCP(Properties, DaliDevicePropertyIds.PropIdTemperatureKelvinMin, DH.YH.P, TBP.EBP.P, TBP.EBP.P, 2000u, 2000u, 20000u, DH.TH.P, 0u, allowConfiguration: false);
        propTemperatureKelvinMax = new ZCP(Properties, DaliDevicePropertyIds.PropIdTemperatureKelvinMax, DH.YH.P, TBP.EBP.P, TBP.EBP.P, 20000u, 2000u, 20000u, DH.TH.P, 0u, allowConfiguration: false);
    }

    /// <summary>
    /// Interpolates a fade linearly in the percent space of the dimming curve and converts the
    /// result back to an arc byte. Example: if startLevel maps to 20% and endLevel to 60%, halfway
    /// through fadeMillis the result is the byte for 40%. It returns endLevel straight away when
    /// both levels are equal or the fade has already ended.
    /// </summary>
    public static byte I(DaliBallastDimmingCurveType curve, long startMicros, long fadeMillis, byte startLevel, byte endLevel)
    {
        if (startLevel == endLevel)
        {
            return endLevel;
        }

        long now = HighResolutionCounter.Microseconds;
        // Once startMicros plus fadeMillis lies in the past, the fade is complete and the end
        // level is returned without further arithmetic.
        if (TimeUtils.AddMilliSecondsToMicros(startMicros, fadeMillis) < now)
        {
            return endLevel;
        }

        double elapsedMillis = TimeUtils.MicrosToMilliSecondsAsDouble(now - startMicros);
        double startPercent = DaliGeneric.ConvertArcByteToPercent(curve, startLevel, inputIsStartCode: false);
        // Rising and falling fades are handled separately so that the percent difference is always
        // positive; it is then added to or subtracted from startPercent.
        if (endLevel > startLevel)
        {
            double rise = DaliGeneric.ConvertArcByteToPercent(curve, endLevel, inputIsStartCode: false) - DaliGeneric.ConvertArcByteToPercent(curve, startLevel, inputIsStartCode: false);
            rise = startPercent + rise * elapsedMillis / (double)fadeMillis;
            return DaliGeneric.ConvertArcPercentToByte(curve, rise, resultIsStartCode: false);
        }

        double fall = DaliGeneric.ConvertArcByteToPercent(curve, startLevel, inputIsStartCode: false) - DaliGeneric.ConvertArcByteToPercent(curve, endLevel, inputIsStartCode: false);
        fall = startPercent - fall * elapsedMillis / (double)fadeMillis;
        return DaliGeneric.ConvertArcPercentToByte(curve, fall, resultIsStartCode: false);
    }

    /// <summary>
    /// Clamps any int to the arc range 0..254, so 255 is never produced. Examples: -3 gives 0 and
    /// 300 gives 254. StepDownAndOff uses it so that it can reach 0.
    /// </summary>
    public static byte I(int level)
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
    /// Clamps into 1..254 instead of 0..254. StepDown uses it, so stepping down never produces 0
    /// and never switches the gear off.
    /// </summary>
    public static byte BP(int level)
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
    /// Clamps to the configured MinLevel..MaxLevel window. Up, Down, StepUp and OnAndStepUp pass
    /// their computed level through it before ApplyLevel.
    /// </summary>
    public byte PP(int level)
    {
        if (level < MinLevel)
        {
            return MinLevel;
        }

        if (level > MaxLevel)
        {
            return MaxLevel;
        }

        return (byte)level;
    }

    /// <summary>
    /// Scales the curve percent by 2.54 and truncates the result, so 50% gives 127 and 100% gives
    /// 254.
    /// </summary>
    public byte I(byte level)
    {
        return (byte)(DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, level, inputIsStartCode: false) * 2.54);
    }

    /// <summary>
    /// Returns the curve percent as a fraction, so 50% gives 0.5; this is the 0..1 form handed to
    /// lightOutput.
    /// </summary>
    public double za(byte level)
    {
        return DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, level, inputIsStartCode: false) / 100.0;
    }

    /// <summary>
    /// With r = DaliGeneric.xb(fadeRate), the elapsed time is capped at 254 / r * 2000 ms. The
    /// result is elapsed * r * 0.98 / 1000, clamped to 0..254 and truncated. Example: r = 100 and
    /// 1000 ms elapsed gives 98.
    /// </summary>
    public static byte I(byte fadeRate, long elapsedMillis)
    {
        double stepsPerSecond = DaliGeneric.xb(fadeRate);
        double limitMillis = 254.0 / stepsPerSecond * 2000.0;
        double level = ((elapsedMillis > limitMillis) ? limitMillis : ((double)elapsedMillis)) * stepsPerSecond * 0.98 / 1000.0;
        if (level < 0.0)
        {
            level = 0.0;
        }
        else if (level > 254.0)
        {
            level = 254.0;
        }

        return (byte)level;
    }

    /// <summary>
    /// Puts a simulator gear back to its default values; for other gears it returns without
    /// touching anything. It also resets every scene to 255, clears the group mask and calls W on
    /// each registered device-type handler.
    /// </summary>
    public void I()
    {
        if (!IsSimulatorDevice)
        {
            return;
        }

        MinLevel = 0;
        MaxLevel = 254;
        FadeRate = 7;
        FadeTime = 0;
        CurrentLevel = 254;
        // FadeTime is already 0 when this call runs, but the extended fade time is cleared only
        // afterwards, so FadeTimeMs for this call still reflects any earlier extended value.
        ApplyLevel(254, HighResolutionCounter.Microseconds, true);
        LastActiveLevel = 254;
        PowerOnLevel = 254;
        SystemFailureLevel = 254;
        ExtendedFadeTimeBase = 0;
        ExtendedFadeTimeMultiplier = 0;
        OperatingMode = 0;
        VarWriteEnableStateEnabled = false;
        ControlGearFailure = false;
        LampFailure = false;
        LampOn = true;
        LimitError = false;
        FadeRunning = false;
        ResetState = true;
        // Short addresses 0..63 count as assigned, so a base.BP value of 64 or more sets the
        // missing-short-address flag.
        MissingShortAddress = base.BP >= 64;
        PowerCycleSeen = false;
        GroupMask = 0u;
        foreach (CG scene in propScenes)
        {
            scene.L = byte.MaxValue;
        }

        VarPhm = 0;
        foreach (NWP handler in deviceTypeHandlers.Values)
        {
            handler.W();
        }
    }

    /// <summary>
    /// True for version numbers above 1. The operating-mode, light-source-type, manufacturer-mode,
    /// next-device-type, extended-fade and control-gear-failure queries reply only when this holds.
    /// </summary>
    public bool SP()
    {
        return PropObjVersionNo.L > 1;
    }

    /// <summary>
    /// Tests bit group of the membership mask. Example: a mask of 0x0104 reports groups 2 and 8.
    /// Any group number of 16 or more throws instead of being ignored.
    /// </summary>
    public override bool J(byte group)
    {
        if (group >= 16)
        {
            throw new ArgumentException(CRP.P(12413));
        }

        return (PropObjMemberOfGroups.L & (1u << group)) != 0;
    }

    /// <summary>
    /// Sets or clears a single group bit and leaves the other fifteen untouched; it throws for
    /// group numbers of 16 or more, like J.
    /// </summary>
    public override void U(byte group, bool isMember)
    {
        if (group >= 16)
        {
            throw new ArgumentException(CRP.P(12413));
        }

        uint bit = 1u << group;
        if (isMember)
        {
            PropObjMemberOfGroups.L = PropObjMemberOfGroups.L | bit;
        }
        else
        {
            PropObjMemberOfGroups.L = PropObjMemberOfGroups.L & ~bit;
        }
    }

    /// <summary>
    /// Called once per processing pass. It always calls lightOutput.P(false) first, then drives the
    /// identify blink while base.PP is true.
    /// </summary>
    public override void O(PCP context)
    {
        lightOutput.P(false);
        // Flips the lamp state each time the scheduled counter value has passed and reports the
        // new state to Parent.tk for this short address. When Parent or tk is null the flip still
        // happens but nothing is reported.
        if (base.PP && nextIdentifyToggleMicros < HighResolutionCounter.Microseconds)
        {
            identifyLightOn = !identifyLightOn;
            if (identifyLightOn)
            {
                Parent?.tk?.F(true, ShortAddress);
            }
            else
            {
                Parent?.tk?.F(false, ShortAddress);
            }

            // The next toggle time is computed by GG.P from the current counter and K / 2.
            nextIdentifyToggleMicros = GG.P(HighResolutionCounter.Microseconds, (long)(K / 2));
        }
    }

    /// <summary>
    /// Brackets an operation on the gear. On start it can force the fade time to 0 and remembers
    /// the current level. On stop it restores the fade time and goes back to the remembered level
    /// without a fade, so every F(false) needs an earlier F(true).
    /// </summary>
    public override void F(bool start)
    {
        if (start)
        {
            // The fade time is overridden only when its DH L value is DH.YH.S. Otherwise
            // fadeTimeOverridden is false and F(false) leaves the fade time as it finds it.
            if (((DH)propFadeTime).L == DH.YH.S)
            {
                fadeTimeOverridden = true;
                savedFadeTime = FadeTime;
                FadeTime = 0;
                propFadeTime.L(DH.LH.S, FadeTime);
            }
            else
            {
                fadeTimeOverridden = false;
            }

            savedLevel = CurrentLevel;
        }
        else
        {
            if (fadeTimeOverridden)
            {
                FadeTime = savedFadeTime;
                propFadeTime.L(DH.LH.S, savedFadeTime);
            }

            // Re-applies the saved level with useFade false, then passes the same level to
            // propTargetLevel so that the target matches it.
            ApplyLevel(savedLevel, HighResolutionCounter.Microseconds, false);
            propTargetLevel.L(DH.LH.S, savedLevel);
        }

        // Clears the schedule in both cases so that the identify blink toggles on the next
        // eligible O call.
        nextIdentifyToggleMicros = 0L;
    }

    /// <summary>
    /// Reacts to property events for this gear only, as checked by base.I on protocol and short
    /// address, after the base class has handled them.
    /// </summary>
    public override void P(DaliDevicePropertyEventArgs args)
    {
        if (!base.I(args.ProtocolType, args.ShortAddress))
        {
            return;
        }

        base.P(args);
        if (args.PropertyId == DaliDevicePropertyIds.PropIdActualLevel)
        {
            // Equal to !fadeRunningFlag || !IsSimulatorDevice. A simulator therefore ignores
            // actual-level reports while its own fade runs, and other gears always accept them.
            if (!fadeRunningFlag || (!IsSimulatorDevice && fadeRunningFlag))
            {
                lightOutput.yl();
                // The level from the event also becomes LastActiveLevel, except for 0 or 255,
                // which that setter ignores.
                LastActiveLevel = (byte)args.Value;
                CurrentLevel = (byte)args.Value;
                lightOutput.K(HighResolutionCounter.Microseconds, 0L, za(CurrentLevel));
                // The target is set from propActualLevel, so after a report the target, current
                // and actual levels agree.
                propTargetLevel.L(propActualLevel.L, DH.YH.S, false);
            }
        }
        else if (args.PropertyId == DaliDevicePropertyIds.PropIdStatus)
        {
            base.I(args.EventType);
            if (args.EventType == DaliDevicePropertyEventArgs.PropertyEventType.PropertyUpdatedAsString)
            {
                // The mask 0x82 keeps status bits 1 (lamp failure) and 7 (power cycle seen). The
                // error property is written only when that pair changes, e.g. a status of 0x86
                // gives 0x82.
                byte errorBits = (byte)(PropObjStatus.L & 0x82);
                if (propStatusError.L != errorBits)
                {
                    propStatusError.L(errorBits, (args.EventType == DaliDevicePropertyEventArgs.PropertyEventType.PropertyUpdatedAsBool) ? DH.YH.V : DH.YH.S, false);
                }
            }
        }
        else
        {
            // Events for other properties are passed to every registered device-type handler in
            // turn.
            foreach (KeyValuePair<DaliRealBallastDeviceType, NWP> item in deviceTypeHandlers)
            {
                item.Value?.K(args);
            }
        }
    }

    /// <summary>
    /// Runs one decoded command and returns the handler's flag. A special command can report an
    /// enabled device type through the ref argument, which is stored in enabledDeviceType at the
    /// end.
    /// </summary>
    public override bool M(BG command, PCP context, ref bool deviceTypeChanged)
    {
        bool result = false;
        DaliRealBallastDeviceType daliRealBallastDeviceType = DaliRealBallastDeviceType.None;
        switch (command.CommandSetType)
        {
            case BG.IH.W:
                result = HandleDirectArcPowerCommand(command);
                break;
            case BG.IH.S:
                result = HandleStandardCommand(command, context);
                break;
            case BG.IH.V:
                result = HandleSpecialCommand(command, context, ref daliRealBallastDeviceType);
                break;
        }

        // deviceTypeChanged becomes true only when a previously enabled type falls back to None,
        // not when a type is newly enabled.
        if (enabledDeviceType != daliRealBallastDeviceType && daliRealBallastDeviceType == DaliRealBallastDeviceType.None)
        {
            deviceTypeChanged = true;
        }

        // Every command overwrites the enabled type. Because the local starts as None and only
        // EnableDeviceType changes it, the type enabled by one command serves the next command and
        // is then cleared here.
        enabledDeviceType = daliRealBallastDeviceType;
        // Only simulator gears keep the reply built by the handlers; for any other gear the
        // response frame is discarded.
        if (!IsSimulatorDevice)
        {
            context.SendResponseFrame = null;
        }

        return result;
    }

    /// <summary>
    /// Calls lightOutput.P(true), passes DH.LH.K to the actual-level property and sets every scene
    /// property's DH L back to DH.YH.K.
    /// </summary>
    protected override void Q(HAP e)
    {
        lightOutput.P(true);
        propActualLevel.L(DH.LH.K, null);
        ResetSceneStates();
    }

    /// <summary>
    /// Zero passes through unchanged so that the gear can switch off; any other level is clamped to
    /// MinLevel..MaxLevel. Example with Min 50 and Max 200: 30 gives 50, 220 gives 200 and 0 gives
    /// 0. It returns the stored target.
    /// </summary>
    protected byte SetTargetLevel(byte level)
    {
        if (level != 0)
        {
            if (level < MinLevel)
            {
                propTargetLevel.L = MinLevel;
            }
            else if (level > MaxLevel)
            {
                propTargetLevel.L = MaxLevel;
            }
            else
            {
                propTargetLevel.L = level;
            }
        }
        else
        {
            propTargetLevel.L = level;
        }

        ((DH)propTargetLevel).L = DH.YH.S;
        return propTargetLevel.L;
    }

    /// <summary>
    /// Central path for level changes: it sets the clamped target, chooses the fade duration, sends
    /// the output change for the current colorMode, then updates LimitError and the power figures.
    /// The raw level, not the clamped target, drives both the output and LimitError.
    /// </summary>
    protected void ApplyLevel(byte level, long timestamp, bool useFade = true)
    {
        SetTargetLevel(level);
        // With useFade false the duration is 0 whatever fadeKind is; the recall commands, Off and
        // F(false) use this.
        long fadeDuration = useFade ? GetFadeDuration() : 0L;
        bool applyDimLevel = true;
        if (colorMode != ColorMode.Dimmable)
        {
            LWP colorControl = GetColorControl();
            // Colour handling needs the Dt8ColorControl handler with its J true. Without it, the
            // plain brightness path below runs even in colour modes.
            if (colorControl != null && colorControl.J)
            {
                switch (colorMode)
                {
                    case ColorMode.ColorTemperature:
                        {
                            applyDimLevel = false;
                            colorControl.S(out uint mirek);
                            // A mirek value of 65535 means no colour temperature is set. In that
                            // case nothing is sent, because applyDimLevel has already been
                            // cleared.
                            if (mirek != ushort.MaxValue)
                            {
                                lightOutput.P(timestamp, fadeDuration, DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, level, inputIsStartCode: false) / 100.0, DaliGeneric.MirekToKelvin(mirek));
                            }

                            break;
                        }
                    case ColorMode.Rgb:
                        {
                            applyDimLevel = false;
                            double red = (double)(int)colorControl.rb.L / 254.0;
                            double green = (double)(int)colorControl.re.L / 254.0;
                            double blue = (double)(int)colorControl.rh.L / 254.0;
                            // When qs.L is 1 and rj.L holds a white level, each channel is mixed
                            // toward white as c * (1 - w) + w. Example: red 127 and white 127 give
                            // 0.5 * 0.5 + 0.5 = 0.75.
                            if ((int)colorControl.qs.L == 1 && colorControl.rj.L != byte.MaxValue)
                            {
                                double white = (double)(int)colorControl.rj.L / 254.0;
                                double remaining = 1.0 - white;
                                red = red * remaining + white;
                                green = green * remaining + white;
                                blue = blue * remaining + white;
                            }

                            // The mixed channels are then scaled by the curve brightness of level,
                            // so a level at 50% halves each of them.
                            double brightness = DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, level, inputIsStartCode: false) / 100.0;
                            red *= brightness;
                            green *= brightness;
                            blue *= brightness;
                            lightOutput.S(timestamp, fadeDuration, red, green, blue);
                            break;
                        }
                }
            }
        }

        if (applyDimLevel)
        {
            lightOutput.K(timestamp, fadeDuration, DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, level, inputIsStartCode: false) / 100.0);
        }

        // Uses the requested level, not the clamped target. Example: with MinLevel 50, a request
        // for 30 sets LimitError even though the target becomes 50, and a request for 0 never sets
        // it.
        LimitError = level != 0 && (level < MinLevel || level > MaxLevel);
        UpdateElectricPower(level);
    }

    /// <summary>
    /// Handles a direct arc power command with the configured fade. A nonzero level becomes the
    /// last active level, and 0 switches off without changing it.
    /// </summary>
    protected void ApplyDirectArcPower(byte level, long timestamp)
    {
        ApplyLevel(level, timestamp, true);
        if (level > 0)
        {
            LastActiveLevel = level;
        }
    }

    /// <summary>
    /// Sets CurrentLevel directly, applies MaxLevel without a fade and records it as the last
    /// active level. RecallMinLevel below follows the same order with MinLevel.
    /// </summary>
    protected void RecallMaxLevel()
    {
        CurrentLevel = MaxLevel;
        BeginLevelChange();
        ApplyLevel(MaxLevel, HighResolutionCounter.Microseconds, false);
        LastActiveLevel = MaxLevel;
    }

    protected void RecallMinLevel()
    {
        CurrentLevel = MinLevel;
        BeginLevelChange();
        ApplyLevel(MinLevel, HighResolutionCounter.Microseconds, false);
        LastActiveLevel = MinLevel;
    }

    /// <summary>
    /// Switches off at once: the current level becomes 0, ApplyLevel runs without a fade, and
    /// LastActiveLevel is left unchanged so a later GoToLastActiveLevel can restore it.
    /// </summary>
    protected void Off()
    {
        CurrentLevel = 0;
        BeginLevelChange();
        ApplyLevel(0, HighResolutionCounter.Microseconds, false);
    }

    /// <summary>
    /// Raises the current level by (int)(DaliGeneric.xb(FadeRate) * 0.2), clamped by PP, over the
    /// fixed 200 ms step fade. Example: an xb result of 45.3 gives a step of 9. Down mirrors it
    /// downwards.
    /// </summary>
    protected void Up()
    {
        BeginLevelChange();
        fadeKind = FadeKind.Step;
        ApplyLevel(PP(CurrentLevel + (int)(DaliGeneric.xb(FadeRate) * 0.2)), HighResolutionCounter.Microseconds, true);
        fadeKind = FadeKind.Configured;
    }

    protected void Down()
    {
        BeginLevelChange();
        fadeKind = FadeKind.Step;
        ApplyLevel(PP(CurrentLevel - (int)(DaliGeneric.xb(FadeRate) * 0.2)), HighResolutionCounter.Microseconds, true);
        fadeKind = FadeKind.Configured;
    }

    /// <summary>
    /// Moves one level above the target, clamped by PP, with the 200 ms step fade. It does nothing
    /// while the target is 0, so it cannot switch the gear on.
    /// </summary>
    protected void StepUp()
    {
        if (TargetLevel != 0)
        {
            BeginLevelChange();
            fadeKind = FadeKind.Step;
            ApplyLevel(PP(TargetLevel + 1), HighResolutionCounter.Microseconds, true);
            fadeKind = FadeKind.Configured;
        }
    }

    /// <summary>
    /// Unlike StepUp, it also works from 0: a target of 0 gives 1, which PP raises to MinLevel when
    /// MinLevel is higher.
    /// </summary>
    protected void OnAndStepUp()
    {
        BeginLevelChange();
        fadeKind = FadeKind.Step;
        ApplyLevel(PP(TargetLevel + 1), HighResolutionCounter.Microseconds, true);
        fadeKind = FadeKind.Configured;
    }

    /// <summary>
    /// Steps down from CurrentLevel rather than from the target. Dropping below MinLevel switches
    /// off. Example: with MinLevel 10 and current 10, the level 9 becomes 0; the result is then
    /// clamped to 0..254 by I(int).
    /// </summary>
    protected void StepDownAndOff()
    {
        BeginLevelChange();
        fadeKind = FadeKind.Step;
        int level = CurrentLevel - 1;
        if (level < MinLevel)
        {
            level = 0;
        }

        if (level > MaxLevel)
        {
            level = MaxLevel;
        }

        ApplyLevel(I(level), HighResolutionCounter.Microseconds, true);
        fadeKind = FadeKind.Configured;
    }

    protected void EnableDapcSequence()
    {
    }

    /// <summary>
    /// Uses the configured fade. LastActiveLevel only ever holds 1..254 after its default, so this
    /// never switches the gear off.
    /// </summary>
    protected void GoToLastActiveLevel()
    {
        ApplyLevel(LastActiveLevel, HighResolutionCounter.Microseconds, true);
    }

    /// <summary>
    /// Recalls a stored scene with the configured fade; indexes of 16 or more are ignored. In
    /// colour modes the colour handler's scene tables are used and the method returns early. In a
    /// colour mode without an active colour handler nothing happens, because the dimming branch
    /// runs only in Dimmable mode.
    /// </summary>
    protected void GoToScene(byte scene)
    {
        if (scene >= propScenes.Count)
        {
            return;
        }

        long fadeDuration = GetFadeDuration();
        long micros = HighResolutionCounter.Microseconds;
        if (colorMode != ColorMode.Dimmable)
        {
            LWP colorControl = GetColorControl();
            if (colorControl != null && colorControl.J)
            {
                switch (colorMode)
                {
                    case ColorMode.ColorTemperature:
                    {
                        // The scene's colour temperature is passed to colorControl.F before the
                        // scene level is examined, so it is handed over even when the scene level
                        // is 255.
                        uint mirek = colorControl.rx[scene].L;
                        byte sceneLevel = propScenes[scene].L;
                        colorControl.F(mirek);
                        // A scene level of 255 changes only the colour temperature and leaves the
                        // target and brightness alone; when mirek is also 65535, nothing reaches
                        // lightOutput.
                        if (sceneLevel == byte.MaxValue)
                        {
                            if (mirek != ushort.MaxValue)
                            {
                                lightOutput.W(micros, fadeDuration, DaliGeneric.MirekToKelvin(mirek));
                            }
                        }
                        else if (mirek != ushort.MaxValue)
                        {
                            sceneLevel = SetTargetLevel(sceneLevel);
                            lightOutput.P(micros, fadeDuration, DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, sceneLevel, inputIsStartCode: false) / 100.0, DaliGeneric.MirekToKelvin(mirek));
                        }
                        else
                        {
                            sceneLevel = SetTargetLevel(sceneLevel);
                            lightOutput.K(micros, fadeDuration, DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, sceneLevel, inputIsStartCode: false) / 100.0);
                        }

                        break;
                    }
                    case ColorMode.Rgb:
                    {
                        // The packed RGBW value comes from the colour handler's rw table for this
                        // scene and is unpacked with DaliGeneric.UIntToRgbw.
                        uint rgbw = colorControl.rw[scene].L;
                        bool noColor = true;
                        if (propScenes[scene].L != byte.MaxValue)
                        {
                            DaliGeneric.UIntToRgbw(rgbw, out var redLevel, out var greenLevel, out var blueLevel, out var whiteLevel);
                            // A value of 255 in any of red, green or blue counts as no colour, as
                            // does a scene level of 255; colorControl.H() is then called instead
                            // of sending output.
                            if (redLevel != byte.MaxValue && greenLevel != byte.MaxValue && blueLevel != byte.MaxValue)
                            {
                                noColor = false;
                                double red = DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, redLevel, inputIsStartCode: false);
                                double green = DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, greenLevel, inputIsStartCode: false);
                                double blue = DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, blueLevel, inputIsStartCode: false);
                                double white = DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, whiteLevel, inputIsStartCode: false);
                                // Each channel is converted to a curve percent and back to a byte
                                // before it is passed to colorControl.M.
                                colorControl.M(DaliGeneric.ConvertArcPercentToByte(CurrentDimmingCurve, red, resultIsStartCode: false), DaliGeneric.ConvertArcPercentToByte(CurrentDimmingCurve, green, resultIsStartCode: false), DaliGeneric.ConvertArcPercentToByte(CurrentDimmingCurve, blue, resultIsStartCode: false), DaliGeneric.ConvertArcPercentToByte(CurrentDimmingCurve, white, resultIsStartCode: false));
                                // Unlike ApplyLevel, this path neither sets the target level nor
                                // scales the channels by a brightness; the raw channel bytes over
                                // 254 go straight to lightOutput after the optional white mix.
                                red = (double)(int)redLevel / 254.0;
                                green = (double)(int)greenLevel / 254.0;
                                blue = (double)(int)blueLevel / 254.0;
                                if ((int)colorControl.qs.L == 1 && colorControl.rj.L != byte.MaxValue)
                                {
                                    white = (double)(int)colorControl.rj.L / 254.0;
                                    double remaining = 1.0 - white;
                                    red = red * remaining + white;
                                    green = green * remaining + white;
                                    blue = blue * remaining + white;
                                }

                                lightOutput.S(micros, fadeDuration, red, green, blue);
                            }
                        }

                        if (noColor)
                        {
                            colorControl.H();
                        }

                        break;
                    }
                }

                return;
            }
        }
        else
        {
            // In Dimmable mode a stored level below 255 is applied like any other level, including
            // the clamp in SetTargetLevel and the LimitError update.
            byte sceneLevel = propScenes[scene].L;
            if (sceneLevel < byte.MaxValue)
            {
                ApplyLevel(sceneLevel, HighResolutionCounter.Microseconds, true);
            }
        }
    }

    /// <summary>
    /// Stores a level for a scene when a DT0 value is written twice. The write is skipped when the
    /// colour handler's J reports true for that scene.
    /// </summary>
    protected void SetSceneLevel(byte scene, byte level)
    {
        if (scene >= propScenes.Count)
        {
            return;
        }

        LWP colorControl = GetColorControl();
        if (colorControl != null && colorControl.J(scene))
        {
            return;
        }

        propScenes[scene]?.L(level, DH.YH.S, false);
    }

    /// <summary>
    /// Marks the scene as unused with 255 and lets the colour handler, if there is one, drop its
    /// own entry for the scene through U.
    /// </summary>
    protected void RemoveFromScene(byte scene)
    {
        if (scene < propScenes.Count)
        {
            GetColorControl()?.U(scene);
            propScenes[scene]?.L(byte.MaxValue, DH.YH.S, false);
        }
    }

    protected void SetFadeTime(byte value)
    {
        FadeTime = value;
    }

    /// <summary>
    /// Stores the raw byte with no range check, unlike the base and multiplier setters. Example:
    /// 100 stores 100, which the getters read as base 0 and multiplier 0, so FadeTimeMs returns 0
    /// when FadeTime is 0.
    /// </summary>
    protected void SetExtendedFadeTime(byte value)
    {
        propExtendedFadeTime.L(value, DH.YH.S, false);
    }

    protected void SetFadeRate(byte value)
    {
        FadeRate = value;
    }

    /// <summary>
    /// The short address changes only when GG.P accepts the DTR0 value and fills shortAddress;
    /// otherwise base.BP stays as it is.
    /// </summary>
    protected void SetShortAddress(byte value)
    {
        byte shortAddress = 0;
        if (GG.P(value, ref shortAddress, false))
        {
            base.BP = shortAddress;
        }
    }

    /// <summary>
    /// Accepts codes 0..9 that also have a registered handler; any other code, or a code with no
    /// handler, yields None, which disables every handler for the next command.
    /// </summary>
    protected DaliRealBallastDeviceType GetEnabledDeviceType(byte value)
    {
        if (value <= 9)
        {
            DaliRealBallastDeviceType daliRealBallastDeviceType = (DaliRealBallastDeviceType)value;
            if (deviceTypeHandlers.ContainsKey(daliRealBallastDeviceType))
            {
                return daliRealBallastDeviceType;
            }
        }

        return DaliRealBallastDeviceType.None;
    }

    /// <summary>
    /// Returns null unless a Dt8ColorControl handler is registered; callers use null to skip the
    /// colour paths.
    /// </summary>
    protected LWP GetColorControl()
    {
        NWP value;
        return deviceTypeHandlers.TryGetValue(DaliRealBallastDeviceType.Dt8ColorControl, out value) ? (value as LWP) : null;
    }

    protected byte GetStatus()
    {
        return PropObjStatus.L;
    }

    protected byte GetLampFailure()
    {
        return (byte)(LampFailure ? 1u : 0u);
    }

    protected byte GetLampOn()
    {
        return (byte)(LampOn ? 1u : 0u);
    }

    protected byte GetLimitError()
    {
        return (byte)(LimitError ? 1u : 0u);
    }

    protected byte GetResetState()
    {
        return (byte)(ResetState ? 1u : 0u);
    }

    /// <summary>
    /// Answers from base.CP() rather than from the MissingShortAddress status bit.
    /// </summary>
    protected byte GetMissingShortAddress()
    {
        return (byte)(base.CP() ? 1u : 0u);
    }

    protected byte GetVersionNumber()
    {
        return PropObjVersionNo.L;
    }

    /// <summary>
    /// base.SP, base.VP and base.ZP hold the DTR0, DTR1 and DTR2 values that the Dtr0, Dtr1 and
    /// Dtr2 special commands write.
    /// </summary>
    protected byte GetDtr0()
    {
        return base.SP;
    }

    protected byte GetDtr1()
    {
        return base.VP;
    }

    protected byte GetDtr2()
    {
        return base.ZP;
    }

    /// <summary>
    /// Returns 255 for more than one handler, the single type's code for exactly one, and -1 for
    /// none. QueryDeviceType sends no reply for -1.
    /// </summary>
    protected int GetDeviceTypeCode()
    {
        if (deviceTypeHandlers.Count > 1)
        {
            return 255;
        }

        foreach (DaliRealBallastDeviceType key in deviceTypeHandlers.Keys)
        {
            return (int)key;
        }

        return -1;
    }

    protected byte GetPhysicalMinimum()
    {
        return VarPhm;
    }

    protected byte GetPowerFailure()
    {
        return (byte)(PowerCycleSeen ? 1u : 0u);
    }

    protected byte GetOperatingMode()
    {
        return OperatingMode;
    }

    protected byte GetLightSourceType()
    {
        return propLightSourceType.L;
    }

    protected byte GetActualLevel()
    {
        return CurrentLevel;
    }

    protected byte GetMaxLevel()
    {
        return MaxLevel;
    }

    protected byte GetMinLevel()
    {
        return MinLevel;
    }

    protected byte GetPowerOnLevel()
    {
        return PowerOnLevel;
    }

    protected byte GetSystemFailureLevel()
    {
        return SystemFailureLevel;
    }

    /// <summary>
    /// Packs the fade time into the high nibble and the fade rate into the low nibble. Example:
    /// fade time 3 and rate 7 give 0x37 (55).
    /// </summary>
    protected byte GetFadeTimeFadeRate()
    {
        return (byte)((FadeTime << 4) | FadeRate);
    }

    protected byte GetManufacturerSpecificMode()
    {
        return propManufacturerSpecificMode.L;
    }

    /// <summary>
    /// Returns a fixed 254 for every gear, whatever handlers are registered.
    /// </summary>
    protected byte GetNextDeviceType()
    {
        return 254;
    }

    protected byte GetExtendedFadeTime()
    {
        return propExtendedFadeTime.L;
    }

    protected byte GetControlGearFailure()
    {
        return (byte)(ControlGearFailure ? 1u : 0u);
    }

    /// <summary>
    /// Returns false only for scene indexes of 16 or more; an unused scene still succeeds with
    /// level 255.
    /// </summary>
    protected bool TryGetSceneLevel(byte scene, out byte level)
    {
        level = 0;
        if (scene >= propScenes.Count)
        {
            return false;
        }

        level = propScenes[scene].L;
        return true;
    }

    /// <summary>
    /// Example: a group mask of 0x0105 gives a low byte of 0x05 (groups 0 and 2) and a high byte of
    /// 0x01 (group 8).
    /// </summary>
    protected byte GetGroupsLow()
    {
        return (byte)(GroupMask & 0xFFu);
    }

    protected byte GetGroupsHigh()
    {
        return (byte)((GroupMask >> 8) & 0xFFu);
    }

    protected byte GetRandomAddressH()
    {
        return base.PP;
    }

    protected byte GetRandomAddressM()
    {
        return base.KP;
    }

    protected byte GetRandomAddressL()
    {
        return base.AP;
    }

    /// <summary>
    /// Reads one cell from the memory banks in base.I, with the bank and location supplied by the
    /// caller. It fails without side effects when the banks, the bank or the cell are missing, or
    /// when the location is 255.
    /// </summary>
    protected bool TryReadMemory(byte bank, byte location, out byte value)
    {
        value = 0;
        if (base.I == null)
        {
            return false;
        }

        if (bank >= base.I.Count)
        {
            return false;
        }

        ZWP memoryBank = base.I[bank];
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

        value = memoryBank[location].Value;
        byte dtr0 = base.SP;
        // After a successful read DTR0 is incremented, so repeated reads walk through consecutive
        // locations; the byte arithmetic wraps 255 to 0.
        base.SP = (byte)(dtr0 + 1);
        return true;
    }

    protected void EnableWriteMemory()
    {
    }

    /// <summary>
    /// Clamps like SetTargetLevel but writes the current level instead. During a step fade the
    /// result also becomes the last active level, except 0, which that setter ignores.
    /// </summary>
    internal byte SetCurrentLevel(byte level)
    {
        if (level != 0)
        {
            if (level < MinLevel)
            {
                propCurrentLevel.L = MinLevel;
            }
            else if (level > MaxLevel)
            {
                propCurrentLevel.L = MaxLevel;
            }
            else
            {
                propCurrentLevel.L = level;
            }
        }
        else
        {
            propCurrentLevel.L = level;
        }

        ((DH)propCurrentLevel).L = DH.YH.S;
        if (fadeKind == FadeKind.Step)
        {
            LastActiveLevel = propCurrentLevel.L;
        }

        return propCurrentLevel.L;
    }

    /// <summary>
    /// A null set is ignored, and types that are already registered or have no handler class are
    /// skipped by AddDeviceType.
    /// </summary>
    internal void AddDeviceTypes(HashSet<DaliRealBallastDeviceType> deviceTypes)
    {
        if (deviceTypes == null)
        {
            return;
        }

        foreach (DaliRealBallastDeviceType item in deviceTypes)
        {
            AddDeviceType(item);
        }
    }

    /// <summary>
    /// Fills scene values for the current colorMode. Each has* flag says whether its value is
    /// meaningful. Every output starts at zero or false, and an index of 16 or more leaves them
    /// that way.
    /// </summary>
    internal void GetSceneValues(byte scene, out double hue, out double saturation, out double brightness, out uint kelvin, out bool hasHue, out bool hasSaturation, out bool hasBrightness, out bool hasKelvin)
    {
        hue = 0.0;
        saturation = 0.0;
        brightness = 0.0;
        kelvin = 0;
        hasHue = false;
        hasSaturation = false;
        hasBrightness = false;
        hasKelvin = false;
        if (scene >= 16)
        {
            return;
        }

        switch (colorMode)
        {
            case ColorMode.Dimmable:
                {
                    if (propScenes[scene].L != byte.MaxValue)
                    {
                        brightness = DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, propScenes[scene].L, inputIsStartCode: false);
                        hasBrightness = true;
                    }

                    break;
                }
            case ColorMode.ColorTemperature:
                {
                    LWP colorControl = GetColorControl();
                    if (colorControl != null)
                    {
                        // Colour temperature and brightness are reported independently: a valid
                        // mirek gives kelvin, and a level other than 255 gives brightness.
                        uint mirek = colorControl.rx[scene].L;
                        if (mirek != ushort.MaxValue)
                        {
                            kelvin = DaliGeneric.MirekToKelvin(mirek);
                            hasKelvin = true;
                        }

                        if (propScenes[scene].L != byte.MaxValue)
                        {
                            brightness = DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, propScenes[scene].L, inputIsStartCode: false);
                            hasBrightness = true;
                        }
                    }

                    break;
                }
            case ColorMode.Rgb:
                {
                    LWP colorControl = GetColorControl();
                    if (colorControl != null)
                    {
                        // When all three channels are set, hue, saturation and brightness come
                        // from DaliGeneric.P applied to the curve values of the channels;
                        // otherwise only the scene level's brightness is offered.
                        DaliGeneric.UIntToRgbw(colorControl.rw[scene].L, out var redLevel, out var greenLevel, out var blueLevel, out var whiteLevel);
                        if (redLevel != byte.MaxValue && greenLevel != byte.MaxValue && blueLevel != byte.MaxValue)
                        {
                            DaliGeneric.P(DaliGeneric.ConvertArcByteToDouble(CurrentDimmingCurve, redLevel, false), DaliGeneric.ConvertArcByteToDouble(CurrentDimmingCurve, greenLevel, false), DaliGeneric.ConvertArcByteToDouble(CurrentDimmingCurve, blueLevel, false), out hue, out saturation, out brightness);
                            hasHue = true;
                            hasSaturation = true;
                            hasBrightness = true;
                        }
                        else if (propScenes[scene].L != byte.MaxValue)
                        {
                            brightness = DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, propScenes[scene].L, inputIsStartCode: false);
                            hasBrightness = true;
                        }
                    }

                    break;
                }
        }
    }

    /// <summary>
    /// Configured gives FadeTimeMs, Step gives 200, and Instant or any other value gives 0.
    /// ApplyLevel and GoToScene call it.
    /// </summary>
    internal long GetFadeDuration()
    {
        long duration = 0L;
        switch (fadeKind)
        {
            case FadeKind.Configured:
                duration = FadeTimeMs;
                break;
            case FadeKind.Step:
                duration = 200L;
                break;
        }

        return duration;
    }

    /// <summary>
    /// Clears the enabled device type outside the command path, so the next command is not routed
    /// to an extension handler.
    /// </summary>
    internal override void H()
    {
        enabledDeviceType = DaliRealBallastDeviceType.None;
    }

    internal void BeginLevelChange()
    {
    }

    /// <summary>
    /// Advances PropObjValuesInitialized. From YWP.P it moves to 1 when base.I holds and the status
    /// object's DH L is DH.YH.V, or to 2 when base.I holds and both the group mask and the actual
    /// level are 0 with DH L of S or V. From YWP.W it moves to 3 once the status DH L is DH.YH.S.
    /// </summary>
    internal override void N()
    {
        switch ((DWP.YWP)PropObjValuesInitialized.L)
        {
            case DWP.YWP.P:
                if (base.I && ((DH)PropObjStatus).L == DH.YH.V)
                {
                    PropObjValuesInitialized.L(1, DH.YH.S, false);
                }
                else if (base.I && (((DH)PropObjMemberOfGroups).L == DH.YH.S || ((DH)PropObjMemberOfGroups).L == DH.YH.V) && PropObjMemberOfGroups.L == 0 && (((DH)propActualLevel).L == DH.YH.S || ((DH)propActualLevel).L == DH.YH.V) && propActualLevel.L == 0)
                {
                    PropObjValuesInitialized.L(2, DH.YH.S, false);
                }

                break;
            case DWP.YWP.W:
                if (base.I && ((DH)PropObjStatus).L == DH.YH.S)
                {
                    PropObjValuesInitialized.L(3, DH.YH.S, false);
                }

                break;
        }
    }

    /// <summary>
    /// Sets the status object's DH L to DH.YH.W, and also the random address's when
    /// resetRandomAddress is true, before base.I(e) runs.
    /// </summary>
    internal override void E(long e, bool resetRandomAddress)
    {
        ((DH)PropObjStatus).L = DH.YH.W;
        if (resetRandomAddress)
        {
            ((DH)PropObjRandomAddress).L = DH.YH.W;
        }

        base.I(e);
    }

    /// <summary>
    /// After the base class, sets the DH L of the actual level, power-on, system-failure, min, max,
    /// fade time and fade rate objects to DH.YH.W.
    /// </summary>
    internal override void L()
    {
        base.L();
        ((DH)propActualLevel).L = DH.YH.W;
        ((DH)propPowerOnLevel).L = DH.YH.W;
        ((DH)propSystemFailureLevel).L = DH.YH.W;
        ((DH)propMinLevel).L = DH.YH.W;
        ((DH)propMaxLevel).L = DH.YH.W;
        ((DH)propFadeTime).L = DH.YH.W;
        ((DH)propFadeRate).L = DH.YH.W;
    }

    /// <summary>
    /// Duplicates are ignored. Only Dt6LedModules gets an EWP and only Dt8ColorControl gets an LWP;
    /// any other type adds nothing.
    /// </summary>
    internal void AddDeviceType(DaliRealBallastDeviceType deviceType)
    {
        if (deviceTypeHandlers.ContainsKey(deviceType))
        {
            return;
        }

        switch (deviceType)
        {
            case DaliRealBallastDeviceType.Dt6LedModules:
                deviceTypeHandlers.Add(deviceType, new EWP(this));
                break;
            case DaliRealBallastDeviceType.Dt8ColorControl:
                deviceTypeHandlers.Add(deviceType, new LWP(this));
                break;
        }
    }

    private void ResetSceneStates()
    {
        foreach (CG scene in propScenes)
        {
            ((DH)scene).L = DH.YH.K;
        }
    }

    /// <summary>
    /// Publishes the luminance percent, then estimates power by linear interpolation between the
    /// min and max power over the MinLevel..MaxLevel percent span. Example: with min power 10, max
    /// power 20, MinLevel at 10% and MaxLevel at 100%, a level at 55% gives 10 / 90 * 45 + 10 = 15.
    /// </summary>
    private void UpdateElectricPower(byte level)
    {
        double percent = DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, level, inputIsStartCode: false);
        propLuminancePercentCurrent.L(percent, DH.YH.S, false);
        // When the min power is not below the max power, no interpolation is attempted and the
        // current power is set to 0.
        if (propElectricPowerMin.L >= propElectricPowerMax.L)
        {
            propElectricPowerCurrent.L = 0.0;
            return;
        }

        double minPercent = DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, MinLevel, inputIsStartCode: false);
        // Levels below MinLevel's percent, including 0 when MinLevel is above 0, report the
        // light-off power, which defaults to 5.
        if (percent < minPercent)
        {
            propElectricPowerCurrent.L(propElectricPowerLightOff.L, DH.YH.S, false);
            return;
        }

        double maxPercent = DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, MaxLevel, inputIsStartCode: false);
        double power = (propElectricPowerMax.L - propElectricPowerMin.L) / (maxPercent - minPercent) * (percent - minPercent) + propElectricPowerMin.L;
        // A computed value outside min..max is replaced: values below the minimum report the
        // light-off power, and values above the maximum report the max power.
        if (power < propElectricPowerMin.L)
        {
            propElectricPowerCurrent.L(propElectricPowerLightOff.L, DH.YH.S, false);
        }
        else if (power > propElectricPowerMax.L)
        {
            propElectricPowerCurrent.L(propElectricPowerMax.L, DH.YH.S, false);
        }
        else
        {
            propElectricPowerCurrent.L(power, DH.YH.S, false);
        }
    }

    /// <summary>
    /// Takes DTR0 as given, with no check against MaxLevel and no re-clamping of the current level;
    /// SetMaxLevel below does the same.
    /// </summary>
    private void SetMinLevel(byte value)
    {
        MinLevel = value;
    }

    private void SetMaxLevel(byte value)
    {
        MaxLevel = value;
    }

    /// <summary>
    /// Moves one level below the target, clamped by BP to 1..254 rather than to MinLevel. A target
    /// of 1 therefore requests 1 again, and SetTargetLevel raises that to MinLevel while LimitError
    /// is set when MinLevel is above 1.
    /// </summary>
    private void StepDown()
    {
        // Like StepUp, this does nothing while the unit is off.
        if (TargetLevel == 0)
        {
            return;
        }

        BeginLevelChange();
        fadeKind = FadeKind.Step;
        ApplyLevel(BP(TargetLevel - 1), HighResolutionCounter.Microseconds, true);
        fadeKind = FadeKind.Configured;
    }

    /// <summary>
    /// Sets the group bit, but ORs in 0 when the bit lies above 65535, so only groups 0..15 take
    /// effect. The command path passes 0..15.
    /// </summary>
    private void AddToGroup(byte group)
    {
        uint bit = 1u << group;
        ZCP groups = PropObjMemberOfGroups;
        groups.L = groups.L | ((bit > 65535) ? 0u : bit);
    }

    /// <summary>
    /// Clears the group bit only when it fits in the 16-bit mask.
    /// </summary>
    private void RemoveFromGroup(byte group)
    {
        uint bit = 1u << group;
        if (bit <= 65535)
        {
            PropObjMemberOfGroups.L(~bit & PropObjMemberOfGroups.L, DH.YH.S, false);
        }
    }

    /// <summary>
    /// Takes the level from the first data byte and always reports success.
    /// </summary>
    private bool HandleDirectArcPowerCommand(BG command)
    {
        ApplyDirectArcPower(command.Data[0], command.TimestampInMicros);
        return true;
    }

    /// <summary>
    /// Decodes one standard command and returns the flag. The flag starts true and can be changed
    /// by the DWP.I calls, the memory-read branch or an extension handler. Configuration commands
    /// act only when IsSentTwice is set; queries reply through context.SendResponseFrame.
    /// </summary>
    private bool HandleStandardCommand(BG command, PCP context)
    {
        bool flag = true;
        switch ((GG.DaliStdGenericCommandType)(byte)command.Command)
        {
            case GG.DaliStdGenericCommandType.Off:
                Off();
                break;
            case GG.DaliStdGenericCommandType.Up:
                Up();
                break;
            case GG.DaliStdGenericCommandType.Down:
                Down();
                break;
            case GG.DaliStdGenericCommandType.StepUp:
                StepUp();
                break;
            case GG.DaliStdGenericCommandType.RecallMaxLevel:
                RecallMaxLevel();
                break;
            case GG.DaliStdGenericCommandType.RecallMinLevel:
                RecallMinLevel();
                break;
            case GG.DaliStdGenericCommandType.StepDown:
                StepDown();
                break;
            case GG.DaliStdGenericCommandType.StepDownAndOff:
                StepDownAndOff();
                break;
            case GG.DaliStdGenericCommandType.OnAndStepUp:
                OnAndStepUp();
                break;
            case GG.DaliStdGenericCommandType.EnableDapcSequence:
                EnableDapcSequence();
                break;
            case GG.DaliStdGenericCommandType.GoToLastActiveLevel:
                GoToLastActiveLevel();
                break;
            case GG.DaliStdGenericCommandType.GoToScene0:
            case GG.DaliStdGenericCommandType.GoToScene1:
            case GG.DaliStdGenericCommandType.GoToScene2:
            case GG.DaliStdGenericCommandType.GoToScene3:
            case GG.DaliStdGenericCommandType.GoToScene4:
            case GG.DaliStdGenericCommandType.GoToScene5:
            case GG.DaliStdGenericCommandType.GoToScene6:
            case GG.DaliStdGenericCommandType.GoToScene7:
            case GG.DaliStdGenericCommandType.GoToScene8:
            case GG.DaliStdGenericCommandType.GoToScene9:
            case GG.DaliStdGenericCommandType.GoToScene10:
            case GG.DaliStdGenericCommandType.GoToScene11:
            case GG.DaliStdGenericCommandType.GoToScene12:
            case GG.DaliStdGenericCommandType.GoToScene13:
            case GG.DaliStdGenericCommandType.GoToScene14:
            case GG.DaliStdGenericCommandType.GoToScene15:
                {
                    // The scene index is the command value minus 16, which requires the sixteen
                    // GoToScene values to be consecutive from 16; the Set, Remove, group and
                    // QuerySceneLevel branches use offsets 64, 80, 96, 112 and 176 the same way.
                    byte scene = (byte)(command.Command - 16);
                    GoToScene(scene);
                    break;
                }
            case GG.DaliStdGenericCommandType.SetMaxLevelFromDtr0:
                // Like the other configuration branches, it acts only on a command that arrived
                // twice; a single frame leaves the value unchanged.
                if (command.IsSentTwice)
                {
                    SetMaxLevel(base.SP);
                }

                break;
            case GG.DaliStdGenericCommandType.SetMinLevelFromDtr0:
                if (command.IsSentTwice)
                {
                    SetMinLevel(base.SP);
                }

                break;
            case GG.DaliStdGenericCommandType.SetSystemFailureLevelFromDtr0:
                if (command.IsSentTwice)
                {
                    StoreSystemFailureLevel();
                }

                break;
            case GG.DaliStdGenericCommandType.SetPowerOnLevelFromDtr0:
                if (command.IsSentTwice)
                {
                    StorePowerOnLevel();
                }

                break;
            case GG.DaliStdGenericCommandType.SetFadeTimeFromDtr0:
                if (command.IsSentTwice)
                {
                    SetFadeTime(base.SP);
                }

                break;
            case GG.DaliStdGenericCommandType.SetFadeRateFromDtr0:
                if (command.IsSentTwice)
                {
                    SetFadeRate(base.SP);
                }

                break;
            case GG.DaliStdGenericCommandType.SetExtendedFadeTimeFromDtr0:
                if (command.IsSentTwice)
                {
                    SetExtendedFadeTime(base.SP);
                }

                break;
            case GG.DaliStdGenericCommandType.SetScene0FromDtr0:
            case GG.DaliStdGenericCommandType.SetScene1FromDtr0:
            case GG.DaliStdGenericCommandType.SetScene2FromDtr0:
            case GG.DaliStdGenericCommandType.SetScene3FromDtr0:
            case GG.DaliStdGenericCommandType.SetScene4FromDtr0:
            case GG.DaliStdGenericCommandType.SetScene5FromDtr0:
            case GG.DaliStdGenericCommandType.SetScene6FromDtr0:
            case GG.DaliStdGenericCommandType.SetScene7FromDtr0:
            case GG.DaliStdGenericCommandType.SetScene8FromDtr0:
            case GG.DaliStdGenericCommandType.SetScene9FromDtr0:
            case GG.DaliStdGenericCommandType.SetScene10FromDtr0:
            case GG.DaliStdGenericCommandType.SetScene11FromDtr0:
            case GG.DaliStdGenericCommandType.SetScene12FromDtr0:
            case GG.DaliStdGenericCommandType.SetScene13FromDtr0:
            case GG.DaliStdGenericCommandType.SetScene14FromDtr0:
            case GG.DaliStdGenericCommandType.SetScene15FromDtr0:
                if (command.IsSentTwice)
                {
                    byte scene = (byte)(command.Command - 64);
                    SetSceneLevel(scene, base.SP);
                }

                break;
            case GG.DaliStdGenericCommandType.RemoveFromScene0:
            case GG.DaliStdGenericCommandType.RemoveFromScene1:
            case GG.DaliStdGenericCommandType.RemoveFromScene2:
            case GG.DaliStdGenericCommandType.RemoveFromScene3:
            case GG.DaliStdGenericCommandType.RemoveFromScene4:
            case GG.DaliStdGenericCommandType.RemoveFromScene5:
            case GG.DaliStdGenericCommandType.RemoveFromScene6:
            case GG.DaliStdGenericCommandType.RemoveFromScene7:
            case GG.DaliStdGenericCommandType.RemoveFromScene8:
            case GG.DaliStdGenericCommandType.RemoveFromScene9:
            case GG.DaliStdGenericCommandType.RemoveFromScene10:
            case GG.DaliStdGenericCommandType.RemoveFromScene11:
            case GG.DaliStdGenericCommandType.RemoveFromScene12:
            case GG.DaliStdGenericCommandType.RemoveFromScene13:
            case GG.DaliStdGenericCommandType.RemoveFromScene14:
            case GG.DaliStdGenericCommandType.RemoveFromScene15:
                if (command.IsSentTwice)
                {
                    byte scene = (byte)(command.Command - 80);
                    RemoveFromScene(scene);
                }

                break;
            case GG.DaliStdGenericCommandType.StoreActualLevelInDtr0:
                if (command.IsSentTwice)
                {
                    StoreActualLevel();
                }

                break;
            case GG.DaliStdGenericCommandType.AddToGroup0:
            case GG.DaliStdGenericCommandType.AddToGroup1:
            case GG.DaliStdGenericCommandType.AddToGroup2:
            case GG.DaliStdGenericCommandType.AddToGroup3:
            case GG.DaliStdGenericCommandType.AddToGroup4:
            case GG.DaliStdGenericCommandType.AddToGroup5:
            case GG.DaliStdGenericCommandType.AddToGroup6:
            case GG.DaliStdGenericCommandType.AddToGroup7:
            case GG.DaliStdGenericCommandType.AddToGroup8:
            case GG.DaliStdGenericCommandType.AddToGroup9:
            case GG.DaliStdGenericCommandType.AddToGroup10:
            case GG.DaliStdGenericCommandType.AddToGroup11:
            case GG.DaliStdGenericCommandType.AddToGroup12:
            case GG.DaliStdGenericCommandType.AddToGroup13:
            case GG.DaliStdGenericCommandType.AddToGroup14:
            case GG.DaliStdGenericCommandType.AddToGroup15:
                if (command.IsSentTwice)
                {
                    byte group = (byte)(command.Command - 96);
                    AddToGroup(group);
                }

                break;
            case GG.DaliStdGenericCommandType.RemoveFromGroup0:
            case GG.DaliStdGenericCommandType.RemoveFromGroup1:
            case GG.DaliStdGenericCommandType.RemoveFromGroup2:
            case GG.DaliStdGenericCommandType.RemoveFromGroup3:
            case GG.DaliStdGenericCommandType.RemoveFromGroup4:
            case GG.DaliStdGenericCommandType.RemoveFromGroup5:
            case GG.DaliStdGenericCommandType.RemoveFromGroup6:
            case GG.DaliStdGenericCommandType.RemoveFromGroup7:
            case GG.DaliStdGenericCommandType.RemoveFromGroup8:
            case GG.DaliStdGenericCommandType.RemoveFromGroup9:
            case GG.DaliStdGenericCommandType.RemoveFromGroup10:
            case GG.DaliStdGenericCommandType.RemoveFromGroup11:
            case GG.DaliStdGenericCommandType.RemoveFromGroup12:
            case GG.DaliStdGenericCommandType.RemoveFromGroup13:
            case GG.DaliStdGenericCommandType.RemoveFromGroup14:
            case GG.DaliStdGenericCommandType.RemoveFromGroup15:
                if (command.IsSentTwice)
                {
                    byte group = (byte)(command.Command - 112);
                    RemoveFromGroup(group);
                }

                break;
            // Query branches share one pattern: the reply frame is built only when DWP.I, given
            // the existing response frame and the flag, returns false, and the answer byte is the
            // first argument of CreateBusReflectionFrame.
            case GG.DaliStdGenericCommandType.QueryStatus:
                if (!DWP.I(context.SendResponseFrame, ref flag))
                {
                    context.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetStatus(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, default(SignalDirection));
                }

                break;
            case GG.DaliStdGenericCommandType.QueryControlGearPresent:
                if (!DWP.I(context.SendResponseFrame, ref flag))
                {
                    // The presence query answers with a fixed 255 instead of a status bit.
                    context.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(255, 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, default(SignalDirection));
                }

                break;
            case GG.DaliStdGenericCommandType.QueryLampFailure:
                if (!DWP.I(context.SendResponseFrame, ref flag))
                {
                    context.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetLampFailure(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, default(SignalDirection));
                }

                break;
            case GG.DaliStdGenericCommandType.QueryLampPowerOn:
                if (!DWP.I(context.SendResponseFrame, ref flag))
                {
                    context.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetLampOn(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, default(SignalDirection));
                }

                break;
            case GG.DaliStdGenericCommandType.QueryLimitError:
                if (!DWP.I(context.SendResponseFrame, ref flag))
                {
                    context.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetLimitError(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, default(SignalDirection));
                }

                break;
            case GG.DaliStdGenericCommandType.QueryResetState:
                if (!DWP.I(context.SendResponseFrame, ref flag))
                {
                    context.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetResetState(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, default(SignalDirection));
                }

                break;
            case GG.DaliStdGenericCommandType.QueryMissingShortAddress:
                if (!DWP.I(context.SendResponseFrame, ref flag))
                {
                    context.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetMissingShortAddress(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, default(SignalDirection));
                }

                break;
            case GG.DaliStdGenericCommandType.QueryVersionNo:
                if (!DWP.I(context.SendResponseFrame, ref flag))
                {
                    context.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetVersionNumber(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, default(SignalDirection));
                }

                break;
            case GG.DaliStdGenericCommandType.QueryContentDtr0:
                if (!DWP.I(context.SendResponseFrame, ref flag))
                {
                    context.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetDtr0(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, default(SignalDirection));
                }

                break;
            case GG.DaliStdGenericCommandType.QueryDeviceType:
                {
                    int deviceTypeCode = GetDeviceTypeCode();
                    // A code of -1 (no handlers) sends no reply; 255 for several handlers and a
                    // single type's code are sent as they are.
                    if (deviceTypeCode >= 0 && deviceTypeCode <= 255 && !DWP.I(context.SendResponseFrame, ref flag))
                    {
                        context.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame((byte)deviceTypeCode, 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, default(SignalDirection));
                    }

                    break;
                }
            case GG.DaliStdGenericCommandType.QueryPhysicalMinimum:
                if (!DWP.I(context.SendResponseFrame, ref flag))
                {
                    context.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetPhysicalMinimum(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, default(SignalDirection));
                }

                break;
            case GG.DaliStdGenericCommandType.QueryPowerFailure:
                if (!DWP.I(context.SendResponseFrame, ref flag))
                {
                    context.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetPowerFailure(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, default(SignalDirection));
                }

                break;
            case GG.DaliStdGenericCommandType.QueryContentDtr1:
                if (!DWP.I(context.SendResponseFrame, ref flag))
                {
                    context.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetDtr1(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, default(SignalDirection));
                }

                break;
            case GG.DaliStdGenericCommandType.QueryContentDtr2:
                if (!DWP.I(context.SendResponseFrame, ref flag))
                {
                    context.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetDtr2(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, default(SignalDirection));
                }

                break;
            case GG.DaliStdGenericCommandType.QueryOperatingMode:
                // This query and the other SP()-guarded ones stay silent when the version number
                // is 1 or lower.
                if (SP() && !DWP.I(context.SendResponseFrame, ref flag))
                {
                    context.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetOperatingMode(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, default(SignalDirection));
                }

                break;
            case GG.DaliStdGenericCommandType.QueryLightSourceType:
                if (SP() && !DWP.I(context.SendResponseFrame, ref flag))
                {
                    context.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetLightSourceType(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, default(SignalDirection));
                }

                break;
            case GG.DaliStdGenericCommandType.QueryActualLevel:
                if (!DWP.I(context.SendResponseFrame, ref flag))
                {
                    context.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetActualLevel(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, default(SignalDirection));
                }

                break;
            case GG.DaliStdGenericCommandType.QueryMaxLevel:
                if (!DWP.I(context.SendResponseFrame, ref flag))
                {
                    context.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetMaxLevel(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, default(SignalDirection));
                }

                break;
            case GG.DaliStdGenericCommandType.QueryMinLevel:
                if (!DWP.I(context.SendResponseFrame, ref flag))
                {
                    context.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetMinLevel(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, default(SignalDirection));
                }

                break;
            case GG.DaliStdGenericCommandType.QueryPowerOnLevel:
                if (!DWP.I(context.SendResponseFrame, ref flag))
                {
                    context.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetPowerOnLevel(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, default(SignalDirection));
                }

                break;
            case GG.DaliStdGenericCommandType.QuerySystemFailureLevel:
                if (!DWP.I(context.SendResponseFrame, ref flag))
                {
                    context.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetSystemFailureLevel(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, default(SignalDirection));
                }

                break;
            case GG.DaliStdGenericCommandType.QueryFadeTimeFadeRate:
                if (!DWP.I(context.SendResponseFrame, ref flag))
                {
                    context.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetFadeTimeFadeRate(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, default(SignalDirection));
                }

                break;
            case GG.DaliStdGenericCommandType.QueryManufacturerSpecificMode:
                if (SP() && !DWP.I(context.SendResponseFrame, ref flag))
                {
                    context.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetManufacturerSpecificMode(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, default(SignalDirection));
                }

                break;
            case GG.DaliStdGenericCommandType.QueryNextDeviceType:
                if (SP() && !DWP.I(context.SendResponseFrame, ref flag))
                {
                    context.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetNextDeviceType(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, default(SignalDirection));
                }

                break;
            case GG.DaliStdGenericCommandType.QueryExtendedFadeTime:
                if (SP() && !DWP.I(context.SendResponseFrame, ref flag))
                {
                    context.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetExtendedFadeTime(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, default(SignalDirection));
                }

                break;
            case GG.DaliStdGenericCommandType.QueryControlGearFailure:
                if (SP() && !DWP.I(context.SendResponseFrame, ref flag))
                {
                    context.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetControlGearFailure(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, default(SignalDirection));
                }

                break;
            case GG.DaliStdGenericCommandType.QuerySceneLevel0:
            case GG.DaliStdGenericCommandType.QuerySceneLevel1:
            case GG.DaliStdGenericCommandType.QuerySceneLevel2:
            case GG.DaliStdGenericCommandType.QuerySceneLevel3:
            case GG.DaliStdGenericCommandType.QuerySceneLevel4:
            case GG.DaliStdGenericCommandType.QuerySceneLevel5:
            case GG.DaliStdGenericCommandType.QuerySceneLevel6:
            case GG.DaliStdGenericCommandType.QuerySceneLevel7:
            case GG.DaliStdGenericCommandType.QuerySceneLevel8:
            case GG.DaliStdGenericCommandType.QuerySceneLevel9:
            case GG.DaliStdGenericCommandType.QuerySceneLevel10:
            case GG.DaliStdGenericCommandType.QuerySceneLevel11:
            case GG.DaliStdGenericCommandType.QuerySceneLevel12:
            case GG.DaliStdGenericCommandType.QuerySceneLevel13:
            case GG.DaliStdGenericCommandType.QuerySceneLevel14:
            case GG.DaliStdGenericCommandType.QuerySceneLevel15:
                {
                    byte scene = (byte)(command.Command - 176);
                    // Unused scenes answer 255. Only an index outside 0..15 suppresses the reply,
                    // which cannot happen for these sixteen commands.
                    if (TryGetSceneLevel(scene, out var sceneLevel) && !DWP.I(context.SendResponseFrame, ref flag))
                    {
                        context.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(sceneLevel, 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, default(SignalDirection));
                    }

                    break;
                }
            case GG.DaliStdGenericCommandType.QueryGroup0To7:
                if (!DWP.I(context.SendResponseFrame, ref flag))
                {
                    context.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetGroupsLow(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, default(SignalDirection));
                }

                break;
            case GG.DaliStdGenericCommandType.QueryGroup8To15:
                if (!DWP.I(context.SendResponseFrame, ref flag))
                {
                    context.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetGroupsHigh(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, default(SignalDirection));
                }

                break;
            case GG.DaliStdGenericCommandType.QueryRandomAddressH:
                if (!DWP.I(context.SendResponseFrame, ref flag))
                {
                    context.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetRandomAddressH(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, default(SignalDirection));
                }

                break;
            case GG.DaliStdGenericCommandType.QueryRandomAddressM:
                if (!DWP.I(context.SendResponseFrame, ref flag))
                {
                    context.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetRandomAddressM(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, default(SignalDirection));
                }

                break;
            case GG.DaliStdGenericCommandType.QueryRandomAddressL:
                if (!DWP.I(context.SendResponseFrame, ref flag))
                {
                    context.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(GetRandomAddressL(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, default(SignalDirection));
                }

                break;
            case GG.DaliStdGenericCommandType.ReadMemoryLocationFromDtr0Dtr1:
                {
                    // The bank comes from DTR1 and the location from DTR0. The reply is sent
                    // whatever DWP.I returns, and the flag is then set to false; a failed read
                    // sends nothing and leaves the flag unchanged.
                    if (TryReadMemory(base.VP, base.SP, out var memoryValue))
                    {
                        DWP.I(context.SendResponseFrame, ref flag);
                        context.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(memoryValue, 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, default(SignalDirection));
                        flag = false;
                    }

                    break;
                }
            case GG.DaliStdGenericCommandType.SetShortAddressFromDtr0:
                if (command.IsSentTwice)
                {
                    SetShortAddress(base.SP);
                }

                break;
            case GG.DaliStdGenericCommandType.EnableWriteMemory:
                if (command.IsSentTwice)
                {
                    EnableWriteMemory();
                }

                break;
            // Every application extended command and QueryExtendedVersionNo is passed to the
            // handler enabled by the previous command. With no enabled handler the command is
            // ignored and the flag stays true.
            case GG.DaliStdGenericCommandType.ApplicationExtendedCommand0:
            case GG.DaliStdGenericCommandType.ApplicationExtendedCommand1:
            case GG.DaliStdGenericCommandType.ApplicationExtendedCommand2:
            case GG.DaliStdGenericCommandType.ApplicationExtendedCommand3:
            case GG.DaliStdGenericCommandType.ApplicationExtendedCommand4:
            case GG.DaliStdGenericCommandType.ApplicationExtendedCommand5:
            case GG.DaliStdGenericCommandType.ApplicationExtendedCommand6:
            case GG.DaliStdGenericCommandType.ApplicationExtendedCommand7:
            case GG.DaliStdGenericCommandType.ApplicationExtendedCommand8:
            case GG.DaliStdGenericCommandType.ApplicationExtendedCommand9:
            case GG.DaliStdGenericCommandType.ApplicationExtendedCommand10:
            case GG.DaliStdGenericCommandType.ApplicationExtendedCommand11:
            case GG.DaliStdGenericCommandType.ApplicationExtendedCommand12:
            case GG.DaliStdGenericCommandType.ApplicationExtendedCommand13:
            case GG.DaliStdGenericCommandType.ApplicationExtendedCommand14:
            case GG.DaliStdGenericCommandType.ApplicationExtendedCommand15:
            case GG.DaliStdGenericCommandType.ApplicationExtendedCommand16:
            case GG.DaliStdGenericCommandType.ApplicationExtendedCommand17:
            case GG.DaliStdGenericCommandType.ApplicationExtendedCommand18:
            case GG.DaliStdGenericCommandType.ApplicationExtendedCommand19:
            case GG.DaliStdGenericCommandType.ApplicationExtendedCommand20:
            case GG.DaliStdGenericCommandType.ApplicationExtendedCommand21:
            case GG.DaliStdGenericCommandType.ApplicationExtendedCommand22:
            case GG.DaliStdGenericCommandType.ApplicationExtendedCommand23:
            case GG.DaliStdGenericCommandType.ApplicationExtendedCommand24:
            case GG.DaliStdGenericCommandType.ApplicationExtendedCommand25:
            case GG.DaliStdGenericCommandType.ApplicationExtendedCommand26:
            case GG.DaliStdGenericCommandType.ApplicationExtendedCommand27:
            case GG.DaliStdGenericCommandType.ApplicationExtendedCommand28:
            case GG.DaliStdGenericCommandType.ApplicationExtendedCommand29:
            case GG.DaliStdGenericCommandType.ApplicationExtendedCommand30:
            case GG.DaliStdGenericCommandType.QueryExtendedVersionNo:
                {
                    if (enabledDeviceType == DaliRealBallastDeviceType.None || !deviceTypeHandlers.TryGetValue(enabledDeviceType, out var handler))
                    {
                        break;
                    }

                    // The handler's P result replaces the flag that M returns.
                    flag = handler.P(command, context);
                    break;
                }
        }

        return flag;
    }

    /// <summary>
    /// Takes the new power-on level from DTR0 as given, within the 0..255 range the property
    /// allows.
    /// </summary>
    private void StorePowerOnLevel()
    {
        propPowerOnLevel.L(base.SP, DH.YH.S, false);
    }

    /// <summary>
    /// Calls the colour handler's zs before it stores DTR0 as the system-failure level.
    /// </summary>
    private void StoreSystemFailureLevel()
    {
        GetColorControl()?.zs();
        propSystemFailureLevel.L(base.SP, DH.YH.S, false);
    }

    /// <summary>
    /// Calls the colour handler's zw, then copies the current level into DTR0, where
    /// QueryContentDtr0 can read it.
    /// </summary>
    private void StoreActualLevel()
    {
        GetColorControl()?.zw();
        base.SP = CurrentLevel;
    }

    /// <summary>
    /// Decodes one special command. DTR writes, addressing and search-address steps update the base
    /// class. An EnableDeviceType command reports its type through enabledType, which M then keeps
    /// for the next command.
    /// </summary>
    private bool HandleSpecialCommand(BG command, PCP context, ref DaliRealBallastDeviceType enabledType)
    {
        bool flag = true;
        switch ((GG.DaliStdSpecialCommandType)(byte)command.Command)
        {
            case GG.DaliStdSpecialCommandType.Dtr0:
                base.SP = command.Data[0];
                break;
            case GG.DaliStdSpecialCommandType.Dtr1:
                base.VP = command.Data[0];
                break;
            case GG.DaliStdSpecialCommandType.Dtr2:
                base.ZP = command.Data[0];
                break;
            case GG.DaliStdSpecialCommandType.Terminate:
                // Terminate passes DWP.TWP.P to base.BP, and Initialise below passes DWP.TWP.K,
                // but only when that command is sent twice.
                base.BP(DWP.TWP.P);
                break;
            case GG.DaliStdSpecialCommandType.Initialise:
                if (command.IsSentTwice)
                {
                    base.BP(DWP.TWP.K);
                }

                break;
            case GG.DaliStdSpecialCommandType.Randomise:
                // Randomise needs the command to be sent twice and is skipped when
                // context.IgnoreRandomiseDeviceCommand is set.
                if (command.IsSentTwice && !context.IgnoreRandomiseDeviceCommand)
                {
                    base.I();
                }

                break;
            case GG.DaliStdSpecialCommandType.Compare:
                {
                    // Joins the three search-address bytes into one 24-bit value. Example: H 0x12,
                    // M 0x34 and L 0x56 give 0x123456, and a reply of 255 is sent when base.I
                    // accepts that value.
                    uint searchAddress = ((uint)base.WP << 16) | ((uint)base.CP << 8) | base.RP;
                    if (base.I(searchAddress) && !DWP.I(context.SendResponseFrame, ref flag))
                    {
                        context.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(255, 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, default(SignalDirection));
                    }

                    break;
                }
            case GG.DaliStdSpecialCommandType.Withdraw:
                base.PP(base.BP);
                break;
            case GG.DaliStdSpecialCommandType.SearchAddressH:
                base.WP = command.Data[0];
                break;
            case GG.DaliStdSpecialCommandType.SearchAddressM:
                base.CP = command.Data[0];
                break;
            case GG.DaliStdSpecialCommandType.SearchAddressL:
                base.RP = command.Data[0];
                break;
            case GG.DaliStdSpecialCommandType.ProgrammShortAddress:
                {
                    byte value = command.Data[0];
                    byte shortAddress = 255;
                    // shortAddress starts at 255, and base.I is called with the current and the
                    // new short address only when GG.P accepts the data byte.
                    if (GG.P(value, ref shortAddress, false))
                    {
                        base.I(base.BP, shortAddress);
                    }

                    break;
                }
            case GG.DaliStdSpecialCommandType.VerifyShortAddress:
                {
                    // Verify and QueryShortAddress below reply only when the byte from zx or aaa
                    // is nonzero; 0 means no answer.
                    byte verifyReply = zx(command.Address);
                    if (verifyReply != 0 && !DWP.I(context.SendResponseFrame, ref flag))
                    {
                        context.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(verifyReply, 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, default(SignalDirection));
                    }

                    break;
                }
            case GG.DaliStdSpecialCommandType.QueryShortAddress:
                {
                    byte shortAddressReply = aaa(base.BP);
                    if (shortAddressReply != 0 && !DWP.I(context.SendResponseFrame, ref flag))
                    {
                        context.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(shortAddressReply, 0, 0, 8, DaliCommandFrame.GetTickCount(), 255, default(SignalDirection));
                    }

                    break;
                }
            case GG.DaliStdSpecialCommandType.EnableDeviceType:
                // Reports the type from the data byte; codes above 9, or codes without a handler,
                // report None.
                enabledType = GetEnabledDeviceType(command.Data[0]);
                break;
            // These commands are accepted without any change of state and leave the flag true.
            case GG.DaliStdSpecialCommandType.Ping:
            case GG.DaliStdSpecialCommandType.WriteMemoryLocation:
            case GG.DaliStdSpecialCommandType.WriteMemoryLocationNoReply:
                break;
        }

        return flag;
    }
}
}
