/*
 * Keeps the color state of a dimmable light as typed properties registered in qj.Properties. These
 * cover color-temperature limits and values, red, green, blue and white dim levels, color types,
 * power-on and system-failure colors, and 16 color-temperature plus 16 RGBW scene values. Command
 * frames enter through P, which mostly records a temporary color type or temporary levels, answers
 * three queries with an 8-bit reply frame, and on GG.XG.W drives output through UpdateOutput.
 * Property-change events enter through K, where a new init color type switches qj.qe between
 * color-temperature, RGBW and no-color modes, and UpdateOutput reads that mode to choose its
 * output call. Temporary values are later copied into report, system-failure or scene properties
 * by UpdateReportFromTemporary, UpdateSystemFailureFromTemporary and StoreSceneColor.
 */
using System;
using System.Collections.Generic;
using Torverex.Dali;
using Torverex.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using static Torverex.Dali.DaliDevicePropertyIds;
using static Torverex.Dali.DaliGeneric;
using static Torverex.Devices.Contracts.Internal.Dali.Engine.DaliDevicePropertyEventArgs;

namespace A;

/// <summary>
/// Every property below is built in the constructor body against qj.Properties, after the base
/// constructor has run with the same GWP argument.
/// </summary>
internal sealed class Dt8ColorControlGear : NWP
{
    // Color features
    internal readonly CG supportColorTemperature;
    /// <summary>
    /// Written only from K, set to 1 when bits 5 to 7 of a new color type feature byte hold a
    /// non-zero count.
    /// </summary>
    internal readonly CG supportColorRgb;

    // Color configuration
    internal readonly CG initColorType;
    /// <summary>
    /// Feature byte read by the IsXyCapable, IsTcCapable, GetPrimaryCount and GetRgbwafChannelCount
    /// instance methods, which decode it only while its DH mode is DH.YH.S.
    /// </summary>
    internal readonly CG colorTypeFeatures;
    /// <summary>
    /// When this holds 1, UpdateOutput blends the temporary white level into the red, green and
    /// blue values it sends.
    /// </summary>
    internal readonly CG colorRgbwInterpretationMode;

    // Color temperature
    internal readonly ZCP temporaryColorTemperature;
    /// <summary>
    /// 65535 is the value UpdateOutput and SelectColorTemperature treat as no temperature, and the
    /// three temperature properties here list it in ExceptionalValues.
    /// </summary>
    internal readonly ZCP reportColorTemperature;
    internal readonly ZCP colorTemperature;
    /// <summary>
    /// The coolest and warmest limits are written from the Kelvin max and min properties in K and
    /// InitColorTemperatureMode, and from a 16-bit command value in StoreColorTemperatureLimit.
    /// </summary>
    internal readonly ZCP colorTemperatureCoolest;
    internal readonly ZCP colorTemperatureWarmest;
    /// <summary>
    /// The physical limits are written from the same sources as the plain limits. TcPhysicalWarmest
    /// additionally pulls TcWarmest down to the physical value.
    /// </summary>
    internal readonly ZCP colorTemperaturePhysicalCoolest;
    internal readonly ZCP colorTemperaturePhysicalWarmest;

    // Color state
    internal readonly CG temporaryRedDimLevel;
    /// <summary>
    /// Report levels are written together with the temporary levels by SetTemporaryRgbDimLevel,
    /// SetTemporaryWhiteDimLevel and SetRgbwDimLevels, and copied from them in
    /// UpdateReportFromTemporary.
    /// </summary>
    internal readonly CG reportRedDimLevel;
    internal readonly CG redDimLevel;
    internal readonly CG temporaryGreenDimLevel;
    internal readonly CG reportGreenDimLevel;
    internal readonly CG greenDimLevel;
    internal readonly CG temporaryBlueDimLevel;
    internal readonly CG reportBlueDimLevel;
    internal readonly CG blueDimLevel;
    internal readonly CG temporaryWhiteDimLevel;
    internal readonly CG reportWhiteDimLevel;
    internal readonly CG whiteDimLevel;
    internal readonly CG rgbwafControl;
    internal readonly CG assignedColor;
    /// <summary>
    /// Compared against 1 (temperature) and 3 (RGBW) by the update and scene methods.
    /// StoreSceneColor and RemoveSceneColor set it to 255 after use, so a further store without a
    /// new selection falls through.
    /// </summary>
    internal readonly CG temporaryColorType;
    internal readonly CG reportColorType;
    internal readonly CG sceneColorType;
    internal readonly CG sceneColorValue;
    internal readonly CG powerOnColorType;
    /// <summary>
    /// Power-on and system-failure values are 32-bit so they can hold either a temperature or the
    /// packed RGBW value from RgbwToUInt.
    /// </summary>
    internal readonly ZCP powerOnColorValue;
    internal readonly CG systemFailureColorType;
    internal readonly ZCP systemFailureColorValue;

    /// <summary>
    /// Bit 0 backs AutomaticActivation, and bits 6 and 7 back the calibration properties. The whole
    /// byte is the reply to GG.XG.AP.
    /// </summary>
    internal readonly CG gearFeaturesStatus;
    internal readonly CG colorStatus;

    /// <summary>
    /// Holds one entry per scene 0 to 15, filled once by CreateRgbwScenes. StoreSceneColor and
    /// RemoveSceneColor index it directly by scene number.
    /// </summary>
    internal readonly List<ZCP> rgbwSceneValues;

    /// <summary>
    /// Same layout as rgbwSceneValues, with 16 entries filled by CreateColorTemperatureScenes and
    /// indexed by scene number.
    /// </summary>
    internal readonly List<ZCP> colorTemperatureSceneValues;

    internal Dt8ColorControlGear(GWP e)
        : base(e)
    {
        supportColorTemperature = new CG(qj.Properties, PropIdDt8SupportColorTemperature, DH.YH.P, TBP.EBP.P, TBP.EBP.P,
            0, 0, 1, DH.TH.P, 0, true);

        supportColorRgb = new CG(qj.Properties, PropIdDt8SupportColorRgb, DH.YH.P, TBP.EBP.P, TBP.EBP.P,
            0, 0, 1, DH.TH.P, 0, true);

        colorRgbwInterpretationMode = new CG(qj.Properties, PropIdDt8ColorRgbwInterpretationMode, DH.YH.S, TBP.EBP.P, TBP.EBP.P,
            0, 0, 255, DH.TH.P, 0, false);

        initColorType = new CG(qj.Properties, PropIdDt8InitColorType, DH.YH.S, TBP.EBP.P, TBP.EBP.P,
            0, 0, 255, DH.TH.S, 0, false);

        colorTypeFeatures = new CG(qj.Properties, PropIdDt8ColorTypeFeatures, DH.YH.W, TBP.EBP.P, TBP.EBP.ZP,
            0, 0, 255, DH.TH.S, 0, false);

        colorTemperaturePhysicalWarmest = new ZCP(qj.Properties, PropIdDt8ColorTemperatureTcPhysicalWarmest, DH.YH.W, TBP.EBP.P, TBP.EBP.P,
            65535, 1, 65535, DH.TH.S, 0, false);

        colorTemperaturePhysicalCoolest = new ZCP(qj.Properties, PropIdDt8ColorTemperatureTcPhysicalCoolest, DH.YH.W, TBP.EBP.P, TBP.EBP.P,
            65535, 1, 65535, DH.TH.S, 0, false);

        colorTemperatureWarmest = new ZCP(qj.Properties, PropIdDt8ColorTemperatureTcWarmest, DH.YH.W, TBP.EBP.P, TBP.EBP.EP,
            65534, 1, 65534, DH.TH.S, 0, true);

        colorTemperatureCoolest = new ZCP(qj.Properties, PropIdDt8ColorTemperatureTcCoolest, DH.YH.W, TBP.EBP.P, TBP.EBP.TP,
            1, 1, 65534, DH.TH.S, 0, true);

        rgbwafControl = new CG(qj.Properties, PropIdDt8RgbwafControl, DH.YH.P, TBP.EBP.YP, TBP.EBP.P,
            0, 0, 255, DH.TH.S, 0, false);

        assignedColor = new CG(qj.Properties, PropIdDt8AssignedColor, DH.YH.P, TBP.EBP.DP, TBP.EBP.P,
            0, 0, 255, DH.TH.S, 0, false);

        temporaryRedDimLevel = new CG(qj.Properties, PropIdDt8TemporaryRedDimLevel, DH.YH.W, TBP.EBP.P, TBP.EBP.P,
            255, 0, 255, DH.TH.S, 0, false);

        reportRedDimLevel = new CG(qj.Properties, PropIdDt8ReportRedDimLevel, DH.YH.W, TBP.EBP.P, TBP.EBP.P,
            255, 0, 255, DH.TH.S, 0, false);

        redDimLevel = new CG(qj.Properties, PropIdDt8RedDimLevel, DH.YH.W, TBP.EBP.P, TBP.EBP.P,
            255, 0, 255, DH.TH.S, 0, false);

        temporaryGreenDimLevel = new CG(qj.Properties, PropIdDt8TemporaryGreenDimLevel, DH.YH.W, TBP.EBP.P, TBP.EBP.P,
            255, 0, 255, DH.TH.S, 0, false);

        reportGreenDimLevel = new CG(qj.Properties, PropIdDt8ReportGreenDimLevel, DH.YH.W, TBP.EBP.P, TBP.EBP.P,
            255, 0, 255, DH.TH.S, 0, false);

        greenDimLevel = new CG(qj.Properties, PropIdDt8GreenDimLevel, DH.YH.W, TBP.EBP.P, TBP.EBP.P,
            255, 0, 255, DH.TH.S, 0, false);

        temporaryBlueDimLevel = new CG(qj.Properties, PropIdDt8TemporaryBlueDimLevel, DH.YH.W, TBP.EBP.P, TBP.EBP.P,
            255, 0, 255, DH.TH.S, 0, false);

        reportBlueDimLevel = new CG(qj.Properties, PropIdDt8ReportBlueDimLevel, DH.YH.W, TBP.EBP.P, TBP.EBP.P,
            255, 0, 255, DH.TH.S, 0, false);

        blueDimLevel = new CG(qj.Properties, PropIdDt8BlueDimLevel, DH.YH.W, TBP.EBP.P, TBP.EBP.P,
            255, 0, 255, DH.TH.S, 0, false);

        temporaryWhiteDimLevel = new CG(qj.Properties, PropIdDt8TemporaryWhiteDimLevel, DH.YH.W, TBP.EBP.P, TBP.EBP.P,
            255, 0, 255, DH.TH.S, 0, false);

        reportWhiteDimLevel = new CG(qj.Properties, PropIdDt8ReportWhiteDimLevel, DH.YH.W, TBP.EBP.P, TBP.EBP.P,
            255, 0, 255, DH.TH.S, 0, false);

        whiteDimLevel = new CG(qj.Properties, PropIdDt8WhiteDimLevel, DH.YH.W, TBP.EBP.P, TBP.EBP.P,
            255, 0, 255, DH.TH.S, 0, false);

        temporaryColorTemperature = new ZCP(qj.Properties, PropIdDt8TemporaryColorTemperatureTc, DH.YH.W, TBP.EBP.P, TBP.EBP.P,
            65535, 1, 65534, DH.TH.S, 0, false)
        {
            ExceptionalValues = new List<uint> { 65535 }
        };

        reportColorTemperature = new ZCP(qj.Properties, PropIdDt8ReportColorTemperatureTc, DH.YH.W, TBP.EBP.P, TBP.EBP.P,
            65535, 1, 65534, DH.TH.S, 0, false)
        {
            ExceptionalValues = new List<uint> { 65535 }
        };

        colorTemperature = new ZCP(qj.Properties, PropIdDt8ColorTemperatureTc, DH.YH.W, TBP.EBP.P, TBP.EBP.OP,
            65535, 1, 65534, DH.TH.S, 0, true)
        {
            ExceptionalValues = new List<uint> { 65535 }
        };

        temporaryColorType = new CG(qj.Properties, PropIdDt8TemporaryColorType, DH.YH.P, TBP.EBP.P, TBP.EBP.P,
            0, 0, 255, DH.TH.S, 0, false);

        reportColorType = new CG(qj.Properties, PropIdDt8ReportColorType, DH.YH.W, TBP.EBP.P, TBP.EBP.P,
            0, 0, 255, DH.TH.S, 0, false);

        sceneColorType = new CG(qj.Properties, PropIdDt8Scene0To15ColorType, DH.YH.W, TBP.EBP.P, TBP.EBP.P,
            0, 0, 255, DH.TH.S, 0, false);

        sceneColorValue = new CG(qj.Properties, PropIdDt8Scene0To15ColorValue, DH.YH.W, TBP.EBP.P, TBP.EBP.P,
            0, 0, 255, DH.TH.S, 0, false);

        powerOnColorType = new CG(qj.Properties, PropIdDt8PowerOnColorType, DH.YH.W, TBP.EBP.P, TBP.EBP.P,
            0, 0, 255, DH.TH.S, 0, false);

        powerOnColorValue = new ZCP(qj.Properties, PropIdDt8PowerOnColorValue, DH.YH.W, TBP.EBP.P, TBP.EBP.P,
            16777215, 0, 4294967295, DH.TH.S, 0, false);

        systemFailureColorType = new CG(qj.Properties, PropIdDt8SystemFailureColorType, DH.YH.W, TBP.EBP.P, TBP.EBP.P,
            0, 0, 255, DH.TH.S, 0, false);

        systemFailureColorValue = new ZCP(qj.Properties, PropIdDt8SystemFailureColorValue, DH.YH.W, TBP.EBP.P, TBP.EBP.P,
            16777215, 0, 4294967295, DH.TH.S, 0, false);

        gearFeaturesStatus = new CG(qj.Properties, PropIdDt8GearFeaturesStatus, DH.YH.K, TBP.EBP.JP, TBP.EBP.UP,
            1, 0, 255, DH.TH.S, 0, false);

        colorStatus = new CG(qj.Properties, PropIdDt8ColorStatus, DH.YH.W, TBP.EBP.P, TBP.EBP.P,
            0, 0, 255, DH.TH.S, 0, false);

        // Both lists must exist before the Create calls below, because those methods add to them.
        rgbwSceneValues = new List<ZCP>();
        colorTemperatureSceneValues = new List<ZCP>();

        CreateColorTemperatureScenes();
        CreateRgbwScenes();
    }

    /// <summary>
    /// Disposes only the 32 scene properties and empties both lists. A second call finds empty
    /// lists and does nothing further.
    /// </summary>
    public override void Dispose()
    {
        DisposeColorTemperatureScenes();
        DisposeRgbwScenes();
    }

    private void DisposeRgbwScenes()
    {
        // Walks from the last entry to the first, then clears the list in one step instead of
        // removing inside the loop.
        for (int i = rgbwSceneValues.Count - 1; i >= 0; i--)
        {
            ZCP sceneProperty = rgbwSceneValues[i];
            sceneProperty.Dispose();
        }
        // After Clear the Count == 0 guard in CreateRgbwScenes would allow the scenes to be built
        // again.
        rgbwSceneValues.Clear();
    }

    private void DisposeColorTemperatureScenes()
    {
        for (int i = colorTemperatureSceneValues.Count - 1; i >= 0; i--)
        {
            ZCP sceneProperty = colorTemperatureSceneValues[i];
            sceneProperty.Dispose();
        }
        colorTemperatureSceneValues.Clear();
    }

    /// <summary>
    /// Reads and writes bit 6 of gearFeaturesStatus. The setter returns early when the
    /// three-argument GG.P check with the same bit index is true, otherwise it writes the rebuilt
    /// byte in mode DH.YH.S.
    /// </summary>
    protected bool AutomaticCalibrationSupported
    {
        get => GG.S(gearFeaturesStatus.L, 6);
        set
        {
            if (GG.P(gearFeaturesStatus.L, value, 6))
            {
                return;
            }
            gearFeaturesStatus.L((byte)GG.P(gearFeaturesStatus.L, 6, value), DH.YH.S);
        }
    }

    /// <summary>
    /// Same pattern as AutomaticCalibrationSupported, using bit 7.
    /// </summary>
    protected bool AutomaticCalibrationRecoverySupported
    {
        get => GG.S(gearFeaturesStatus.L, 7);
        set
        {
            if (GG.P(gearFeaturesStatus.L, value, 7))
            {
                return;
            }
            gearFeaturesStatus.L((byte)GG.P(gearFeaturesStatus.L, 7, value), DH.YH.S);
        }
    }

    protected uint TemporaryTc
    {
        get => temporaryColorTemperature.L;
        set => temporaryColorTemperature.L(value, DH.YH.S);
    }

    protected uint TcWarmest
    {
        get => colorTemperatureWarmest.L;
        set => colorTemperatureWarmest.L(value, DH.YH.S);
    }

    protected uint TcCoolest
    {
        get => colorTemperatureCoolest.L;
        set => colorTemperatureCoolest.L(value, DH.YH.S);
    }

    /// <summary>
    /// After storing the new value, the setter passes the physical coolest and warmest values to
    /// colorTemperatureCoolest. It then clamps TcWarmest so it never ends above the physical
    /// warmest value.
    /// </summary>
    protected uint TcPhysicalWarmest
    {
        get => colorTemperaturePhysicalWarmest.L;
        set
        {
            colorTemperaturePhysicalWarmest.L(value, DH.YH.S);
            colorTemperatureCoolest.L(colorTemperaturePhysicalCoolest.L, colorTemperaturePhysicalWarmest.L);
            // Example: a physical warmest of 300 with TcWarmest at 370 sets TcWarmest to 300. With
            // TcWarmest at 250 it is left alone.
            if (TcPhysicalWarmest < TcWarmest)
            {
                TcWarmest = TcPhysicalWarmest;
            }
        }
    }

    /// <summary>
    /// Unlike TcPhysicalWarmest, this setter does not clamp TcCoolest.
    /// </summary>
    protected uint TcPhysicalCoolest
    {
        get => colorTemperaturePhysicalCoolest.L;
        set
        {
            colorTemperaturePhysicalCoolest.L(value, DH.YH.S);
            colorTemperatureCoolest.L(colorTemperaturePhysicalCoolest.L, colorTemperaturePhysicalWarmest.L);
        }
    }

    /// <summary>
    /// Bit 0 of gearFeaturesStatus. The setter is private and follows the same early-return pattern
    /// as the calibration properties.
    /// </summary>
    internal bool AutomaticActivation
    {
        get => GG.S(gearFeaturesStatus.L, 0);
        private set
        {
            if (GG.P(gearFeaturesStatus.L, value, 0))
            {
                return;
            }
            gearFeaturesStatus.L((byte)GG.P(gearFeaturesStatus.L, 0, value), DH.YH.S);
        }
    }

    internal byte ReportedColorType
    {
        get => reportColorType.L;
        set => reportColorType.L = value;
    }

    /// <summary>
    /// Dispatches on e.Command cast to GG.XG. It returns false only for the three query cases that
    /// place a reply in cp.SendResponseFrame, and true for all other handled commands.
    /// </summary>
    public override bool P(BG e, PCP cp)
    {
        bool b = true;
        switch ((GG.XG)e.Command)
        {
            case GG.XG.P:
                SetTemporaryXCoordinate();

                break;

            case GG.XG.K:
                SetTemporaryYCoordinate();

                break;

            case GG.XG.W:
                UpdateOutput(e.TimestampInMicros);

                break;

            case GG.XG.O:
                SelectColorTemperature();

                break;

            case GG.XG.F:
                HandleOtherIgnoredCommand();

                break;

            case GG.XG.M:
                HandleIgnoredCommand();

                break;

            case GG.XG.Q:
                SelectPrimaryN();

                break;

            case GG.XG.H:
                // The three command bytes come from the DWP view of qj, in the order SP, VP, ZP,
                // and are used as red, green and blue.
                SetTemporaryRgbDimLevel(((DWP)qj).SP, ((DWP)qj).VP, ((DWP)qj).ZP);

                break;

            case GG.XG.N:
                // The same three bytes are passed here, but SetTemporaryWhiteDimLevel uses only SP
                // as the white level.
                SetTemporaryWhiteDimLevel(((DWP)qj).SP, ((DWP)qj).VP, ((DWP)qj).ZP);

                break;

            case GG.XG.E:
                SelectRgbw();

                break;

            case GG.XG.I:
                // SP and VP form the low and high bytes of the 16-bit limit, and ZP chooses which
                // limit is written.
                StoreColorTemperatureLimit(((DWP)qj).SP, ((DWP)qj).VP, ((DWP)qj).ZP);

                break;

            case GG.XG.AP:
                // Replies with the raw gearFeaturesStatus byte, so bits 0, 6 and 7 show the
                // activation and calibration flags.
                cp.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame8Bit(gearFeaturesStatus.L, 255, SignalDirection.ToEngine);
                b = false;

                break;

            case GG.XG.CP:
                cp.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame8Bit(GetColorTypeFeatures(), 255, SignalDirection.ToEngine);
                b = false;

                break;

            case GG.XG.ZP:
                // This query always answers the constant 2, whatever the device state.
                cp.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame8Bit(2, 255, SignalDirection.ToEngine);
                b = false;

                break;

            // These commands are accepted, change nothing and return true. Any GG.XG value not
            // named in the switch reaches the default and throws.
            case GG.XG.S:
            case GG.XG.V:
            case GG.XG.J:
            case GG.XG.U:
            case GG.XG.L:
            case GG.XG.T:
            case GG.XG.D:
            case GG.XG.BP:
            case GG.XG.PP:
            case GG.XG.KP:
            case GG.XG.WP:
            case GG.XG.RP:
            case GG.XG.SP:
            case GG.XG.VP:

                break;

            default:
                throw new ArgumentOutOfRangeException();
        }
        return b;
    }

    /// <summary>
    /// Bit 0 of the feature byte. Example: 0x6A (0110 1010) gives false here, true from IsTcCapable
    /// (bit 1), 2 from GetPrimaryCount and 3 from GetRgbwafChannelCount.
    /// </summary>
    public static bool IsXyCapable(byte by) => ((by >> 0) & 1) == 1;

    /// <summary>
    /// Answers false unless colorTypeFeatures, viewed as DH, is in mode DH.YH.S. The other instance
    /// decoders below follow the same rule and return 0 instead of false.
    /// </summary>
    public bool IsXyCapable() => ((DH)colorTypeFeatures).L == DH.YH.S && IsXyCapable(colorTypeFeatures.L);

    public static bool IsTcCapable(byte by) => ((by >> 1) & 1) == 1;

    public bool IsTcCapable() => ((DH)colorTypeFeatures).L == DH.YH.S && IsTcCapable(colorTypeFeatures.L);

    /// <summary>
    /// Bits 2 to 4 give a count from 0 to 7. The mask by 7 keeps the channel-count bits above them
    /// out.
    /// </summary>
    public static byte GetPrimaryCount(byte by) => (byte)((by >> 2) & 7);

    public byte GetPrimaryCount() => ((DH)colorTypeFeatures).L == DH.YH.S ? GetPrimaryCount(colorTypeFeatures.L) : (byte)0;

    /// <summary>
    /// Bits 5 to 7 of the feature byte, above the primary count, hold the RGBWAF channel count.
    /// </summary>
    public static byte GetRgbwafChannelCount(byte by) => (byte)((by >> 5) & 7);

    public byte GetRgbwafChannelCount() => ((DH)colorTypeFeatures).L == DH.YH.S ? GetRgbwafChannelCount(colorTypeFeatures.L) : (byte)0;

    /// <summary>
    /// Empty override; nothing is done here for this device.
    /// </summary>
    public override void W()
    {
    }

    /// <summary>
    /// Handles property-change events. A new init color type picks the color mode, and for other
    /// ids the features byte and the Kelvin bounds are kept in step.
    /// </summary>
    public override void K(DaliDevicePropertyEventArgs ddpea)
    {
        if (ddpea.PropertyId == PropIdDt8InitColorType)
        {
            // Only 1 selects temperature mode and only 3 selects RGBW mode. Every other value,
            // including 0 and 2, switches to no-color mode.
            if ((byte)ddpea.Value == 1)
            {
                InitColorTemperatureMode();
            }
            else if ((byte)ddpea.Value == 3)
            {
                InitRgbwMode();
            }
            else
            {
                InitNoColorMode();
            }
        }
        else if (!ddpea.PropertyId.Contains(PropIdDt8ColorTcSceneX) && !ddpea.PropertyId.Contains(PropIdDt8ColorRgbwSceneX))
        {
            if (ddpea.PropertyId == PropIdDt8ColorTypeFeatures)
            {
                // The byte cast is only attempted when the value is a primitive, so other value
                // types leave both support flags unchanged.
                if (ddpea.ValueType == PropertyValueType.PrimitiveType)
                {
                    var by = (byte)ddpea.Value;
                    supportColorTemperature.L(IsTcCapable(by) ? (byte)1 : (byte)0, DH.YH.S);
                    // A non-zero channel count is what marks RGB support, so any feature byte with
                    // bits 5 to 7 clear turns RGB support off.
                    supportColorRgb.L(GetRgbwafChannelCount(by) > 0 ? (byte)1 : (byte)0, DH.YH.S);
                }
            }
            else if (ddpea.PropertyId == PropIdTemperatureKelvinMin)
            {
                // The Kelvin minimum maps to the warmest limits and the Kelvin maximum to the
                // coolest. Both limits are converted through KelvinToMirek and written in mode
                // DH.YH.K.
                colorTemperaturePhysicalWarmest.L(KelvinToMirek(qj.pl.L), DH.YH.K);
                colorTemperatureWarmest.L(KelvinToMirek(qj.pl.L), DH.YH.K);
            }
            else if (ddpea.PropertyId == PropIdTemperatureKelvinMax)
            {
                colorTemperaturePhysicalCoolest.L(KelvinToMirek(qj.pm.L), DH.YH.K);
                colorTemperatureCoolest.L(KelvinToMirek(qj.pm.L), DH.YH.K);
            }
        }
    }

    /// <summary>
    /// Copies the temporary selection into the report properties. Type 1 copies the temperature,
    /// type 3 copies all four levels, and any other type marks the report type as 255 while leaving
    /// the report values as they were.
    /// </summary>
    public void UpdateReportFromTemporary()
    {
        switch (temporaryColorType.L)
        {
            case 1:
                reportColorType.L = temporaryColorType.L;
                reportColorTemperature.L = temporaryColorTemperature.L;

                break;

            case 3:
                reportColorType.L = temporaryColorType.L;
                reportRedDimLevel.L = temporaryRedDimLevel.L;
                reportGreenDimLevel.L = temporaryGreenDimLevel.L;
                reportBlueDimLevel.L = temporaryBlueDimLevel.L;
                reportWhiteDimLevel.L = temporaryWhiteDimLevel.L;

                break;

            default:
                reportColorType.L = 255;

                break;
        }
    }

    /// <summary>
    /// Mirrors UpdateReportFromTemporary, except the RGBW case packs the four temporary levels into
    /// one 32-bit value with RgbwToUInt.
    /// </summary>
    public void UpdateSystemFailureFromTemporary()
    {
        switch (temporaryColorType.L)
        {
            case 1:
                systemFailureColorType.L = temporaryColorType.L;
                systemFailureColorValue.L = temporaryColorTemperature.L;

                break;

            case 3:
                systemFailureColorType.L = temporaryColorType.L;
                systemFailureColorValue.L = RgbwToUInt(temporaryRedDimLevel.L, temporaryGreenDimLevel.L, temporaryBlueDimLevel.L, temporaryWhiteDimLevel.L);

                break;

            default:
                systemFailureColorType.L = 255;

                break;
        }
    }

    /// <summary>
    /// Returns the stored byte with no DH mode check, unlike the decoding instance methods above.
    /// </summary>
    protected byte GetColorTypeFeatures() => colorTypeFeatures.L;

    /// <summary>
    /// Marks the temporary color type as CCP.BNP and writes each of the three levels to both the
    /// temporary and the report property. White is left unchanged.
    /// </summary>
    protected void SetTemporaryRgbDimLevel(byte redDimLevel, byte greenDimLevel, byte blueDimLevel)
    {
        SetTemporaryColorType(CCP.BNP);
        temporaryRedDimLevel.L(redDimLevel, DH.YH.S);
        temporaryGreenDimLevel.L(greenDimLevel, DH.YH.S);
        temporaryBlueDimLevel.L(blueDimLevel, DH.YH.S);
        reportRedDimLevel.L(redDimLevel, DH.YH.S);
        reportGreenDimLevel.L(greenDimLevel, DH.YH.S);
        reportBlueDimLevel.L(blueDimLevel, DH.YH.S);
    }

    /// <summary>
    /// The two extra parameters exist so P can pass the same three command bytes as for RGB; they
    /// are ignored.
    /// </summary>
    protected void SetTemporaryWhiteDimLevel(byte whiteDimLevel, byte _ = 255, byte __ = 255)
    {
        SetTemporaryColorType(CCP.BNP);
        temporaryWhiteDimLevel.L(whiteDimLevel, DH.YH.S);
        reportWhiteDimLevel.L(whiteDimLevel, DH.YH.S);
    }

    /// <summary>
    /// Setting qj.qe to GWP.HWP.K makes UpdateOutput take its color-temperature branch. The four
    /// limit properties also get their setter sequence types here, and the physical and plain
    /// limits are refilled from the Kelvin bounds.
    /// </summary>
    protected void InitColorTemperatureMode()
    {
        qj.qe = GWP.HWP.K;

        colorTemperaturePhysicalWarmest.SetterDaliCommandSequenceType = TBP.EBP.MP;
        colorTemperaturePhysicalCoolest.SetterDaliCommandSequenceType = TBP.EBP.HP;
        colorTemperatureWarmest.SetterDaliCommandSequenceType = TBP.EBP.NP;
        colorTemperatureCoolest.SetterDaliCommandSequenceType = TBP.EBP.LP;

        colorTemperaturePhysicalWarmest.L(KelvinToMirek(qj.pl.L), DH.YH.K);
        colorTemperaturePhysicalCoolest.L(KelvinToMirek(qj.pm.L), DH.YH.K);
        colorTemperatureWarmest.L(KelvinToMirek(qj.pl.L), DH.YH.K);
        colorTemperatureCoolest.L(KelvinToMirek(qj.pm.L), DH.YH.K);

        // Runs last, after the limits are refilled, so every property in qj.pt is put into mode
        // DH.YH.S and the temperature scenes are reset.
        ResetColorTemperatureScenes();
    }

    /// <summary>
    /// Setting qj.qe to GWP.HWP.W makes UpdateOutput take its RGBW branch. The RGBW scenes are then
    /// reset.
    /// </summary>
    protected void InitRgbwMode()
    {
        qj.qe = GWP.HWP.W;

        OnRgbwModeInitialized();

        ResetRgbwScenes();
    }

    /// <summary>
    /// Writes temporary and report values for all four channels but, unlike
    /// SetTemporaryRgbDimLevel, leaves temporaryColorType as it is.
    /// </summary>
    internal void SetRgbwDimLevels(byte redDimLevel, byte greenDimLevel, byte blueDimLevel, byte whiteDimLevel)
    {
        temporaryRedDimLevel.L(redDimLevel, DH.YH.S);
        temporaryGreenDimLevel.L(greenDimLevel, DH.YH.S);
        temporaryBlueDimLevel.L(blueDimLevel, DH.YH.S);
        temporaryWhiteDimLevel.L(whiteDimLevel, DH.YH.S);

        reportRedDimLevel.L(redDimLevel, DH.YH.S);
        reportGreenDimLevel.L(greenDimLevel, DH.YH.S);
        reportBlueDimLevel.L(blueDimLevel, DH.YH.S);
        reportWhiteDimLevel.L(whiteDimLevel, DH.YH.S);
    }

    /// <summary>
    /// Like SetRgbwDimLevels, this sets both the temporary and the report temperature and does not
    /// touch temporaryColorType.
    /// </summary>
    internal void SetColorTemperature(uint kelvin)
    {
        temporaryColorTemperature.L(kelvin, DH.YH.S);
        reportColorTemperature.L(kelvin, DH.YH.S);
    }

    /// <summary>
    /// Empty hook, called by InitRgbwMode before the RGBW scenes are reset.
    /// </summary>
    internal void OnRgbwModeInitialized()
    {
    }

    internal void GetTemporaryRgbDimLevel(out byte redDimLevel, out byte greenDimLevel, out byte blueDimLevel)
    {
        redDimLevel = temporaryRedDimLevel.L;
        greenDimLevel = temporaryGreenDimLevel.L;
        blueDimLevel = temporaryBlueDimLevel.L;
    }

    /// <summary>
    /// Only red, green and blue go back to 255, which is enough to suppress RGBW output. The white
    /// level keeps its value.
    /// </summary>
    internal void ResetTemporaryRgbDimLevel()
    {
        temporaryRedDimLevel.L = 255;
        temporaryGreenDimLevel.L = 255;
        temporaryBlueDimLevel.L = 255;
    }

    internal void GetTemporaryColorTemperature(out uint kelvin)
    {
        kelvin = temporaryColorTemperature.L;
    }

    /// <summary>
    /// Stores the current temporary color into scene `scene`. The scene must be 0 to 15, since each
    /// list holds 16 entries. It returns false, storing nothing, when the temporary type is neither
    /// 1 nor 3.
    /// </summary>
    internal bool StoreSceneColor(byte scene)
    {
        if (temporaryColorType.L == 1)
        {
            colorTemperatureSceneValues[scene]?.L(temporaryColorTemperature.L, DH.YH.S);
            // Resetting the type to 255 means a second call returns false until a new color is
            // selected.
            temporaryColorType.L = 255;

            return true;
        }

        if (temporaryColorType.L == 3)
        {
            rgbwSceneValues[scene]?.L(RgbwToUInt(temporaryRedDimLevel.L, temporaryGreenDimLevel.L, temporaryBlueDimLevel.L, temporaryWhiteDimLevel.L), DH.YH.S);
            temporaryColorType.L = 255;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Writes the scene's empty value: 65535 for temperature or 4294967295 for RGBW. These are the
    /// same values the scenes start with and are reset to.
    /// </summary>
    internal void RemoveSceneColor(byte scene)
    {
        if (temporaryColorType.L == 1)
        {
            colorTemperatureSceneValues[scene]?.L(65535, DH.YH.S);
            temporaryColorType.L = 255;
        }

        // After the first branch has set the type to 255, this branch is skipped, so at most one
        // scene list changes per call.
        if (temporaryColorType.L == 3)
        {
            rgbwSceneValues[scene]?.L(4294967295, DH.YH.S);
            temporaryColorType.L = 255;
        }
    }

    /// <summary>
    /// Builds the limit as high byte times 256 plus low byte. Example: dhi 0x01 and dli 0x90 give
    /// 256 + 144 = 400, written to the limit chosen by colorValueType.
    /// </summary>
    private void StoreColorTemperatureLimit(byte dli, byte dhi, byte colorValueType)
    {
        switch ((GG.FG)colorValueType)
        {
            case GG.FG.P:
                colorTemperatureCoolest.L((uint)(dhi << 8) + dli, DH.YH.S);
                break;

            case GG.FG.K:
                colorTemperatureWarmest.L((uint)(dhi << 8) + dli, DH.YH.S);
                break;

            case GG.FG.W:
                colorTemperaturePhysicalCoolest.L((uint)(dhi << 8) + dli, DH.YH.S);
                break;

            case GG.FG.S:
                colorTemperaturePhysicalWarmest.L((uint)(dhi << 8) + dli, DH.YH.S);

                break;
            // Unknown colorValueType values write nothing.
            default:

                break;
        }
    }

    /// <summary>
    /// With qj.qe at GWP.HWP.P, UpdateOutput matches no case and sends nothing. All properties in
    /// qj.pt are also moved to mode DH.YH.K.
    /// </summary>
    private void InitNoColorMode()
    {
        qj.qe = GWP.HWP.P;

        SetPropertiesMode(DH.YH.K);
    }

    private void HandleIgnoredCommand()
    {
    }

    private void HandleOtherIgnoredCommand()
    {
    }

    /// <summary>
    /// Only the temperature (K) and RGBW (W) modes produce output. Any other qj.qe value leaves
    /// this method without a call.
    /// </summary>
    private void UpdateOutput(long timestampInMicros)
    {
        switch (qj.qe)
        {
            case GWP.HWP.K:
            {
                var startTimeInMicros = qj.zg();
                GetTemporaryColorTemperature(out uint kelvin);
                // A temporary temperature of 65535 means none has been selected, so no output is
                // sent.
                if (kelvin != 65535)
                {
                    // The arc byte in qj.pc.L becomes a percentage under the current dimming curve
                    // and is divided by 100. For example, 50 percent becomes 0.5 brightness, sent
                    // with the converted temperature.
                    qj.pw.P(timestampInMicros, startTimeInMicros, ConvertArcByteToPercent(qj.CurrentDimmingCurve,
                        qj.pc.L) / 100.0, MirekToKelvin(kelvin));
                }

                break;
            }

            case GWP.HWP.W:
            {
                var startTimeInMicros = qj.zg();
                GetTemporaryRgbDimLevel(out byte redDimLevel, out byte greenDimLevel, out byte blueDimLevel);
                // All three channels must hold a real level. A single 255 in any of them skips the
                // output.
                if (redDimLevel != 255 && greenDimLevel != 255 && blueDimLevel != 255)
                {
                    // Levels are scaled by 254, so 254 gives 1.0 and 127 gives 0.5.
                    var redNormalized = redDimLevel / 254.0;
                    var greenNormalized = greenDimLevel / 254.0;
                    var blueNormalized = blueDimLevel / 254.0;
                    // In interpretation mode 1, white lifts each channel toward 1.0. Example: red
                    // 0.5 with white 127 (0.5) gives 0.5 × 0.5 + 0.5 = 0.75.
                    if (colorRgbwInterpretationMode.L == 1 && temporaryWhiteDimLevel.L != 255)
                    {
                        var whiteNormalized = temporaryWhiteDimLevel.L / 254.0;
                        var nonWhiteLevel = 1.0 - whiteNormalized;
                        redNormalized = redNormalized * nonWhiteLevel + whiteNormalized;
                        greenNormalized = greenNormalized * nonWhiteLevel + whiteNormalized;
                        blueNormalized = blueNormalized * nonWhiteLevel + whiteNormalized;
                    }
                    qj.pw.S(timestampInMicros, startTimeInMicros, redNormalized, greenNormalized, blueNormalized);
                }
                break;
            }
        }
    }

    /// <summary>
    /// The Count == 0 guard makes a repeated call add nothing while the list is populated.
    /// </summary>
    private void CreateRgbwScenes()
    {
        if (rgbwSceneValues.Count == 0)
        {
            for (int i = 0; i < 16; i++)
            {
                // Each scene gets id PropIdDt8ColorRgbwSceneX plus its index and a "scene" entry
                // holding that index. It starts in mode DH.YH.J with the value 4294967295.
                rgbwSceneValues.Add(new ZCP(qj.Properties, PropIdDt8ColorRgbwSceneX + i, DH.YH.J, TBP.EBP.IP, TBP.EBP.P,
                    4294967295, 0, 4294967295, DH.TH.W, 0, false, new Dictionary<string, object>() { ["scene"] = (byte)i }));
            }
        }
    }

    /// <summary>
    /// First moves every property in qj.pt to DH.YH.S, then rewrites only scenes still in mode
    /// DH.YH.J with the empty value in mode DH.YH.K.
    /// </summary>
    private void ResetRgbwScenes()
    {
        SetPropertiesMode(DH.YH.S);

        foreach (ZCP sceneProperty in rgbwSceneValues)
        {
            if (((DH)sceneProperty).L == DH.YH.J)
            {
                sceneProperty.L(4294967295, DH.YH.K);
            }
        }
    }

    /// <summary>
    /// Same pattern as CreateRgbwScenes. The 16 temperature scenes start at 65535 and use their own
    /// sequence types.
    /// </summary>
    private void CreateColorTemperatureScenes()
    {
        if (colorTemperatureSceneValues.Count == 0)
        {
            for (int i = 0; i < 16; i++)
            {
                colorTemperatureSceneValues.Add(new ZCP(qj.Properties, PropIdDt8ColorTcSceneX + i, DH.YH.J, TBP.EBP.XP, TBP.EBP.FP,
                    65535, 1, 65535, DH.TH.W, 0, false, new Dictionary<string, object>() { ["scene"] = (byte)i }));
            }
        }
    }

    /// <summary>
    /// Sets the DH mode of every entry in qj.pt. It is used both to enable properties (DH.YH.S) and
    /// for the no-color mode (DH.YH.K).
    /// </summary>
    private void SetPropertiesMode(DH.YH mode)
    {
        foreach (CG g in qj.pt)
        {
            ((DH)g).L = mode;
        }
    }

    /// <summary>
    /// Same steps as ResetRgbwScenes, with 65535 as the empty temperature value.
    /// </summary>
    private void ResetColorTemperatureScenes()
    {
        SetPropertiesMode(DH.YH.S);

        foreach (ZCP sceneProperty in colorTemperatureSceneValues)
        {
            if (((DH)sceneProperty).L == DH.YH.J)
            {
                sceneProperty.L(65535, DH.YH.K);
            }
        }
    }

    private void SelectRgbw()
    {
        SetTemporaryColorType(CCP.BNP);
    }

    private void SelectPrimaryN()
    {
        SetTemporaryColorType(CCP.ANP);
    }

    /// <summary>
    /// The temporary temperature is built from the SP and VP command bytes by DaliGeneric.P and is
    /// always stored. colorTemperature is only updated when that result is not 65535.
    /// </summary>
    private void SelectColorTemperature()
    {
        SetTemporaryColorType(CCP.ONP);
        temporaryColorTemperature.L = DaliGeneric.P(((DWP)qj).SP, ((DWP)qj).VP);
        if (temporaryColorTemperature.L != 65535)
        {
            colorTemperature.L(temporaryColorTemperature.L, DH.YH.S);
        }
    }

    /// <summary>
    /// Only the temporary color type changes to CCP.PNP. No coordinate value is stored by this
    /// method or by SetTemporaryXCoordinate.
    /// </summary>
    private void SetTemporaryYCoordinate()
    {
        SetTemporaryColorType(CCP.PNP);
    }

    private void SetTemporaryXCoordinate()
    {
        SetTemporaryColorType(CCP.PNP);
    }

    /// <summary>
    /// Stores the CCP value as a byte, so later comparisons against 1 and 3 see the enum's numeric
    /// value.
    /// </summary>
    private void SetTemporaryColorType(CCP state)
    {
        temporaryColorType.L = (byte)state;
    }
}
