/*
 * Models one DALI control gear unit as a device. Its settings, levels, status and scenes are typed
 * properties, each tied to the command sequences that read or write it on the line. Bus traffic
 * enters through ExecuteInterpretation, which routes DAPC, generic and special commands to private
 * BusCmd handlers. Those handlers update the properties and, for queries, put a reply frame in
 * devices.SendResponseFrame, which is cleared again for any unit that is not a simulator device.
 * Every level change ends in SetVarTargetLevel: it clamps the target into min..max, picks a fade
 * duration from _fadeTimeCalcType and hands the fade to ChannelFader, with colour taken from the
 * Dt8 extension when present. Device-type extensions live in a dictionary keyed by type, an
 * EnableDeviceType command opens them to the next frame's extended commands, and PeriodicUpdate
 * must be called repeatedly to advance the fader and the identify flashing.
 */
using System.Collections.Generic;
using Torverex.Base.Utils;
using Torverex.Dali.Engine.Commands;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;

namespace Torverex.Dali.Engine
{
    /// <summary>
    /// Ballast model built on DaliRealDevice and constructed with protocol type Dali20. Many
    /// members it uses, such as Properties, VarDtr0, VarDtr1, the search and random address values
    /// and the status property, come from that base class.
    /// </summary>
    internal class DaliRealBallast : DaliRealDevice
    {
        // JEEC spec. 9.2.2, Fading time table 1 (X) - 50..2500ms
        public const int SteppingTimeInMs = 200;
        /// <summary>
        /// Full on-off period of identify flashing in milliseconds. PeriodicUpdate schedules each
        /// toggle half of it, 500 ms, after the previous one.
        /// </summary>
        public static readonly int IdentifyIntervalMs = 1000;  // 1s

        /// <summary>
        /// Holds one extension per device type, filled by CreateAndAddBallastExtension with Dt6 and
        /// Dt8 entries. EnableDeviceType, QueryDeviceType, GetExistingDt8Extension, the
        /// extended-command case, OnPropertyChanged and ResetValues all read it, so an extension
        /// must be added here before any of them can reach it.
        /// </summary>
        private readonly Dictionary<DaliRealBallastDeviceType, DaliRealBallastExtension> _ballastExtensions = new Dictionary<DaliRealBallastDeviceType, DaliRealBallastExtension>();
        /// <summary>
        /// Requested level. Its write sequence is Std1SetArcValue and it has no read sequence, so
        /// its value is set locally by UpdateTargetLevelPropConsiderMinMax and, after a level
        /// read-back in OnPropertyChanged, copied from PropObjActualLevel.
        /// </summary>
        internal readonly DaliByteProperty PropObjTargetLevel;
        /// <summary>
        /// Level read from the device with Std1GetArcValue. A change event for it is handled in
        /// OnPropertyChanged, which copies the value into the current, last active and target
        /// level.
        /// </summary>
        internal readonly DaliByteProperty PropObjActualLevel;
        /// <summary>
        /// Level as modelled locally, with neither a read nor a write sequence. On a simulator
        /// device it is the value that QueryActualLevel answers with, and DAPC-free recalls and off
        /// set it directly.
        /// </summary>
        internal readonly DaliByteProperty PropObjCurrentLevel;
        /// <summary>
        /// The level that GoToLastActiveLevel returns to. In this class only the VarLastActiveLevel
        /// setter writes it, and that setter refuses 0 and 255.
        /// </summary>
        internal readonly DaliByteProperty PropObjLastActiveLevel;
        internal readonly DaliByteProperty PropObjMinLevel;
        internal readonly DaliByteProperty PropObjMaxLevel;
        /// <summary>
        /// Level written and read with the system failure level sequences. It accepts 0..255, one
        /// more than the other levels.
        /// </summary>
        internal readonly DaliByteProperty PropObjSystemFailureLevel;
        internal readonly DaliByteProperty PropObjPowerOnLevel;
        /// <summary>
        /// Standard fade time index 0..15. CalculatedFadeTimeInMs converts it to milliseconds and
        /// uses the extended fade time only when this index is 0.
        /// </summary>
        internal readonly DaliByteProperty PropObjFadeTime;
        internal readonly DaliByteProperty PropObjFadeRate;
        /// <summary>
        /// Packed extended fade time, with the base in the low nibble and the multiplier in bits
        /// 4..6. VarExtendedFadeTimeBase and VarExtendedFadeTimeMultiplier decode and encode it.
        /// </summary>
        internal readonly DaliByteProperty PropObjExtendedFadeTime;
        /// <summary>
        /// Error byte derived in OnPropertyChanged from a status read. It has no sequences of its
        /// own, and within this class only that handler writes it.
        /// </summary>
        internal readonly DaliByteProperty PropObjStatusError;
        /// <summary>
        /// Colour temperature range in Kelvin, defaulting to 2000 and 20000 and limited to that
        /// span. Neither end has a sequence here.
        /// </summary>
        internal readonly DaliUIntProperty PropObjTemperatureKelvinMin;
        internal readonly DaliUIntProperty PropObjTemperatureKelvinMax;
        /// <summary>
        /// Colour type number 0..8, held locally without sequences.
        /// </summary>
        internal readonly DaliByteProperty PropObjBallastColorType;
        /// <summary>
        /// Power figure recomputed by SetLuminanceAndElectricPowerLevelCurrent on each
        /// SetVarTargetLevel call, interpolated between PropObjElectricPowerMin and
        /// PropObjElectricPowerMax by level percent.
        /// </summary>
        internal readonly DaliDoubleProperty PropObjElectricPowerCurrent;
        internal readonly DaliDoubleProperty PropObjElectricPowerLightOff;
        internal readonly DaliDoubleProperty PropObjElectricPowerMin;
        internal readonly DaliDoubleProperty PropObjElectricPowerMax;
        /// <summary>
        /// Requested level as a percent on the current dimming curve, written together with the
        /// power figure.
        /// </summary>
        internal readonly DaliDoubleProperty PropObjLuminancePercentCurrent;
        /// <summary>
        /// Sixteen scene levels indexed by scene number. The scene handlers, the scene queries and
        /// GetCurrentSceneValue rely on index equal to scene number and check the number against
        /// Count or 16.
        /// </summary>
        internal readonly List<DaliByteProperty> PropObjScenes;
        /// <summary>
        /// Operating mode, light source type and manufacturer specific mode have no sequences.
        /// Their queries answer the cached value, and only for devices whose version number is
        /// above 1.
        /// </summary>
        internal readonly DaliByteProperty PropObjOperatingMode;
        internal readonly DaliByteProperty PropObjLightSourceType;
        internal readonly DaliByteProperty PropObjManufacturerSpecificMode;
        /// <summary>
        /// Fader owned by this ballast that turns level, colour temperature or RGB targets into
        /// changes over time. PeriodicUpdate and OnInitializedByConfig advance it.
        /// </summary>
        internal readonly DaliChannelFader ChannelFader;
        /// <summary>
        /// Device type opened by a preceding EnableDeviceType. Extended commands are routed to the
        /// extension of this type, and ResetEnabledDeviceType clears it from outside the command
        /// cycle.
        /// </summary>
        protected DaliRealBallastDeviceType _currentEnabledDeviceType = DaliRealBallastDeviceType.None;
        /// <summary>
        /// Clock value in HighResolutionCounter microseconds after which the next identify toggle
        /// is due. A value of 0 makes the next PeriodicUpdate toggle at once.
        /// </summary>
        private long _nextChangeIdentifyFlashStateMicros;
        /// <summary>
        /// Whether the last identify toggle switched the lamp on. The first toggle after a reset
        /// turns it true.
        /// </summary>
        private bool _identifyFlashOnOffState;
        /// <summary>
        /// True while identify has zeroed the fade time and the saved value still has to be written
        /// back when identify ends.
        /// </summary>
        private bool _fadeRateForIdentifyChanged;
        /// <summary>
        /// Values saved by OnIsIdentifyChange(true) and written back by OnIsIdentifyChange(false).
        /// The level is always restored, the fade time only if _fadeRateForIdentifyChanged was set.
        /// </summary>
        private byte _arcValueBeforeStartIdentify;
        private byte _fadeTimeValueBeforeStartIdentify;
        /// <summary>
        /// Mirror of the last value given to VarIsFadeRunning. OnPropertyChanged reads it to decide
        /// whether an actual-level read-back may override the fader.
        /// </summary>
        private bool _isFadeRunning;
        /// <summary>
        /// Selects how GetCurrentFadeDurationInMs derives a duration. It stays ByFadeTime except
        /// inside the Up, Down and step handlers, which switch it for one SetVarTargetLevel call.
        /// UpdateCurrentLevelPropConsiderMinMax also reads it, so it updates the last active level
        /// only during such a step.
        /// </summary>
        private FadeTimeCalcType _fadeTimeCalcType;
        /// <summary>
        /// Chooses the branch in SetVarTargetLevel, BusCmdGoToScene and GetCurrentSceneValue. The
        /// colour types take effect only through an existing Dt8 extension.
        /// </summary>
        internal ColorType CurrentColorType;

        /// <summary>
        /// Builds every property of the ballast into the shared Properties collection. In each
        /// property constructor call, the two sequence types give the write and read command
        /// sequences. The three numbers after them act as default, lower and upper limit, as the
        /// comments on the last active and system failure levels show.
        /// </summary>
        public DaliRealBallast(byte shortAddress, uint randomAddress, System.Guid lineId, DaliDeviceState state, bool isCollisionDetected, bool isSimulatorDevice, DaliDeviceType deviceType)
            : base(DaliProtocolType.Dali20, shortAddress, randomAddress, lineId, state, isCollisionDetected, isSimulatorDevice,         deviceType)
        {
            // Normal fades use the configured fade time. Only the step handlers switch this mode,
            // and only for a single call.
            _fadeTimeCalcType = FadeTimeCalcType.ByFadeTime;
            _isFadeRunning = false;
            CurrentColorType = ColorType.Intensity;
            // The fader takes this ballast as its owner. It must exist before any call to
            // SetVarTargetLevel or PeriodicUpdate.
            ChannelFader = new DaliChannelFader(this);

            // A random address of 0 is treated as unaddressed, so device type settings are
            // reloaded just as for an online device.
            ReloadDeviceTypeSettings = state == DaliDeviceState.Online || (randomAddress == 0);      // with randomAddress==0 is defined from WG for Drs, but means effectively unaddressed!
            // Zero lets the first identify toggle happen on the first PeriodicUpdate after
            // identify starts.
            _nextChangeIdentifyFlashStateMicros = 0;
            _identifyFlashOnOffState = false;

            // device specific properties, which are not predefined in base class

            // redefine specific properties in base class with device specific command sequence type
            PropObjRandomAddress.GetterDaliCommandSequenceType = DaliCommandSequenceFactory.DaliCommandSequenceType.Std1GetRandomAddress;
            PropObjRandomAddress.Priority = DaliBaseProperty.UpdatePriority.Lowest;             // D4i requirement, where at first shut down devices are readout for autoaddressing
            // The version number read with this sequence decides SupportsSecondDaliEdition, and so
            // which queries a simulator answers.
            PropObjVersionNo.GetterDaliCommandSequenceType = DaliCommandSequenceFactory.DaliCommandSequenceType.Std1GetVersionNo;

            // Sixteen group bits in a uint limited to 0..0xFFFF, written with Std1SetGroup and
            // read with Std1GetGroup. Bit n stands for group n.
            PropObjMemberOfGroups = new DaliUIntProperty(
                Properties,
                DaliDevicePropertyIds.PropIdMemberOfGroups,
                DaliBaseProperty.ValueState.Initial,
                DaliCommandSequenceFactory.DaliCommandSequenceType.Std1SetGroup,
                DaliCommandSequenceFactory.DaliCommandSequenceType.Std1GetGroup,
                0,
                0,
                0xFFFF,
                DaliBaseProperty.UpdatePriority.Highest,
                // highest priority, because Drs4i D4i initialisation is by random address and it has always to be queried
                0,
                true,
                0xFF,
                null);

            // Write-only target level in 0..254. Std1SetArcValue sends it and no sequence reads it
            // back.
            PropObjTargetLevel = new DaliByteProperty(
                Properties,
                DaliDevicePropertyIds.PropIdTargetLevel,
                DaliBaseProperty.ValueState.Initial,
                DaliCommandSequenceFactory.DaliCommandSequenceType.Std1SetArcValue,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                0,
                0,
                254,
                DaliBaseProperty.UpdatePriority.Lowest,
                0,
                true,
                0xFF,
                null);

            // Read-only actual level in 0..254, fetched with Std1GetArcValue at Low priority.
            PropObjActualLevel = new DaliByteProperty(
                Properties,
                DaliDevicePropertyIds.PropIdActualLevel,
                DaliBaseProperty.ValueState.Initial,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.Std1GetArcValue,
                0,
                0,
                254,
                DaliBaseProperty.UpdatePriority.Low,
                0,
                false,
                0xFF,
                null);

            // No sequences and priority None, so this level exists only in the model.
            PropObjCurrentLevel = new DaliByteProperty(
                Properties,
                DaliDevicePropertyIds.PropIdCurrentLevel,
                DaliBaseProperty.ValueState.Initial,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                0,
                0,
                254,
                DaliBaseProperty.UpdatePriority.None,
                0,
                false,
                0xFF,
                null);

            // The default is 0xFE, and valid last active levels are 1..254.
            PropObjLastActiveLevel = new DaliByteProperty(
                Properties,
                DaliDevicePropertyIds.PropIdLastActiveLevel,
                DaliBaseProperty.ValueState.Initial,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                0xFE, // get by contructor, attention valid values are 1...254, not 0xFF!
                0x01,
                0xFE,
                DaliBaseProperty.UpdatePriority.None,
                0,
                false,
                0xFF,
                null);

            // Starts as WaitForConfirmation rather than Initial. The minimum is written with
            // Std1SetMinLevel and read back with Std1GetMinLevel.
            PropObjMinLevel = new DaliByteProperty(
                Properties,
                DaliDevicePropertyIds.PropIdMinLevel,
                DaliBaseProperty.ValueState.WaitForConfirmation,
                DaliCommandSequenceFactory.DaliCommandSequenceType.Std1SetMinLevel,
                DaliCommandSequenceFactory.DaliCommandSequenceType.Std1GetMinLevel,
                0,
                0,
                254,
                DaliBaseProperty.UpdatePriority.Lowest,
                0,
                true,
                0xFF,
                null);

            // Same pattern as the minimum level, with range 0..254 and the max level sequences.
            PropObjMaxLevel = new DaliByteProperty(
                Properties,
                DaliDevicePropertyIds.PropIdMaxLevel,
                DaliBaseProperty.ValueState.WaitForConfirmation,
                DaliCommandSequenceFactory.DaliCommandSequenceType.Std1SetMaxLevel,
                DaliCommandSequenceFactory.DaliCommandSequenceType.Std1GetMaxLevel,
                0,
                0,
                254,
                DaliBaseProperty.UpdatePriority.Lowest,
                0,
                true,
                0xFF,
                null);

            // The upper limit is 255, not 254, so 0xFF can be stored as a level value.
            PropObjSystemFailureLevel = new DaliByteProperty(
                Properties,
                DaliDevicePropertyIds.PropIdSystemFailureLevel,
                InitStateByReadingFlag(),
                DaliCommandSequenceFactory.DaliCommandSequenceType.Std1SetSystemFailureLevel,
                DaliCommandSequenceFactory.DaliCommandSequenceType.Std1GetSystemFailureLevel,
                0,
                0,
                255,
                DaliBaseProperty.UpdatePriority.Lowest,
                0,
                true,
                0xFF,
                null);

            // The initial state comes from InitStateByReadingFlag, as for the system failure
            // level, status, status error, scenes and extended fade time. The range is 0..255.
            PropObjPowerOnLevel = new DaliByteProperty(
                Properties,
                DaliDevicePropertyIds.PropIdPowerOnLevel,
                InitStateByReadingFlag(),
                DaliCommandSequenceFactory.DaliCommandSequenceType.Std1SetPowerOnLevel,
                DaliCommandSequenceFactory.DaliCommandSequenceType.Std1GetPowerOnLevel,
                0,
                0,
                255,
                DaliBaseProperty.UpdatePriority.Lowest,
                0,
                true,
                0xFF,
                null);

            // Fade time index limited to 0..15, matching the cap applied by the VarFadeTime
            // setter.
            PropObjFadeTime = new DaliByteProperty(
                Properties,
                DaliDevicePropertyIds.PropIdFadeTime,
                DaliBaseProperty.ValueState.WaitForConfirmation,
                DaliCommandSequenceFactory.DaliCommandSequenceType.Std1SetFadeTime,
                DaliCommandSequenceFactory.DaliCommandSequenceType.Std1GetFadeTime,
                0,
                0,
                15,
                DaliBaseProperty.UpdatePriority.Lowest,
                0,
                true,
                0xFF,
                null);

            // Fade rate 0..15 by range, though the VarFadeRate setter never stores 0.
            PropObjFadeRate = new DaliByteProperty(
                Properties,
                DaliDevicePropertyIds.PropIdFadeRate,
                DaliBaseProperty.ValueState.WaitForConfirmation,
                DaliCommandSequenceFactory.DaliCommandSequenceType.Std1SetFadeRate,
                DaliCommandSequenceFactory.DaliCommandSequenceType.Std1GetFadeRate,
                0,
                0,
                15,
                DaliBaseProperty.UpdatePriority.Lowest,
                0,
                true,
                0xFF,
                null);

            // Local colour type value with no sequences, limited to 0..8.
            PropObjBallastColorType = new DaliByteProperty(
                Properties,
                DaliDevicePropertyIds.PropIdBallastColorType,
                DaliBaseProperty.ValueState.Initial,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                0,
                0,
                8,  // highest value from Dt8 ColorType enum
                DaliBaseProperty.UpdatePriority.Lowest,
                0,
                false,
                0xFF,
                null);

            // Assigns the inherited status property a read-only instance fetched by Std1GetStatus.
            // The Var status accessors below each read one bit of its value.
            PropObjStatus = new DaliByteProperty(
                Properties,
                DaliDevicePropertyIds.PropIdStatus,
                InitStateByReadingFlag(),
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.Std1GetStatus,
                0,
                0,
                0xFF,
                DaliBaseProperty.UpdatePriority.Lowest,
                0,
                false,
                0xFF,
                null)
            {
                DoReadInOfflineMode = true
            }; // status is only property with default value, where for offline devices a current read is done !!

            // Percent of full output, 0..100, computed locally without sequences.
            PropObjLuminancePercentCurrent = new DaliDoubleProperty(
                Properties,
                DaliDevicePropertyIds.PropIdLuminancePercentCurrent,
                DaliBaseProperty.ValueState.Initial,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                0, 0, 100,
                DaliBaseProperty.UpdatePriority.None,
                0,
                true,
                0xFF,
                null);

            // Current electrical power, computed locally with no upper bound.
            PropObjElectricPowerCurrent = new DaliDoubleProperty(
                Properties,
                DaliDevicePropertyIds.PropIdElectricPowerCurrent,
                DaliBaseProperty.ValueState.Initial,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                0, 0, double.MaxValue,
                DaliBaseProperty.UpdatePriority.None,
                0,
                true,
                0xFF,
                null);

            // The defaults 5, 10 and 20 for light-off, minimum and maximum power give the
            // interpolation in SetLuminanceAndElectricPowerLevelCurrent a non-empty span before
            // any configuration.
            PropObjElectricPowerLightOff = new DaliDoubleProperty(
            
                Properties,
                DaliDevicePropertyIds.PropIdElectricPowerLightOff,
                DaliBaseProperty.ValueState.Initial,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                5, 0, double.MaxValue,
                DaliBaseProperty.UpdatePriority.None,
                0,
                false,
                0xFF,
                null);

            PropObjElectricPowerMin = new DaliDoubleProperty(
                Properties,
                DaliDevicePropertyIds.PropIdElectricPowerMin,
                DaliBaseProperty.ValueState.Initial,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                10, 0, double.MaxValue,
                DaliBaseProperty.UpdatePriority.None,
                0,
                false,
                0xFF,
                null);

            PropObjElectricPowerMax = new DaliDoubleProperty(
                Properties,
                DaliDevicePropertyIds.PropIdElectricPowerMax,
                DaliBaseProperty.ValueState.Initial,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                20, 0, double.MaxValue,
                DaliBaseProperty.UpdatePriority.None,
                0,
                false,
                0xFF,
                null);

            // Error byte with its initial state from InitStateByReadingFlag but no sequences.
            PropObjStatusError = new DaliByteProperty(
            
                Properties,
                DaliDevicePropertyIds.PropIdStatusError,
                InitStateByReadingFlag(),
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                0,
                0,
                0xFF,
                DaliBaseProperty.UpdatePriority.None,
                0,
                true,
                0xFF,
                null);

            // Each scene gets its own property id, PropIdSceneX plus the scene number, and carries
            // the scene number as an additional value under AdditionalPropertyNameSceneNo. Scenes
            // are written with Std1SetSceneLevel and have no read sequence.
            PropObjScenes = new List<DaliByteProperty>();
            // There are 16 scene slots, and 0xFF marks "not in scene".
            for (var iScene = 0; iScene < 16; iScene++)
                PropObjScenes.Add(new DaliByteProperty(
                    Properties,
                    DaliDevicePropertyIds.PropIdSceneX + iScene,
                    InitStateByReadingFlag(),
                    DaliCommandSequenceFactory.DaliCommandSequenceType.Std1SetSceneLevel,
                    DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                    0xFF,
                    0,
                    0xFF,
                    DaliBaseProperty.UpdatePriority.Lowest,
                    0,
                    false,
                    0xFF,
                    new Dictionary<string, object>
                    {
                        { DaliBaseProperty.AdditionalPropertyNameSceneNo, (byte) iScene }
                    }));

            // Extended fade time as one raw byte, with second-edition write and read sequences.
            PropObjExtendedFadeTime = new DaliByteProperty(
                Properties,
                DaliDevicePropertyIds.PropIdExtendedFadeTime,
                InitStateByReadingFlag(),
                DaliCommandSequenceFactory.DaliCommandSequenceType.Std2SetExtendedFadeTime, // replaced with Std1SetFadeTimeAndRate, if Dali1.2
                DaliCommandSequenceFactory.DaliCommandSequenceType.Std2GetExtendedFadeTime,
                0,
                0,
                0xFF,
                DaliBaseProperty.UpdatePriority.Lowest,
                0,
                false,
                0xFF,
                null);

            // Operating mode has no read sequence here. VarOperatingMode changes it locally and
            // QueryOperatingMode answers it.
            PropObjOperatingMode = new DaliByteProperty(
            
                Properties,
                DaliDevicePropertyIds.PropIdOperatingMode,
                DaliBaseProperty.ValueState.Initial,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,  // command not supported in Dali1.1
                0,
                0,
                0xFF,
                DaliBaseProperty.UpdatePriority.None,
                0,
                false,
                0xFF,
                null);

            // Light source type, kept locally and answered by QueryLightSourceType.
            PropObjLightSourceType = new DaliByteProperty(
            
                Properties,
                DaliDevicePropertyIds.PropIdLightSourceType,
                DaliBaseProperty.ValueState.Initial,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,   // command not supported in Dali1.1
                0,
                0,
                0xFF,
                DaliBaseProperty.UpdatePriority.None,
                0,
                false,
                0xFF,
                null);

            // Manufacturer specific mode, kept locally and answered by
            // QueryManufacturerSpecificMode.
            PropObjManufacturerSpecificMode = new DaliByteProperty(
            
                Properties,
                DaliDevicePropertyIds.PropIdManufacturerSpecificMode,
                DaliBaseProperty.ValueState.Initial,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,   // command not supported in Dali1.1 --> not initialized
                0,
                0,
                0xFF,
                DaliBaseProperty.UpdatePriority.None,
                0,
                false,
                0xFF,
                null);
            
            // These are byte positions of the identification fields inside memory bank cells.
            PropObjGtin.CellIndex = 0x03;
            // The GTIN spans six cells, 0x03..0x08, so the firmware major number follows directly
            // at 0x09.
            PropObjGtin.CellCount = 6;
            PropObjFirmwareMajor.CellIndex = 0x09;
            PropObjFirmwareMajor.CellCount = 1;
            PropObjFirmwareMinor.CellIndex = 0x0A;
            PropObjFirmwareMinor.CellCount = 1;
            PropObjId.CellIndex = 0x0B;
            // The id spans four cells, 0x0B..0x0E, right after the minor firmware number at 0x0A.
            PropObjId.CellCount = 4;

            // The minimum colour temperature defaults to the lower limit of 2000 K.
            PropObjTemperatureKelvinMin = new DaliUIntProperty(
                Properties,
                DaliDevicePropertyIds.PropIdTemperatureKelvinMin,
                DaliBaseProperty.ValueState.Initial,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                2000,
                2000,
                20000,
                DaliBaseProperty.UpdatePriority.None,
                0,
                false,
                0xFF,
                null);

            // The maximum colour temperature defaults to the upper limit of 20000 K.
            PropObjTemperatureKelvinMax = new DaliUIntProperty(
                Properties,
                DaliDevicePropertyIds.PropIdTemperatureKelvinMax,
                DaliBaseProperty.ValueState.Initial,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                DaliCommandSequenceFactory.DaliCommandSequenceType.None,
                20000,
                2000,
                20000,
                DaliBaseProperty.UpdatePriority.None,
                0,
                false,
                0xFF,
                null);
        }
        #region Properties

        /// <summary>
        /// Group mask property, created in the constructor. Bit n is group n.
        /// </summary>
        public DaliUIntProperty PropObjMemberOfGroups { get; protected set; } // command4, group register

        public DaliByteProperty PropObjDeviceExtensionType { get; protected set; } // command8, stack register

        /// <summary>
        /// Fade duration in milliseconds for ByFadeTime mode. GetCurrentFadeDurationInMs reads it
        /// on each new fade, so a changed fade time applies from the next level request.
        /// </summary>
        public uint CalculatedFadeTimeInMs
        {
            get
            {
                // The extended fade time is used only when the standard fade time is 0 and an
                // extended value is set. The result is (base + 1) times the unit selected by the
                // multiplier, so 0x23 yields 4 × 1 s = 4000.
                if (PropObjFadeTime.Value == 0 && PropObjExtendedFadeTime.Value > 0)
                    return (uint)((VarExtendedFadeTimeBase + 1) * DaliGeneric.DaliExtendedFadeTimeUnitsInMs[VarExtendedFadeTimeMultiplier]);
                // Standard table lookup by fade time index. It is also taken when both the fade
                // time and the extended fade time are 0.
                return DaliCommand.GetStdFadeTimeInMs(PropObjFadeTime.Value);
            }
        }

        #endregion
        #region VarProperties

        /// <summary>
        /// Group mask seen through its uint value. The setter stores it locally as Confirmed.
        /// </summary>
        protected uint VarGearGroups
        {
            get { return PropObjMemberOfGroups.Value; }
            set
            {
                PropObjMemberOfGroups.SetValue(value, DaliBaseProperty.ValueState.Confirmed);	// sending in ToBell not supported yet
            }
        }

        /// <summary>
        /// Read-only view. All writes go through SetVarTargetLevel or
        /// UpdateTargetLevelPropConsiderMinMax.
        /// </summary>
        protected byte VarTargetLevel
        {
            get { return PropObjTargetLevel.Value; }
        }

        /// <summary>
        /// in dt8 extension last active colour is managed separately
        /// </summary>
        protected byte VarLastActiveLevel
        {
            get
            {
                return PropObjLastActiveLevel.Value;
            }
            set
            {
                // Only 1..254 are kept. Off (0) and 255 never replace the last active level.
                if (value > 0 && value < 255)
                    PropObjLastActiveLevel.SetValue(value, DaliBaseProperty.ValueState.Confirmed);	// sending in ToBell not supported yet
            }
        }

        /// <summary>
        /// The power-on, system failure, min and max level wrappers store the new value as
        /// Confirmed, with no check of their own.
        /// </summary>
        protected byte VarPowerOnLevel
        {
            get { return PropObjPowerOnLevel.Value; }
            set
            {
                PropObjPowerOnLevel.SetValue(value, DaliBaseProperty.ValueState.Confirmed);	// sending in ToBell not supported yet
            }
        }

        protected byte VarSystemFailureLevel
        {
            get { return PropObjSystemFailureLevel.Value; }
            set
            {
                PropObjSystemFailureLevel.SetValue(value, DaliBaseProperty.ValueState.Confirmed);	// sending in ToBell not supported yet
            }
        }

        protected byte VarMinLevel
        {
            get { return PropObjMinLevel.Value; }

            set
            {
                PropObjMinLevel.SetValue(value, DaliBaseProperty.ValueState.Confirmed);	// sending in ToBell not supported yet
            }
        }

        protected byte VarMaxLevel
        {
            get { return PropObjMaxLevel.Value; }

            set
            {
                PropObjMaxLevel.SetValue(value, DaliBaseProperty.ValueState.Confirmed);	// sending in ToBell not supported yet
            }
        }

        /// <summary>
        /// Reads return the stored rate, and the setter keeps it in 1..15.
        /// </summary>
        protected byte VarFadeRate
        {
            get
            {
                return PropObjFadeRate.Value;
            }
            set
            {
                // Fade rate 0 is stored as 1, and anything above 15 as 15. For example, 0 gives 1,
                // 7 stays 7, and 20 gives 15.
                PropObjFadeRate.SetValue((byte) (value <= 15 ? (value == 0 ? 1 : value) : 15), DaliBaseProperty.ValueState.Confirmed);	// sending in ToBell not supported yet
            }
        }

        /// <summary>
        /// Standard fade time index. CalculatedFadeTimeInMs reads it, and identify saves and
        /// restores it.
        /// </summary>
        protected byte VarFadeTime
        {
            get { return PropObjFadeTime.Value; }

            set
            {
                // The fade time is capped at 15, the 4-bit range of the property.
                PropObjFadeTime.SetValue((byte)(value <= 15 ? value : 15), DaliBaseProperty.ValueState.Confirmed);	// sending in ToBell not supported yet
            }
        }

        // Extended fade time
        // The extended fade time is managed in a separate byte property ExtendedFadeTime with overall coding as in standard fade time (see Dali Norm 2.2.1)

        protected byte VarExtendedFadeTimeBase
        {
            get
            {
                // Byte layout is base in bits 0..3 and multiplier in bits 4..6. Any byte above
                // 0x4F reads as 0. For example, 0x23 gives base 3.
                return (byte)(PropObjExtendedFadeTime.Value > 0x4F ? 0x00 : PropObjExtendedFadeTime.Value & 0x0f);
            }
            set
            {
                // A base above 15 clears the whole byte, including the multiplier. Otherwise the
                // multiplier bits are kept and the base is merged in.
                if (value > 0x0f)
                {
                    PropObjExtendedFadeTime.Value = 0x00;
                }
                else
                {
                    var tmp = (byte)(PropObjExtendedFadeTime.Value & 0x70);
                    PropObjExtendedFadeTime.Value = (byte)(value | tmp);
                }
                // Value was assigned directly, so the state is set to Confirmed separately, in
                // both branches.
                PropObjExtendedFadeTime.State = DaliBaseProperty.ValueState.Confirmed;
            }
        }

        protected byte VarExtendedFadeTimeMultiplier
        {
            get
            {
                // The multiplier is bits 4..6. For example, 0x23 gives 2, and 0x50 or above gives
                // 0.
                return (byte)(PropObjExtendedFadeTime.Value > 0x4F ? 0x00 : (PropObjExtendedFadeTime.Value >> 4) & 0x07);
            }
            set
            {
                // A multiplier above 4 clears the whole byte. Otherwise the base nibble is kept.
                // For example, multiplier 2 over base 3 gives 0x23.
                if (value > 4)
                {
                    PropObjExtendedFadeTime.Value = 0x00;
                }
                else
                {
                    var tmp = (byte)(PropObjExtendedFadeTime.Value & 0x0f);
                    PropObjExtendedFadeTime.Value = (byte)((value << 4) | tmp);
                }
                PropObjExtendedFadeTime.State = DaliBaseProperty.ValueState.Confirmed;
            }
        }

        /// <summary>
        /// Operating mode that QueryOperatingMode answers.
        /// </summary>
        protected byte VarOperatingMode
        {
            get { return PropObjOperatingMode.Value; }
            set
            {
                PropObjOperatingMode.SetValue(value, DaliBaseProperty.ValueState.Confirmed);	// PropObjOperatingMode is occasionally initialized by command from Dali.cs, sending to Bell never performed
            }
        }

        #endregion

        #region VarStatusProperties

        /// <summary>
        /// Plain flag. Within this class only ResetValues sets it, to false.
        /// </summary>
        protected bool VarWriteEnableStateEnabled { get; set; }

        /// <summary>
        /// Status bit 0. Like the other status accessors, the setter writes only when the new value
        /// differs from the stored bit, and here only on a simulator device.
        /// </summary>
        protected bool VarIsControlGearFailure
        {
            get => DaliCommand.IsBitSet(PropObjStatus.Value, 0);
            set
            {
                if (IsSimulatorDevice && !DaliCommand.IsBitEqual(PropObjStatus.Value, value, 0))
                    PropObjStatus.SetValueWithCurrentState((byte)DaliCommand.SetBit(PropObjStatus.Value, 0, value), false);
            }
        }

        /// <summary>
        /// Status bit 1. QueryLampFailure reports it, and the status error mask keeps it.
        /// </summary>
        protected bool VarIsLampFailure
        {
            get => DaliCommand.IsBitSet(PropObjStatus.Value, 1);
            set
            {
                if (!IsSimulatorDevice && !DaliCommand.IsBitEqual(PropObjStatus.Value, value, 1))
                    PropObjStatus.SetValueWithCurrentState((byte)DaliCommand.SetBit(PropObjStatus.Value, 1, value), false);
            }
        }

        /// <summary>
        /// Status bit 2. QueryLampPowerOn reports it, and ResetValues sets it to true.
        /// </summary>
        protected bool VarIsLampOn
        {
            get => DaliCommand.IsBitSet(PropObjStatus.Value, 2);
            set
            {
                if (IsSimulatorDevice && !DaliCommand.IsBitEqual(PropObjStatus.Value, value, 2))
                    PropObjStatus.SetValueWithCurrentState((byte)DaliCommand.SetBit(PropObjStatus.Value, 2, value), false);
            }
        }

        /// <summary>
        /// Status bit 3. SetVarTargetLevel writes it on each level request, true when the request
        /// lies outside min..max.
        /// </summary>
        protected bool VarIsLimitError
        {
            get => DaliCommand.IsBitSet(PropObjStatus.Value, 3);
            set
            {
                if (IsSimulatorDevice && !DaliCommand.IsBitEqual(PropObjStatus.Value, value, 3))
                    PropObjStatus.SetValueWithCurrentState((byte)DaliCommand.SetBit(PropObjStatus.Value, 3, value), false);
            }
        }

        /// <summary>
        /// Status bit 5, answered by QueryResetState.
        /// </summary>
        protected bool VarIsResetState
        {
            get => DaliCommand.IsBitSet(PropObjStatus.Value, 5);
            set
            {
                if (IsSimulatorDevice && !DaliCommand.IsBitEqual(PropObjStatus.Value, value, 5))
                    PropObjStatus.SetValueWithCurrentState((byte)DaliCommand.SetBit(PropObjStatus.Value, 5, value), false);
            }
        }

        /// <summary>
        /// Status bit 6. ResetValues derives it from the short address.
        /// </summary>
        protected bool VarIsShortAddress
        {
            get => DaliCommand.IsBitSet(PropObjStatus.Value, 6);
            set
            {
                if (IsSimulatorDevice && !DaliCommand.IsBitEqual(PropObjStatus.Value, value, 6))
                    PropObjStatus.SetValueWithCurrentState((byte)DaliCommand.SetBit(PropObjStatus.Value, 6, value), false);
            }
        }

        /// <summary>
        /// Status bit 7. QueryPowerFailure reports it, and the status error mask keeps it.
        /// </summary>
        protected bool VarIsPowerCycleSeen
        {
            get => DaliCommand.IsBitSet(PropObjStatus.Value, 7);
            set
            {
                if (IsSimulatorDevice && !DaliCommand.IsBitEqual(PropObjStatus.Value, value, 7))
                    PropObjStatus.SetValueWithCurrentState((byte)DaliCommand.SetBit(PropObjStatus.Value, 7, value), false);
            }
        }

        /// <summary>
        /// Physical minimum level answered by QueryPhysicalMinimum. Within this class only
        /// ResetValues sets it, to 0.
        /// </summary>
        protected byte VarPhm { get; set; } // Physical minimum level

        // only valid in simulator!
        internal bool VarIsFadeRunning
        {
            // Reads status bit 4. The setter updates _isFadeRunning on every call, but changes the
            // bit itself only on a simulator device.
            get => DaliCommand.IsBitSet(PropObjStatus.Value, 4);
            set
            {
                _isFadeRunning = value;
                if (IsSimulatorDevice && !DaliCommand.IsBitEqual(PropObjStatus.Value, value, 4))
                    PropObjStatus.SetValueWithCurrentState((byte)DaliCommand.SetBit(PropObjStatus.Value, 4, value), false);
            }
        }
        #endregion

        #region VarCurrentProperties

        // only valid in simulator!
        internal byte VarCurrentLevel
        {
            // Plain read and write, without clamping or any state change.
            // UpdateCurrentLevelPropConsiderMinMax is the clamping alternative.
            get { return PropObjCurrentLevel.Value; }
            set { PropObjCurrentLevel.Value = value; }
        }

        /// <summary>
        /// The arc byte is first taken through CurrentDimmingCurve, so the result follows output
        /// percent, not arc steps.
        /// </summary>
        public byte CalcByteIntensityValue(byte byteArcValue)
        {
            // Percent × 2.54 maps 100% onto 254. For example, 50% gives 127.
            return (byte)(DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, byteArcValue) * 2.54);
        }
        
        /// <summary>
        /// Same conversion divided by 100. OnPropertyChanged passes the result to
        /// ChannelFader.FadeToLuminance.
        /// </summary>
        public double CalcDoubleIntensityValue(byte byteArcValue)
        {
            // This returns the level in the dimming curve as a fraction 0..1.
            return DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, byteArcValue) / 100;
        }

        /// <summary>
        /// Puts a simulator ballast back into its power-up defaults, covering levels, fade
        /// settings, status bits, groups, scenes and every extension.
        /// </summary>
        public void ResetValues()
        {
            // Only the simulator resets its state. A live unit keeps what it reports.
            if (!IsSimulatorDevice)
                return;
            // The limits are reset first, so SetVarTargetLevel below clamps 254 against 0..254
            // rather than against stale limits.
            VarMinLevel = 0x00;
            VarMaxLevel = 0xFE;
            // Fade rate 7 passes the VarFadeRate setter unchanged.
            VarFadeRate = 0x07;
            VarFadeTime = 0x00;

            // The current level is set directly, so the modelled output is at 254 at once while
            // the target is set.
            VarCurrentLevel = 254;
            SetVarTargetLevel(254, HighResolutionCounter.Microseconds, true);
            // 254 is accepted because the setter refuses only 0 and 255.
            VarLastActiveLevel = 254;

            VarPowerOnLevel = 254;
            VarSystemFailureLevel = 254;
            VarExtendedFadeTimeBase = 0x00;
            VarExtendedFadeTimeMultiplier = 0x00;
            VarOperatingMode = 0x00; // on manchen Lampen muss OperatingModee und FadeFime aufeinander abgestimmt werden, bei 0 wird der FadeTimeWert in FadeTime (r/8) übergeben

            VarWriteEnableStateEnabled = false;
            VarIsControlGearFailure = false;
            VarIsLampFailure = false;
            VarIsLampOn = true;
            VarIsLimitError = false;
            VarIsFadeRunning = false;
            VarIsResetState = true; // no getter, is readable after power on only!
            // The short-address status bit is set for addresses 0..63.
            VarIsShortAddress = VarShortAddress < 0x40;
            VarIsPowerCycleSeen = false; // no getter, is readable after power on only!
            // Clears all 16 group bits.
            VarGearGroups = 0;

            // Every scene is emptied with 0xFF, the not-in-scene marker.
            foreach (var sceneLc in PropObjScenes)
                sceneLc.Value = 0xFF;

            VarPhm = 0x00; // Physical minimum level

            // Extensions reset their own values only after the ballast's values are reset.
            foreach (var ballastExtension in _ballastExtensions.Values)
            {
                ballastExtension.ResetSimulatorValues();
            }
        }

        #endregion

        /// <summary>
        /// A version number above 1 enables the operating mode, light source type, manufacturer
        /// mode, next device type, extended fade time and gear failure queries.
        /// </summary>
        public bool SupportsSecondDaliEdition()
        {
            return PropObjVersionNo.Value > 1;
        }

        /// <summary>
        /// Checks the cached group mask only and sends nothing on the bus.
        /// </summary>
        public override bool IsMemberOfGroup(byte group)
        {
            if (group >= 16)
                throw new System.ArgumentException("invalid group parameter");

            // Each of the 16 groups is one bit. Group 3, for example, tests 0x0008. Values of 16
            // or more throw.
            return (PropObjMemberOfGroups.Value & (((uint)1) << group)) > 0;
        }

        /// <summary>
        /// Sets or clears one bit of the cached mask by assigning Value directly, so the property
        /// state is left as it was. Groups 16 and above throw.
        /// </summary>
        public override void SetMemberOfGroup(byte group, bool isMember)
        {
            if (group >= 16)
                throw new System.ArgumentException("invalid group parameter");

            // A uint shift keeps every bit up to group 15, which a byte could not hold.
            var key = (uint)1 << group;

            if (isMember)
                PropObjMemberOfGroups.Value |= key;
            else
                PropObjMemberOfGroups.Value &= ~key;
        }

        /// <summary>
        /// Plain clamp to 0..254, used by StepDownAndOff so that an off result of 0 survives. For
        /// example, -1 gives 0 and 300 gives 254.
        /// </summary>
        public static byte LimitBy0To254(int newLevel)
        {
            if (newLevel < 0)
                return 0;
            if (newLevel > 254)
                return 254;
            return (byte)newLevel;
        }

        /// <summary>
        /// Clamp to 1..254, used by StepDown. For example, 0 gives 1 and 255 gives 254.
        /// </summary>
        public static byte LimitBy1To254(int newLevel)
        {
            if (newLevel < 1)
                return 1;
            if (newLevel > 254)
                return 254;
            return (byte)newLevel;
        }

        /// <summary>
        /// Clamps to the cached min and max levels. The min test runs first, so with min 200 and
        /// max 100 a level of 150 gives 200.
        /// </summary>
        public byte LimitByMinToMax(int newLevel)
        {
            if (newLevel < PropObjMinLevel.Value)
                return PropObjMinLevel.Value;
            if (newLevel > PropObjMaxLevel.Value)
                return PropObjMaxLevel.Value;
            return (byte)newLevel;
        }

        /// <summary>
        /// Each call advances the fader first and then checks the identify timer.
        /// </summary>
        public override void PeriodicUpdate(DaliRealDevices devices)
        {
            ChannelFader.PeriodicUpdate(false);
            // The identify state toggles every half interval, so 500 ms on and 500 ms off. Frames
            // go out only on a live line.
            if (IsIdentifying && _nextChangeIdentifyFlashStateMicros < HighResolutionCounter.Microseconds)
            {
                // The state toggles even on a simulator line, so the on-off pattern keeps running
                // without any frames.
                _identifyFlashOnOffState = !_identifyFlashOnOffState;
                // The null and simulator checks guard the send, and the conditional calls below
                // repeat the null checks.
                if (Parent?.LineEngine != null && !Parent.LineEngine.IsSimulator)
                {
                    if (_identifyFlashOnOffState)
                        Parent?.LineEngine?.SendSingleBallastIdentify(true, ShortAddress);
                    else
                        Parent?.LineEngine?.SendSingleBallastIdentify(false, ShortAddress);
                }

                // The next toggle is measured from now rather than from the old deadline, so a
                // late call delays the pattern instead of causing two quick toggles.
                _nextChangeIdentifyFlashStateMicros = DaliCommand.AddMilliSecondsToMicros(HighResolutionCounter.Microseconds, IdentifyIntervalMs / 2);
            }
        }

        /// <summary>
        /// Called when identify starts or stops. It saves the fade time and level at start and
        /// writes them back at stop.
        /// </summary>
        public override void OnIsIdentifyChange(bool isIdentify)
        {
            if (isIdentify)
            {
                // The fade time is zeroed for identify so flashes switch at once. The old value is
                // saved and restored only if it was confirmed before the change.
                if (PropObjFadeTime.State == DaliBaseProperty.ValueState.Confirmed)
                {
                    // Marks that the fade time must be written back when identify stops.
                    _fadeRateForIdentifyChanged = true;
                    _fadeTimeValueBeforeStartIdentify = VarFadeTime;
                    VarFadeTime = 0x00;
                    // Queues an immediate write of fade time 0 to the device.
                    PropObjFadeTime.AddInstantUpdateJob(DaliBaseProperty.InstantUpdateType.UpdateByWriting, VarFadeTime);
                }
                else
                {
                    // An unconfirmed fade time is left alone, so nothing is restored later.
                    _fadeRateForIdentifyChanged = false;
                }
                // The current level is remembered so it can be set again when identify ends.
                _arcValueBeforeStartIdentify = VarCurrentLevel;
            }
            else
            {
                // Only a fade time changed at start is written back.
                if (_fadeRateForIdentifyChanged)
                {
                    VarFadeTime = _fadeTimeValueBeforeStartIdentify;
                    PropObjFadeTime.AddInstantUpdateJob(DaliBaseProperty.InstantUpdateType.UpdateByWriting, _fadeTimeValueBeforeStartIdentify);
                }
                // After identify ends, the pre-identify level is set locally without fading and
                // also written to the device.
                SetVarTargetLevel(_arcValueBeforeStartIdentify, HighResolutionCounter.Microseconds, false);
                // Queues a write of the saved level to the device, in addition to setting the
                // local target.
                PropObjTargetLevel.AddInstantUpdateJob(DaliBaseProperty.InstantUpdateType.UpdateByWriting, _arcValueBeforeStartIdentify);
            }
            // Zeroing makes the first PeriodicUpdate after a change toggle at once.
            _nextChangeIdentifyFlashStateMicros = 0;
        }

        /// <summary>
        /// Handles property events. Events whose protocol and short address do not match this
        /// ballast are dropped before the base class sees them.
        /// </summary>
        public override void OnPropertyChanged(DaliDevicePropertyEventArgs e)
        {
            if (!DoAddressMatch(e.ProtocolType, e.ShortAddress))
                return;

            base.OnPropertyChanged(e);

            if (e.PropertyId == DaliDevicePropertyIds.PropIdActualLevel)
            {
                // The condition reduces to "not fading, or a live device". A simulated unit in
                // mid-fade ignores this read-back so the fader is not cut short. A live unit
                // always adopts the read level as current, last active and target.
                if (!_isFadeRunning || (!IsSimulatorDevice && _isFadeRunning))
                {
                    // Any running fade is stopped before the read level is adopted.
                    ChannelFader.StopFade();
                    // A read level of 0 leaves the last active level unchanged.
                    VarLastActiveLevel = (byte)e.Value;
                    VarCurrentLevel = (byte)e.Value;
                    // A duration of 0 makes the fader jump to the read level.
                    ChannelFader.FadeToLuminance(HighResolutionCounter.Microseconds, 0, CalcDoubleIntensityValue(VarCurrentLevel));
                    // pay attention not to invert role : TargetLevel should follow actuallevel, and not the contrary.
                    PropObjTargetLevel.SetValue(PropObjActualLevel.Value, DaliBaseProperty.ValueState.Confirmed);
                }
            }
            else if (e.PropertyId == DaliDevicePropertyIds.PropIdStatus)
            {
                // The state evaluation runs for every status event, not only for read events.
                OnEvaluateStateChanging(e.EventType);
                if (e.EventType == DaliDevicePropertyEventArgs.PropertyEventType.PropertyChangedByReading)
                {
                    // The mask 0x82 keeps only status bits 1 (lamp failure) and 7 (power cycle
                    // seen). For example, status 0x86 gives 0x82, and the lamp-on bit is dropped.
                    var value = (byte)(PropObjStatus.Value & 0x82);
                    // This only writes when the value differs, so an unchanged error byte raises
                    // no change event.
                    if (PropObjStatusError.Value != value)
                        PropObjStatusError.SetValue(value, e.EventType == DaliDevicePropertyEventArgs.PropertyEventType.PropertyChangedInSimulatorByReading ? DaliBaseProperty.ValueState.CurrentReadingInSimulator : DaliBaseProperty.ValueState.CurrentReading);
                }
            }
            else
            {
                // Events for properties the ballast itself does not handle are offered to each
                // extension.
                foreach (var dt in _ballastExtensions)
                {
                    dt.Value?.OnPropertyChanged(e);
                }
            }
        }

        /// <summary>
        /// Entry point for one interpreted bus frame. The command set type picks the handler, and
        /// commandExecuted stays false for any other set type.
        /// </summary>
        public override bool ExecuteInterpretation(DaliCommandInterpretation interpretation, DaliRealDevices devices, ref bool resetDeviceType)
        {
            var commandExecuted = false;
            // Starts as None. Only EnableDeviceType in the special command handler sets it.
            DaliRealBallastDeviceType nextEnabledDeviceType = DaliRealBallastDeviceType.None;

            switch (interpretation.CommandSetType)
            {
                case DaliCommandInterpretation.DaliCommandSetType.StdDapc:
                    commandExecuted = ExecuteInterpretationDapc(interpretation);

                    break;
                case DaliCommandInterpretation.DaliCommandSetType.StdGenericCommand:
                    commandExecuted = ExecuteInterpretationGenericCommands(interpretation, devices);
                    break;
                case DaliCommandInterpretation.DaliCommandSetType.StdSpecialCommand:
                    commandExecuted = ExecuteInterpretationSpecialCommands(interpretation, devices, ref nextEnabledDeviceType);
                    break;
            }

            // The next enabled type starts as None for every command and is set only by
            // EnableDeviceType. So an enable lasts for exactly one following command.
            // resetDeviceType is raised only when an enabled type is dropped.
            if (_currentEnabledDeviceType != nextEnabledDeviceType &&
                nextEnabledDeviceType == DaliRealBallastDeviceType.None)
            {
                // Tells the caller that an enabled type has just ended.
                resetDeviceType = true;
            }
            _currentEnabledDeviceType = nextEnabledDeviceType;

            // A live unit must never answer from this model. Only the simulator puts a reply frame
            // on the bus.
            if (!IsSimulatorDevice)
                devices.SendResponseFrame = null;

            return commandExecuted;
        }

        /// <summary>
        /// Level along a fade at the current clock time. Start and target arc bytes are converted
        /// to percent through the curve, interpolated by elapsed time and converted back.
        /// </summary>
        public static byte CalcArcValue(DaliBallastDimmingCurveType dimmingCurve, long startTimeInMicros, long fadeTimeInMs, byte startValue, byte targetValue)
        {
            // Equal start and target return at once, before any time or percent arithmetic.
            if (startValue == targetValue)
                return targetValue;

            // The time is sampled once, so the end check and the interpolation use the same
            // instant.
            var nowInMicros = HighResolutionCounter.Microseconds;
            // Once the whole fade time has elapsed, the target is returned directly, which also
            // covers a zero fade time.
            if (startTimeInMicros.AddMilliSecondsToMicros(fadeTimeInMs) < nowInMicros)
                return targetValue;

            // Elapsed fade time in milliseconds as a double, so partial milliseconds count.
            var fadingDurationInMs = (nowInMicros - startTimeInMicros).MicrosToMilliSecondsAsDouble();
            var startLevelPercent = DaliGeneric.ConvertArcByteToPercent(dimmingCurve, startValue);
            double absoluteValuePercent;
            double newArcIntensity;

            // fading up
            if (targetValue > startValue)
            {
                absoluteValuePercent = DaliGeneric.ConvertArcByteToPercent(dimmingCurve, targetValue) - DaliGeneric.ConvertArcByteToPercent(dimmingCurve, startValue);
                // This interpolates linearly in percent, not in arc steps. For example, 20% to 80%
                // over 1000 ms reads 50% after 500 ms, then converts back to an arc byte.
                newArcIntensity = startLevelPercent + absoluteValuePercent * fadingDurationInMs / fadeTimeInMs;
                // The percent result is converted back through the same curve, so the returned
                // byte lies on that curve.
                return DaliGeneric.ConvertArcPercentToByte(dimmingCurve, newArcIntensity);
            }
            // fading down
            absoluteValuePercent = DaliGeneric.ConvertArcByteToPercent(dimmingCurve, startValue) - DaliGeneric.ConvertArcByteToPercent(dimmingCurve, targetValue);
            // Mirror of fading up. For example, 80% to 20% over 1000 ms reads 80 − 60 × 0.25 = 65%
            // after 250 ms.
            newArcIntensity = startLevelPercent - absoluteValuePercent * fadingDurationInMs / fadeTimeInMs;
            return DaliGeneric.ConvertArcPercentToByte(dimmingCurve, newArcIntensity);
        }

        /// <summary>
        /// Number of arc steps covered after timeInMs at the given fade rate index. For a rate
        /// giving 45 steps per second, 1000 ms gives 1000 × 45 × 0.98 / 1000 = 44.1, cast to 44.
        /// </summary>
        public static byte CalcFadeRateArcValue(byte fadeRateType, long timeInMs)
        {
            // 254/((Rate*2^(rate/2))*2000)*1000
            // timeMax = 254/((Rate*2^(rate/2))*2)
            var fadeRateStepsPerSecond = DaliGeneric.GetFadeStepsPerSecondFromFadeRate(fadeRateType);

            var timeMax = 254 / fadeRateStepsPerSecond * 2000;
            // The elapsed time is capped at timeMax, scaled by 0.98, and the result is clamped to
            // 0..254 before the byte cast.
            var value = (timeInMs > timeMax ? timeMax : timeInMs) * fadeRateStepsPerSecond * 0.98 / 1000;
            if (value < 0)
                value = 0;
            else if (value > 254)
                value = 254;

            // The cast truncates, so partial steps are dropped.
            return (byte)value;
        }

        /// <summary>
        /// Runs after the ballast has been set up from a configuration entry.
        /// </summary>
        protected override void OnInitializedByConfig(DaliConfigDevice device)
        {
            // The fader is updated first with the flag set, and then the actual level is read from
            // the device.
            ChannelFader.PeriodicUpdate(true);
            // Queues a read of the actual level. Its change event then passes through
            // OnPropertyChanged, which syncs the current, last active and target level.
            PropObjActualLevel.AddInstantUpdateJob(DaliBaseProperty.InstantUpdateType.UpdateByReading, null);
            // Every scene is then marked Modified.
            InitLuminanceScenes();
        }

        /// <summary>
        /// Stores the clamped request as a Confirmed target and returns it. For example, with min
        /// 20 and max 200, 10 gives 20, 250 gives 200 and 0 stays 0.
        /// </summary>
        protected byte UpdateTargetLevelPropConsiderMinMax(byte targetLevel)
        {
            // Level 0 means off and bypasses the min clamp. Any other level is forced into
            // min..max.
            if (targetLevel == 0)
                PropObjTargetLevel.Value = targetLevel;
            else if (targetLevel < VarMinLevel)
                PropObjTargetLevel.Value = VarMinLevel;
            else if (targetLevel > VarMaxLevel)
                PropObjTargetLevel.Value = VarMaxLevel;
            else
                PropObjTargetLevel.Value = targetLevel;

            // The state is confirmed in every branch, since the value is assigned directly.
            PropObjTargetLevel.State = DaliBaseProperty.ValueState.Confirmed;

            // Returns the stored value, so callers such as BusCmdGoToScene fade to the clamped
            // level.
            return PropObjTargetLevel.Value;
        }

        /// <summary>
        /// Single path for level requests: it clamps and stores the target, chooses a fade
        /// duration, starts a colour or luminance fade, then updates the limit error, luminance and
        /// power. startFadeTimeInMicros lets a DAPC fade start at the frame's timestamp.
        /// </summary>
        protected void SetVarTargetLevel(byte targetLevel, long startFadeTimeInMicros, bool doFade = true)
        {
            UpdateTargetLevelPropConsiderMinMax(targetLevel);

            // doFade false gives duration 0, as used by the recall, off and identify paths.
            var durationInMs = doFade ? GetCurrentFadeDurationInMs() : 0;

            // Stays true unless a colour branch takes over the fade.
            bool lumininaceProcessed = true;

            // Colour types take over the fade only when the colour extension exists and
            // auto-activation is set. Otherwise the plain luminance fade below is used.
            if (CurrentColorType != ColorType.Intensity)
            {
                // PatchNotes 5.2.0: BugFix TC und RGB Scenen funktionieren nicht bzw. aktivieren sich nicht (in Simulator)
                // --> target level ok, wenn AutoActivation ausgelesen wurde MCC 3.7.2.7. 
                var dt8 = GetExistingDt8Extension();
                // Without the Dt8 extension, or with auto-activation off, the colour type is
                // ignored and the luminance fade below runs.
                if (dt8 != null && dt8.VarIsAutoActivation)
                {
                    switch (CurrentColorType)
                    {
                        case ColorType.ColorTc:
                            {
                                lumininaceProcessed = false;
                                // The temporary colour temperature is fetched in mirek and
                                // converted to Kelvin for the fader.
                                dt8.GetTemporaryColorTc(out var tcMirek);
                                // An invalid temperature skips the fade entirely, and the
                                // luminance fade is also suppressed.
                                if (tcMirek!=DaliSpecialBallastDt8Basic.ColorTcTemperatureInvalid)
                                    ChannelFader.FadeToLuminanceAndTemperature(startFadeTimeInMicros, durationInMs, DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, targetLevel) / 100, DaliGeneric.MirekToKelvin(tcMirek));
                            }
                            break;

                        case ColorType.ColorRgb:
                            lumininaceProcessed = false;

                            // get current dim levels by input scene and mask led setup
                            var dimR = dt8.PropObjDt8ReportRedDimLevel.Value / 254d;
                            var dimG = dt8.PropObjDt8ReportGreenDimLevel.Value / 254d;
                            var dimB = dt8.PropObjDt8ReportBlueDimLevel.Value / 254d;

                            // Interpretation mode 1 blends the temporary white level into each
                            // channel, and a white level of 0xFF skips the blend.
                            if (dt8.PropObjDt8ColorRgbwInterpretationMode.Value == 1)
                            {
                                // in rgbw mode add temporary scene dim level .. scene may have higher levels then target level
                                if (dt8.PropObjDt8TemporaryWhiteDimLevel.Value != 0xFF)
                                {
                                    // White dim byte scaled to 0..1.
                                    var dimW = dt8.PropObjDt8TemporaryWhiteDimLevel.Value / 254d;
                                    // RGBW blending lifts each channel toward white. For example,
                                    // white 0.5 and red 0.2 give 0.2 × 0.5 + 0.5 = 0.6.
                                    var adaptedWeight = 1.0 - dimW;
                                    dimR = dimR * adaptedWeight + dimW;
                                    dimG = dimG * adaptedWeight + dimW;
                                    dimB = dimB * adaptedWeight + dimW;
                                }
                            }

                            // scale rgb to radiant target level
                            var levelW = DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, targetLevel) / 100;
                            // The colour mix is scaled by the target level in the dimming curve.
                            // For example, a 50% level halves each channel.
                            dimR *= levelW;
                            dimG *= levelW;
                            dimB *= levelW;

                            // All three channels fade together over the same duration and from the
                            // same start time.
                            ChannelFader.FadeToRgb(startFadeTimeInMicros, durationInMs, dimR, dimG, dimB);
                            break;
                    }
                }
            }

            // apply level
            if (lumininaceProcessed)
                ChannelFader.FadeToLuminance(startFadeTimeInMicros, durationInMs, DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, targetLevel) / 100);

            // Computed from the request as given. For example, with min 20 a request of 10 sets
            // the bit, while 0 never does.
            VarIsLimitError = targetLevel != 0 && (targetLevel < VarMinLevel || targetLevel > VarMaxLevel);
            // Luminance and power follow the request for every colour type.
            SetLuminanceAndElectricPowerLevelCurrent(targetLevel);
        }

        /// <summary>
        /// Sets each of the 16 scene properties to Modified.
        /// </summary>
        private void InitLuminanceScenes()
        {
            foreach (var scene in PropObjScenes)
                scene.State = DaliBaseProperty.ValueState.Modified;
        }

        /// <summary>
        /// Updates the luminance percent and the power estimate for a requested level.
        /// </summary>
        private void SetLuminanceAndElectricPowerLevelCurrent(byte targetLevel)
        {
            var percentTarget = DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, targetLevel);
            PropObjLuminancePercentCurrent.SetValue(percentTarget, DaliBaseProperty.ValueState.Confirmed);
            // If the min power is not below the max power, the interpolation span is empty, so the
            // current power is forced to 0.
            if (PropObjElectricPowerMin.Value >= PropObjElectricPowerMax.Value)
                PropObjElectricPowerCurrent.Value = 0.0;
            else
            {
                // The minimum level is converted through the same curve, so both percents are
                // comparable.
                var percentMin = DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, PropObjMinLevel.Value);
                // Below the minimum level, the light-off power is reported instead of
                // extrapolating.
                if (percentTarget < percentMin)
                    PropObjElectricPowerCurrent.SetValue(PropObjElectricPowerLightOff.Value, DaliBaseProperty.ValueState.Confirmed);
                else
                {
                    // Max level percent on the same curve. The power line runs from (percentMin,
                    // min power) to (percentMax, max power).
                    var percentMax = DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, PropObjMaxLevel.Value);

                    // Power is linear between min and max level in percent. For example, power
                    // 10..20 and percent 10..100 at a target of 55 give 10/90 × 45 + 10 = 15.
                    var powerCurrent = (PropObjElectricPowerMax.Value - PropObjElectricPowerMin.Value) / (percentMax - percentMin) * (percentTarget - percentMin) + PropObjElectricPowerMin.Value;
                    // Results outside min..max power are clamped, below to the light-off power and
                    // above to the max power.
                    if (powerCurrent < PropObjElectricPowerMin.Value)
                        PropObjElectricPowerCurrent.SetValue(PropObjElectricPowerLightOff.Value, DaliBaseProperty.ValueState.Confirmed);
                    else if (powerCurrent > PropObjElectricPowerMax.Value)
                        PropObjElectricPowerCurrent.SetValue(PropObjElectricPowerMax.Value, DaliBaseProperty.ValueState.Confirmed);
                    else
                        PropObjElectricPowerCurrent.SetValue(powerCurrent, DaliBaseProperty.ValueState.Confirmed);
                }
            }
        }

        #region Bus Commands
        
        /// <summary>
        /// Passes the frame timestamp on, so the fade starts when the frame was seen.
        /// </summary>
        private bool ExecuteInterpretationDapc(DaliCommandInterpretation interpretation)
        {
            // A DAPC carries the arc level in its first data byte and always counts as executed.
            BusCmdDapc(interpretation.Data[0], interpretation.TimestampInMicros);
            return true;
        }

        /// <summary>
        /// Fades with the configured fade time from the given timestamp.
        /// </summary>
        private void BusCmdDapc(byte targetLevel, long timestampInMicros)
        {
            SetVarTargetLevel(targetLevel, timestampInMicros);

            // Off (0) does not overwrite the last active level, so a later go-to-last-active can
            // switch back on.
            if (targetLevel > 0)
                VarLastActiveLevel = targetLevel;
        }

        /// <summary>
        /// The new minimum applies at the next clamp in LimitByMinToMax or
        /// UpdateTargetLevelPropConsiderMinMax. The current level is not clamped again here.
        /// </summary>
        private void BusCmdSetMinLevel(byte minLevel)
        {
            VarMinLevel = minLevel;
        }

        private void BusCmdSetMaxLevel(byte maxLevel)
        {
            VarMaxLevel = maxLevel;
        }

        private void BusCmdRecallMaxLevel()
        {
            // Recall sets the current level at once and sets the target without fading.
            VarCurrentLevel = VarMaxLevel;
            StopFading();
            SetVarTargetLevel(VarMaxLevel, HighResolutionCounter.Microseconds, false);
            // The max level becomes the last active level unless it is 0.
            VarLastActiveLevel = VarMaxLevel;
        }

        /// <summary>
        /// Same as recall max, with the minimum level.
        /// </summary>
        private void BusCmdRecallMinLevel()
        {
            VarCurrentLevel = VarMinLevel;
            StopFading();
            SetVarTargetLevel(VarMinLevel, HighResolutionCounter.Microseconds, false);
            VarLastActiveLevel = VarMinLevel;
        }

        /// <summary>
        /// Off leaves the last active level as it was.
        /// </summary>
        private void BusCmdOff()
        {
            // Off sets the level at once, without a fade.
            VarCurrentLevel = 0;
            StopFading();
            SetVarTargetLevel(0, HighResolutionCounter.Microseconds, false);
        }

        /// <summary>
        /// Up moves from the current level, not the target, and fades over SteppingTimeInMs.
        /// </summary>
        private void BusCmdUp()
        {
            StopFading();
            // The calc type is switched only around the call so GetCurrentFadeDurationInMs returns
            // 200 ms. It must be restored afterwards or every later fade would use 200 ms.
            _fadeTimeCalcType = FadeTimeCalcType.ByFadeRateFor200Ms;
            // One Up step covers the distance the fade rate travels in SteppingTimeInMs. For
            // example, 45 steps/s × 0.2 s = 9 arc steps, then clamped to min..max.
            SetVarTargetLevel(LimitByMinToMax(VarCurrentLevel + (int)(DaliGeneric.GetFadeStepsPerSecondFromFadeRate(VarFadeRate) * (SteppingTimeInMs * 0.001))), HighResolutionCounter.Microseconds);
            _fadeTimeCalcType = FadeTimeCalcType.ByFadeTime;
        }

        /// <summary>
        /// Down steps from the current level by the fade-rate step and fades over SteppingTimeInMs.
        /// </summary>
        private void BusCmdDown()
        {
            StopFading();

            _fadeTimeCalcType = FadeTimeCalcType.ByFadeRateFor200Ms;
            // This mirrors Up. The step is subtracted and then clamped to min..max, so Down never
            // reaches 0.
            SetVarTargetLevel(LimitByMinToMax(VarCurrentLevel - (int)(DaliGeneric.GetFadeStepsPerSecondFromFadeRate(VarFadeRate) * (SteppingTimeInMs * 0.001))), HighResolutionCounter.Microseconds);
            _fadeTimeCalcType = FadeTimeCalcType.ByFadeTime;
        }

        private void BusCmdStepUp()
        {
            // StepUp does nothing while off (target 0). OnAndStepUp below has no such guard and
            // switches on from 0.
            if (VarTargetLevel == 0)
                return;

            StopFading();
            _fadeTimeCalcType = FadeTimeCalcType.ByFadeRateFor200Ms;
            // One arc step up from the target, clamped to min..max, so at max the target stays at
            // max.
            SetVarTargetLevel(LimitByMinToMax(VarTargetLevel + 1), HighResolutionCounter.Microseconds);
            _fadeTimeCalcType = FadeTimeCalcType.ByFadeTime;
        }

        private void BusCmdStepDown()
        {
            // Like StepUp, StepDown does nothing while off (target 0).
            if (VarTargetLevel == 0)
                return;

            StopFading();
            _fadeTimeCalcType = FadeTimeCalcType.ByFadeRateFor200Ms;
            // This clamps to 1..254, not to min..max, so a step down never switches off here.
            SetVarTargetLevel(LimitBy1To254(VarTargetLevel - 1), HighResolutionCounter.Microseconds);
            _fadeTimeCalcType = FadeTimeCalcType.ByFadeTime;
        }

        /// <summary>
        /// From off, LimitByMinToMax(1) gives the minimum level. For example, target 0 with min 20
        /// gives 20.
        /// </summary>
        private void BusCmdOnAndStepUp()
        {
            StopFading();
            _fadeTimeCalcType = FadeTimeCalcType.ByFadeRateFor200Ms;
            SetVarTargetLevel(LimitByMinToMax(VarTargetLevel + 1), HighResolutionCounter.Microseconds);
            _fadeTimeCalcType = FadeTimeCalcType.ByFadeTime;
        }

        /// <summary>
        /// Fades over SteppingTimeInMs like the other step commands.
        /// </summary>
        private void BusCmdStepDownAndOff()
        {
            StopFading();
            _fadeTimeCalcType = FadeTimeCalcType.ByFadeRateFor200Ms;

            // The step goes from the current, not the target, level. Dropping below the minimum
            // switches off (0) instead of clamping to min. For example, min 10 and current 10 give
            // 0.
            var newLevel = VarCurrentLevel - 1;
            if (newLevel < PropObjMinLevel.Value)
                newLevel = 0;
            // If the current level is above max, the result is pulled down to max.
            if (newLevel > PropObjMaxLevel.Value)
                newLevel = PropObjMaxLevel.Value;
            // LimitBy0To254 keeps 0, so this step can switch off.
            SetVarTargetLevel(LimitBy0To254(newLevel), HighResolutionCounter.Microseconds);

            _fadeTimeCalcType = FadeTimeCalcType.ByFadeTime;
        }

        private void BusCmdEnableDacpSequence()
        {
        }

        /// <summary>
        /// Goes to the stored last active level with the normal fade. The property starts at 0xFE.
        /// </summary>
        private void BusCmdGoToLastActiveLevel()
        {
            SetVarTargetLevel(VarLastActiveLevel, HighResolutionCounter.Microseconds);
        }

        /// <summary>
        /// Recalls a scene. For Intensity it fades to the scene level; for colour types with an
        /// auto-activating Dt8 extension it also sets colour temperature or RGB from the
        /// extension's scene store.
        /// </summary>
        private void BusCmdGoToScene(byte sceneNo)
        {
            // Scene numbers of 16 or more are ignored.
            if (sceneNo >= PropObjScenes.Count)
                return;

            // Duration and timestamp are taken once and shared by every branch.
            var durationInMs = GetCurrentFadeDurationInMs();
            var timestampInMicros = HighResolutionCounter.Microseconds;

            if (CurrentColorType != ColorType.Intensity)
            {
                // PatchNotes 5.2.0: BugFix TC und RGB Scenen funktionieren nicht bzw. aktivieren sich nicht (in Simulator)
                var dt8Ext = GetExistingDt8Extension();
                if (dt8Ext != null && dt8Ext.VarIsAutoActivation)
                {
                    switch (CurrentColorType)
                    {
                        case ColorType.ColorTc:
                            {
                                // Scene colour temperature in mirek, from the extension's scene
                                // store.
                                var targetMirek = dt8Ext.PropObjColorTcScenes[sceneNo].Value;
                                var targetLuminance = PropObjScenes[sceneNo].Value;
                                // always
                                dt8Ext.SetTemporaryColorTemperatureTc(targetMirek);
                                // Scene level 255 means "level not part of the scene". Only the
                                // colour temperature changes then.
                                if (targetLuminance == 255)
                                {
                                    // change cct only
                                    if (targetMirek != DaliSpecialBallastDt8Basic.ColorTcTemperatureInvalid)
                                        ChannelFader.FadeToTemperature(timestampInMicros, durationInMs, DaliGeneric.MirekToKelvin(targetMirek));
                                }
                                else if (targetMirek != DaliSpecialBallastDt8Basic.ColorTcTemperatureInvalid)
                                {
                                    // The scene level is clamped and stored as the target, and the
                                    // fade then uses the clamped value.
                                    targetLuminance = UpdateTargetLevelPropConsiderMinMax(targetLuminance);

                                    ChannelFader.FadeToLuminanceAndTemperature(timestampInMicros, durationInMs,
                                        DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, targetLuminance) / 100, DaliGeneric.MirekToKelvin(targetMirek));
                                }
                                else
                                {
                                    {
                                        // With an invalid temperature, only the level fades.
                                        targetLuminance = UpdateTargetLevelPropConsiderMinMax(targetLuminance);
                                        ChannelFader.FadeToLuminance(timestampInMicros, durationInMs,
                                            DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, targetLuminance) / 100);
                                    }
                                }
                            }
                            break;

                        case ColorType.ColorRgb:
                            {
                                // Der Farbwinkel bleibt unverändert, wenn beim Farbwinkel-Wert ein Offset zu dem Workodde-Level hinzu addiert wird.
                                // Der Sättigungswert bleibt unverändert, wenn beim Sättigungswertnwert ein Offset zu dem Workcode-Level hinzu addiert wird.
                                // Der Luminanzwert bleibt unverändert, wenn beim Luminanzwert ein Offset zu dem Workcode-Level hinzu addiert wird.
                                // scenes could overwrite rq color rgbw
                                var targetValueRgbw = dt8Ext.PropObjColorRgbwScenes[sceneNo].Value;
                                // Stays true unless the scene colour is applied below, in which
                                // case the mask fallback is skipped.
                                var rqRgbw = true;
                                // A scene level of 255 skips the colour and falls through to the
                                // mask.
                                if (PropObjScenes[sceneNo].Value != 255)
                                {
                                    DaliGeneric.UIntToRgbw(targetValueRgbw, out var targetR, out var targetG, out var targetB, out var targetW);
                                    // A channel value of 255 means masked. If any of R, G or B is
                                    // masked, the scene colour is not applied and the temporary
                                    // colour falls back to the mask.
                                    if (targetR != 255 && targetG != 255 && targetB != 255)
                                    {
                                        // calculate rgb dimming levels matching to arc code level
                                        rqRgbw = false;
                                        // Each channel byte is taken to percent through the curve
                                        // and back. The resulting bytes become the extension's
                                        // temporary RGBW dim levels.
                                        var absValR =
                                            DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, targetR);
                                        var absValG =
                                            DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, targetG);
                                        var absValB =
                                            DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, targetB);
                                        var absValW =
                                            DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, targetW);
                                        dt8Ext.SetTemporaryRgbwDimLevel(
                                        DaliGeneric.ConvertArcPercentToByte(CurrentDimmingCurve, absValR),
                                        DaliGeneric.ConvertArcPercentToByte(CurrentDimmingCurve, absValG),
                                        DaliGeneric.ConvertArcPercentToByte(CurrentDimmingCurve, absValB),
                                        DaliGeneric.ConvertArcPercentToByte(CurrentDimmingCurve, absValW));

                                        // calculate relative dim levels
                                        absValR = targetR / 254.0;
                                        // The same variables now hold relative 0..1 levels
                                        // computed from the raw channel bytes.
                                        absValG = targetG / 254.0;
                                        absValB = targetB / 254.0;

                                        if (dt8Ext.PropObjDt8ColorRgbwInterpretationMode.Value == 1)
                                        {
                                            // in rgbw mode add temporary scene dim level .. scene may have higher levels then target level
                                            if (dt8Ext.PropObjDt8TemporaryWhiteDimLevel.Value != 0xFF)
                                            {
                                                var dimW = dt8Ext.PropObjDt8TemporaryWhiteDimLevel.Value / 254.0;
                                                var adaptedWeight = 1 - dimW;
                                                absValR = absValR * adaptedWeight + dimW;
                                                absValG = absValG * adaptedWeight + dimW;
                                                absValB = absValB * adaptedWeight + dimW;
                                            }

                                        }
                                        // Fades R, G and B to the scene colour.
                                        ChannelFader.FadeToRgb(timestampInMicros, durationInMs, absValR, absValG, absValB);
                                    }
                                }

                                // Reached when the scene level is 255 or any of R, G and B is
                                // masked. The extension's mask fallback is then called for the
                                // temporary RGB levels.
                                if (rqRgbw)
                                {
                                    // set as instant (temporary scene) if target is masked
                                    GetExistingDt8Extension()?.SetTemporaryColorRgbDimLevelsToMask();
                                }
                            }
                            break;
                    }
                }
            }
            else
            {
                // Intensity path. A colour type without an auto-activating Dt8 extension reaches
                // neither branch, so the command then has no effect.
                var targetLevel = PropObjScenes[sceneNo].Value;
                // Level 255 means the device is not in this scene, so nothing happens.
                if (targetLevel < 255)
                    SetVarTargetLevel(targetLevel, HighResolutionCounter.Microseconds, true);
            }
        }

        /// <summary>
        /// Any DTR0 byte is accepted, including 255.
        /// </summary>
        private void BusCmdSetPowerOnLevelFromDtr0()
        {
            PropObjPowerOnLevel.SetValue(VarDtr0, DaliBaseProperty.ValueState.Confirmed);
        }

        /// <summary>
        /// The extension handles the command first, and then the ballast's own level is stored from
        /// DTR0.
        /// </summary>
        private void BusCmdSetSystemFailureLevelFromDtr0()
        {
            var dt8 = GetExistingDt8Extension();
            dt8?.BusCmdSetSystemFailureLevelFromDtr0();

            PropObjSystemFailureLevel.SetValue(VarDtr0, DaliBaseProperty.ValueState.Confirmed);
        }

        /// <summary>
        /// Stores a scene level from DTR0. Scene numbers of 16 or more are ignored.
        /// </summary>
        private void BusCmdSetScene(byte scene, byte arcValue)
        {
            if (scene >= PropObjScenes.Count)
                return;

            var dt8 = GetExistingDt8Extension();
            // The colour extension may consume the scene store. In that case the plain scene level
            // is left untouched.
            if (dt8 != null && dt8.BusCmdSetScene(scene))
            {
                return;
            }

            PropObjScenes[scene]?.SetValue(arcValue, DaliBaseProperty.ValueState.Confirmed);
        }

        /// <summary>
        /// Clears a scene in both the extension and the ballast's scene list.
        /// </summary>
        private void BusCmdRemoveFromScene(byte scene)
        {
            if (scene >= PropObjScenes.Count)
                return;

            var dt8 = GetExistingDt8Extension();
            // Unlike BusCmdSetScene, the extension's result does not stop the base scene from
            // being cleared.
            dt8?.BusCmdRemoveFromScene(scene);

            PropObjScenes[scene]?.SetValue(0xFF, DaliBaseProperty.ValueState.Confirmed);
        }

        /// <summary>
        /// The extension handles the command first, and then DTR0 receives the modelled current
        /// level.
        /// </summary>
        private void BusCmdStoreActualLevelInDtr0()
        {
            var dt8 = GetExistingDt8Extension();
            dt8?.BusCmdStoreActualLevelInDtr0();

            VarDtr0 = VarCurrentLevel;
        }

        /// <summary>
        /// The VarFadeTime setter caps values above 15.
        /// </summary>
        private void BusCmdSetFadeTime(byte fadeTime)
        {
            VarFadeTime = fadeTime;
        }

        /// <summary>
        /// Stored as the raw DTR0 byte. The base and multiplier getters read any byte above 0x4F as
        /// 0.
        /// </summary>
        private void BusCmdSetExtendedFadeTime(byte fadeTime)
        {
            PropObjExtendedFadeTime.SetValue(fadeTime, DaliBaseProperty.ValueState.Confirmed);
        }

        /// <summary>
        /// The VarFadeRate setter maps 0 to 1 and caps values at 15.
        /// </summary>
        private void BusCmdSetFadeRate(byte fadeRate)
        {
            VarFadeRate = fadeRate;
        }

        private void BusCmdAddToGroup(byte group)
        {
            // The mask keeps only groups 0..15. A higher group ORs in 0 and leaves membership
            // unchanged.
            var groupMask = 1u << group;
            // Assigned directly, so the property state is not changed.
            PropObjMemberOfGroups.Value |= (groupMask > 0xFFFFu) ? 0u : groupMask;
        }

        private void BusCmdRemoveFromGroup(byte group)
        {
            // Groups 16 and above are ignored rather than clearing any bit.
            var groupMask = 1u << group;                 // uint, since byte overflows for group>=8
            if (groupMask > 0xFFFFu)
                return;
            // Written with Confirmed state, unlike AddToGroup.
            PropObjMemberOfGroups.SetValue((~groupMask) & PropObjMemberOfGroups.Value, DaliBaseProperty.ValueState.Confirmed);
        }
        
        /// <summary>
        /// Runs one generic command. commandExecuted starts true and is passed by ref to
        /// CheckResponseFrameForCollision, and unknown codes leave it true.
        /// </summary>
        private bool ExecuteInterpretationGenericCommands(DaliCommandInterpretation interpretation, DaliRealDevices devices)
        {
            var commandExecuted = true;
            // The command byte is cast through byte to the generic command enum.
            var genericCommand = (DaliCommand.DaliStdGenericCommandType)(byte)interpretation.Command;

            switch (genericCommand)
            {
                case DaliCommand.DaliStdGenericCommandType.Off: // 0b00000000 0
                    BusCmdOff();
                    break;
                case DaliCommand.DaliStdGenericCommandType.Up: // 0b00000001 1
                    BusCmdUp();
                    break;
                case DaliCommand.DaliStdGenericCommandType.Down: // 0b00000010 2
                    BusCmdDown();
                    break;
                case DaliCommand.DaliStdGenericCommandType.StepUp: // 0b00000011
                    BusCmdStepUp();
                    break;
                case DaliCommand.DaliStdGenericCommandType.RecallMaxLevel: // 0b00000101 5
                    BusCmdRecallMaxLevel();
                    break;
                case DaliCommand.DaliStdGenericCommandType.RecallMinLevel: // 0b00000110 6
                    BusCmdRecallMinLevel();
                    break;
                case DaliCommand.DaliStdGenericCommandType.StepDown: // 0b00000111
                    BusCmdStepDown();
                    break;
                case DaliCommand.DaliStdGenericCommandType.StepDownAndOff: // 0b00001000
                    BusCmdStepDownAndOff();
                    break;
                case DaliCommand.DaliStdGenericCommandType.OnAndStepUp: // 0b00001001
                    BusCmdOnAndStepUp();
                    break;
                case DaliCommand.DaliStdGenericCommandType.EnableDapcSequence: // 0b00001010
                    BusCmdEnableDacpSequence();
                    break;
                case DaliCommand.DaliStdGenericCommandType.GoToLastActiveLevel: // 0b00001100
                    BusCmdGoToLastActiveLevel();
                    break;
                case DaliCommand.DaliStdGenericCommandType.GoToScene0: // 0b00010000 16
                case DaliCommand.DaliStdGenericCommandType.GoToScene1:
                case DaliCommand.DaliStdGenericCommandType.GoToScene2:
                case DaliCommand.DaliStdGenericCommandType.GoToScene3:
                case DaliCommand.DaliStdGenericCommandType.GoToScene4:
                case DaliCommand.DaliStdGenericCommandType.GoToScene5:
                case DaliCommand.DaliStdGenericCommandType.GoToScene6:
                case DaliCommand.DaliStdGenericCommandType.GoToScene7:
                case DaliCommand.DaliStdGenericCommandType.GoToScene8:
                case DaliCommand.DaliStdGenericCommandType.GoToScene9:
                case DaliCommand.DaliStdGenericCommandType.GoToScene10:
                case DaliCommand.DaliStdGenericCommandType.GoToScene11:
                case DaliCommand.DaliStdGenericCommandType.GoToScene12:
                case DaliCommand.DaliStdGenericCommandType.GoToScene13:
                case DaliCommand.DaliStdGenericCommandType.GoToScene14:
                case DaliCommand.DaliStdGenericCommandType.GoToScene15:
                    // The scene number is the offset from the GoToScene0 code. The same pattern is
                    // used for the set, remove, group and query ranges below.
                    var sceneGoTo = (byte)(interpretation.Command - (byte)DaliCommand.DaliStdGenericCommandType.GoToScene0);
                    BusCmdGoToScene(sceneGoTo);
                    break;
                case DaliCommand.DaliStdGenericCommandType.SetMaxLevelFromDtr0: // 0b00101010 42
                    // Configuration commands take effect only if received twice. A single frame is
                    // ignored but still counts as executed.
                    if (interpretation.IsSentTwice)
                        BusCmdSetMaxLevel(VarDtr0);
                    break;
                case DaliCommand.DaliStdGenericCommandType.SetMinLevelFromDtr0: // 0b00101011 43
                    if (interpretation.IsSentTwice)
                        BusCmdSetMinLevel(VarDtr0);
                    break;
                case DaliCommand.DaliStdGenericCommandType.SetSystemFailureLevelFromDtr0: // 0b00101100 44
                    if (interpretation.IsSentTwice)
                        BusCmdSetSystemFailureLevelFromDtr0();
                    break;
                case DaliCommand.DaliStdGenericCommandType.SetPowerOnLevelFromDtr0: // 0b00101101 45
                    if (interpretation.IsSentTwice)
                        BusCmdSetPowerOnLevelFromDtr0();
                    break;
                case DaliCommand.DaliStdGenericCommandType.SetFadeTimeFromDtr0: // 0b00101110 46
                    if (interpretation.IsSentTwice)
                        BusCmdSetFadeTime(VarDtr0);
                    break;
                case DaliCommand.DaliStdGenericCommandType.SetFadeRateFromDtr0: // 0b00101111 47
                    if (interpretation.IsSentTwice)
                        BusCmdSetFadeRate(VarDtr0);
                    break;
                // Like the other DTR0 setters, the extended fade time needs the frame twice.
                case DaliCommand.DaliStdGenericCommandType.SetExtendedFadeTimeFromDtr0:
                    if (interpretation.IsSentTwice)
                        BusCmdSetExtendedFadeTime(VarDtr0);
                    break;
                // Stores DTR0 as the scene level, but only on a repeated frame.
                case DaliCommand.DaliStdGenericCommandType.SetScene0FromDtr0: // 0b01000000 64
                case DaliCommand.DaliStdGenericCommandType.SetScene1FromDtr0:
                case DaliCommand.DaliStdGenericCommandType.SetScene2FromDtr0:
                case DaliCommand.DaliStdGenericCommandType.SetScene3FromDtr0:
                case DaliCommand.DaliStdGenericCommandType.SetScene4FromDtr0:
                case DaliCommand.DaliStdGenericCommandType.SetScene5FromDtr0:
                case DaliCommand.DaliStdGenericCommandType.SetScene6FromDtr0:
                case DaliCommand.DaliStdGenericCommandType.SetScene7FromDtr0:
                case DaliCommand.DaliStdGenericCommandType.SetScene8FromDtr0:
                case DaliCommand.DaliStdGenericCommandType.SetScene9FromDtr0:
                case DaliCommand.DaliStdGenericCommandType.SetScene10FromDtr0:
                case DaliCommand.DaliStdGenericCommandType.SetScene11FromDtr0:
                case DaliCommand.DaliStdGenericCommandType.SetScene12FromDtr0:
                case DaliCommand.DaliStdGenericCommandType.SetScene13FromDtr0:
                case DaliCommand.DaliStdGenericCommandType.SetScene14FromDtr0:
                case DaliCommand.DaliStdGenericCommandType.SetScene15FromDtr0:
                    if (interpretation.IsSentTwice)
                    {
                        var sceneSet = (byte)(interpretation.Command - (byte)DaliCommand.DaliStdGenericCommandType.SetScene0FromDtr0);
                        BusCmdSetScene(sceneSet, VarDtr0);
                    }
                    break;
                case DaliCommand.DaliStdGenericCommandType.RemoveFromScene0: // 0b01010000 80
                case DaliCommand.DaliStdGenericCommandType.RemoveFromScene1:
                case DaliCommand.DaliStdGenericCommandType.RemoveFromScene2:
                case DaliCommand.DaliStdGenericCommandType.RemoveFromScene3:
                case DaliCommand.DaliStdGenericCommandType.RemoveFromScene4:
                case DaliCommand.DaliStdGenericCommandType.RemoveFromScene5:
                case DaliCommand.DaliStdGenericCommandType.RemoveFromScene6:
                case DaliCommand.DaliStdGenericCommandType.RemoveFromScene7:
                case DaliCommand.DaliStdGenericCommandType.RemoveFromScene8:
                case DaliCommand.DaliStdGenericCommandType.RemoveFromScene9:
                case DaliCommand.DaliStdGenericCommandType.RemoveFromScene10:
                case DaliCommand.DaliStdGenericCommandType.RemoveFromScene11:
                case DaliCommand.DaliStdGenericCommandType.RemoveFromScene12:
                case DaliCommand.DaliStdGenericCommandType.RemoveFromScene13:
                case DaliCommand.DaliStdGenericCommandType.RemoveFromScene14:
                case DaliCommand.DaliStdGenericCommandType.RemoveFromScene15:
                    if (interpretation.IsSentTwice)
                    {
                        var sceneRemove = (byte)(interpretation.Command - (byte)DaliCommand.DaliStdGenericCommandType.RemoveFromScene0);
                        BusCmdRemoveFromScene(sceneRemove);
                    }
                    break;
                // Copies the current level into DTR0 only on a repeated frame.
                case DaliCommand.DaliStdGenericCommandType.StoreActualLevelInDtr0:
                    if (interpretation.IsSentTwice)
                        BusCmdStoreActualLevelInDtr0();
                    break;
                case DaliCommand.DaliStdGenericCommandType.AddToGroup0: // 0b01100000 96
                case DaliCommand.DaliStdGenericCommandType.AddToGroup1: // 0b01100001 97
                case DaliCommand.DaliStdGenericCommandType.AddToGroup2: // 0b01100010
                case DaliCommand.DaliStdGenericCommandType.AddToGroup3:
                case DaliCommand.DaliStdGenericCommandType.AddToGroup4: // 0b01100100
                case DaliCommand.DaliStdGenericCommandType.AddToGroup5:
                case DaliCommand.DaliStdGenericCommandType.AddToGroup6: // 0b01100110
                case DaliCommand.DaliStdGenericCommandType.AddToGroup7:
                case DaliCommand.DaliStdGenericCommandType.AddToGroup8: // 0b01101000
                case DaliCommand.DaliStdGenericCommandType.AddToGroup9:
                case DaliCommand.DaliStdGenericCommandType.AddToGroup10: // 0b01101010
                case DaliCommand.DaliStdGenericCommandType.AddToGroup11:
                case DaliCommand.DaliStdGenericCommandType.AddToGroup12: // 0b01101100
                case DaliCommand.DaliStdGenericCommandType.AddToGroup13:
                case DaliCommand.DaliStdGenericCommandType.AddToGroup14: // 0b01101110
                case DaliCommand.DaliStdGenericCommandType.AddToGroup15: // 0b01101111
                    if (interpretation.IsSentTwice)
                    {
                        var groupAdd = (byte)(interpretation.Command - (byte)DaliCommand.DaliStdGenericCommandType.AddToGroup0);
                        BusCmdAddToGroup(groupAdd);
                    }
                    break;
                case DaliCommand.DaliStdGenericCommandType.RemoveFromGroup0: // 0b01110000 112
                case DaliCommand.DaliStdGenericCommandType.RemoveFromGroup1:
                case DaliCommand.DaliStdGenericCommandType.RemoveFromGroup2:
                case DaliCommand.DaliStdGenericCommandType.RemoveFromGroup3:
                case DaliCommand.DaliStdGenericCommandType.RemoveFromGroup4:
                case DaliCommand.DaliStdGenericCommandType.RemoveFromGroup5:
                case DaliCommand.DaliStdGenericCommandType.RemoveFromGroup6:
                case DaliCommand.DaliStdGenericCommandType.RemoveFromGroup7:
                case DaliCommand.DaliStdGenericCommandType.RemoveFromGroup8:
                case DaliCommand.DaliStdGenericCommandType.RemoveFromGroup9:
                case DaliCommand.DaliStdGenericCommandType.RemoveFromGroup10:
                case DaliCommand.DaliStdGenericCommandType.RemoveFromGroup11:
                case DaliCommand.DaliStdGenericCommandType.RemoveFromGroup12:
                case DaliCommand.DaliStdGenericCommandType.RemoveFromGroup13:
                case DaliCommand.DaliStdGenericCommandType.RemoveFromGroup14:
                case DaliCommand.DaliStdGenericCommandType.RemoveFromGroup15:
                    if (interpretation.IsSentTwice)
                    {
                        var groupRemove = (byte)(interpretation.Command - (byte)DaliCommand.DaliStdGenericCommandType.RemoveFromGroup0);
                        BusCmdRemoveFromGroup(groupRemove);
                    }
                    break;
                case DaliCommand.DaliStdGenericCommandType.QueryStatus: // 0b10010000 144
                    // On a reply collision no frame is sent. The status is zeroed and marked
                    // Modified so it is read again.
                    if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandExecuted))
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(BusCmdQueryStatus(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF);
                    else
                        PropObjStatus.SetValue(0, DaliBaseProperty.ValueState.Modified);
                    break;
                // Presence is answered with 0xFF.
                case DaliCommand.DaliStdGenericCommandType.QueryControlGearPresent:
                    if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandExecuted))
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(0xFF, 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF);
                    break;
                // Lamp failure, lamp on, limit error and reset state each answer 1 or 0 from their
                // status bit.
                case DaliCommand.DaliStdGenericCommandType.QueryLampFailure:
                    if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandExecuted))
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(BusCmdQueryLampFailure(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF);
                    break;
                case DaliCommand.DaliStdGenericCommandType.QueryLampPowerOn:
                    if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandExecuted))
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(BusCmdQueryLampPowerOn(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF);
                    break;
                case DaliCommand.DaliStdGenericCommandType.QueryLimitError:
                    if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandExecuted))
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(BusCmdQueryLimitError(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF);
                    break;
                case DaliCommand.DaliStdGenericCommandType.QueryResetState:
                    if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandExecuted))
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(BusCmdQueryResetState(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF);
                    break;
                case DaliCommand.DaliStdGenericCommandType.QueryMissingShortAddress:
                    // Only a device without a short address (0xFF) answers, so addressed units
                    // stay silent.
                    if (ShortAddress == 0xFF && !DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandExecuted))
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(BusCmdQueryMissingShortAddress(), 0xFF, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF);
                    break;
                case DaliCommand.DaliStdGenericCommandType.QueryVersionNo:
                    if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandExecuted))
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(BusCmdQueryVersionNo(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF);
                    break;
                case DaliCommand.DaliStdGenericCommandType.QueryContentDtr0:
                    if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandExecuted))
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(BusCmdQueryContentDtr0(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF);
                    break;
                case DaliCommand.DaliStdGenericCommandType.QueryDeviceType:
                    {
                        var queryDeviceType = BusCmdQueryDeviceType();
                        // -1 means no extension and gives no answer. 255 means several types. A
                        // single type answers with its own number.
                        if (queryDeviceType >= 0 && queryDeviceType <= 0xFF)
                            if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandExecuted))
                                devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(unchecked((byte)queryDeviceType), 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF);
                        break;
                    }
                case DaliCommand.DaliStdGenericCommandType.QueryPhysicalMinimum:
                    if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandExecuted))
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(BusCmdQueryPhysicalMinimum(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF);
                    break;
                case DaliCommand.DaliStdGenericCommandType.QueryPowerFailure:
                    if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandExecuted))
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(BusCmdQueryPowerFailure(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF);
                    break;
                case DaliCommand.DaliStdGenericCommandType.QueryContentDtr1:
                    if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandExecuted))
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(BusCmdQueryContentDtr1(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF);
                    break;
                case DaliCommand.DaliStdGenericCommandType.QueryContentDtr2:
                    if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandExecuted))
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(BusCmdQueryContentDtr2(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF);
                    break;
                // Second-edition queries get no answer when the version number is 1 or lower.
                case DaliCommand.DaliStdGenericCommandType.QueryOperatingMode:
                    if (SupportsSecondDaliEdition())
                        if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandExecuted))
                            devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(BusCmdQueryOperatingMode(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF);
                    break;
                case DaliCommand.DaliStdGenericCommandType.QueryLightSourceType:
                    if (SupportsSecondDaliEdition())
                        if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandExecuted))
                            devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(BusCmdQueryLightSourceType(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF);
                    break;
                // Answers the modelled current level, not the actual level property.
                case DaliCommand.DaliStdGenericCommandType.QueryActualLevel:
                    if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandExecuted))
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(BusCmdQueryCurrentLevel(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF);
                    break;
                case DaliCommand.DaliStdGenericCommandType.QueryMaxLevel:
                    if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandExecuted))
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(BusCmdQueryMaxLevel(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF);
                    break;
                case DaliCommand.DaliStdGenericCommandType.QueryMinLevel:
                    if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandExecuted))
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(BusCmdQueryMinLevel(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF);
                    break;
                case DaliCommand.DaliStdGenericCommandType.QueryPowerOnLevel:
                    if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandExecuted))
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(BusCmdQueryPowerOnLevel(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF);
                    break;
                case DaliCommand.DaliStdGenericCommandType.QuerySystemFailureLevel:
                    if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandExecuted))
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(BusCmdQuerySystemFailureLevel(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF);
                    break;
                // Answers the packed fade time and fade rate.
                case DaliCommand.DaliStdGenericCommandType.QueryFadeTimeFadeRate:
                    if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandExecuted))
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(BusCmdQueryFadeTimeFadeRate(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF);
                    break;
                case DaliCommand.DaliStdGenericCommandType.QueryManufacturerSpecificMode:
                    if (SupportsSecondDaliEdition())
                        if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandExecuted))
                            devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(BusCmdQueryManufacturerSpecificMode(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF);
                    break;
                // Answers the constant 254.
                case DaliCommand.DaliStdGenericCommandType.QueryNextDeviceType:
                    if (SupportsSecondDaliEdition())
                        if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandExecuted))
                            devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(BusCmdQueryNextDeviceType(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF);
                    break;
                case DaliCommand.DaliStdGenericCommandType.QueryExtendedFadeTime:
                    if (SupportsSecondDaliEdition())
                        if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandExecuted))
                            devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(BusCmdQueryExtendedFadeTime(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF);
                    break;
                case DaliCommand.DaliStdGenericCommandType.QueryControlGearFailure:
                    if (SupportsSecondDaliEdition())
                        if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandExecuted))
                            devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(BusCmdQueryControlGearFailure(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF);
                    break;
                // Scene queries answer the stored level, which is 0xFF for a scene the ballast is
                // not in.
                case DaliCommand.DaliStdGenericCommandType.QuerySceneLevel0: // 0b10110000 176
                case DaliCommand.DaliStdGenericCommandType.QuerySceneLevel1:
                case DaliCommand.DaliStdGenericCommandType.QuerySceneLevel2:
                case DaliCommand.DaliStdGenericCommandType.QuerySceneLevel3:
                case DaliCommand.DaliStdGenericCommandType.QuerySceneLevel4:
                case DaliCommand.DaliStdGenericCommandType.QuerySceneLevel5:
                case DaliCommand.DaliStdGenericCommandType.QuerySceneLevel6:
                case DaliCommand.DaliStdGenericCommandType.QuerySceneLevel7:
                case DaliCommand.DaliStdGenericCommandType.QuerySceneLevel8:
                case DaliCommand.DaliStdGenericCommandType.QuerySceneLevel9:
                case DaliCommand.DaliStdGenericCommandType.QuerySceneLevel10:
                case DaliCommand.DaliStdGenericCommandType.QuerySceneLevel11:
                case DaliCommand.DaliStdGenericCommandType.QuerySceneLevel12:
                case DaliCommand.DaliStdGenericCommandType.QuerySceneLevel13:
                case DaliCommand.DaliStdGenericCommandType.QuerySceneLevel14:
                case DaliCommand.DaliStdGenericCommandType.QuerySceneLevel15:
                    {
                        var sceneQuery = (byte)(interpretation.Command - (byte)DaliCommand.DaliStdGenericCommandType.QuerySceneLevel0);
                        if (BusCmdQuerySceneLevelX(sceneQuery, out var valueQuery))
                            if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandExecuted))
                                devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(valueQuery, 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF);
                        break;
                    }
                // Group bits 0..7 and 8..15 are answered by two separate queries.
                case DaliCommand.DaliStdGenericCommandType.QueryGroup0To7: // 0b11000000 192
                    if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandExecuted))
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(BusCmdQueryGroup0To7(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF);
                    break;
                case DaliCommand.DaliStdGenericCommandType.QueryGroup8To15: // 0b11000001 193
                    if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandExecuted))
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(BusCmdQueryGroup8To15(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF);
                    break;
                // The random address bytes come from base-class values.
                case DaliCommand.DaliStdGenericCommandType.QueryRandomAddressH: // 0b11000010 194
                    if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandExecuted))
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(BusCmdQueryRandomAddressH(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF);
                    break;
                case DaliCommand.DaliStdGenericCommandType.QueryRandomAddressM: // 0b11000011 195
                    if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandExecuted))
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(BusCmdQueryRandomAddressM(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF);
                    break;
                case DaliCommand.DaliStdGenericCommandType.QueryRandomAddressL: // 0b11000100 196
                    if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandExecuted))
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(BusCmdQueryRandomAddressL(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF);
                    break;
                case DaliCommand.DaliStdGenericCommandType.ReadMemoryLocationFromDtr0Dtr1: // 0b11000101 197
                    // Unlike other queries, the frame is set even after a collision check.
                    // commandExecuted is then cleared.
                    if (BusCmdReadMemoryLocation(VarDtr1, VarDtr0, out var cellValue))
                    {
                        DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandExecuted);
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(cellValue, 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF);
                        commandExecuted = false;
                    }
                    break;
                // Needs the frame twice, and BusCmdSetShortAddress acts only on a simulator
                // device.
                case DaliCommand.DaliStdGenericCommandType.SetShortAddressFromDtr0:
                    if (interpretation.IsSentTwice)
                        BusCmdSetShortAddress(VarDtr0);
                    break;
                case DaliCommand.DaliStdGenericCommandType.EnableWriteMemory:
                    if (interpretation.IsSentTwice)
                        BusCmdEnableWriteMemory();
                    break;
                #region Application extended commands
                case DaliCommand.DaliStdGenericCommandType.ApplicationExtendedCommand0: // 0b11100000 224
                case DaliCommand.DaliStdGenericCommandType.ApplicationExtendedCommand1:
                case DaliCommand.DaliStdGenericCommandType.ApplicationExtendedCommand2:
                case DaliCommand.DaliStdGenericCommandType.ApplicationExtendedCommand3:
                case DaliCommand.DaliStdGenericCommandType.ApplicationExtendedCommand4:
                case DaliCommand.DaliStdGenericCommandType.ApplicationExtendedCommand5:
                case DaliCommand.DaliStdGenericCommandType.ApplicationExtendedCommand6:
                case DaliCommand.DaliStdGenericCommandType.ApplicationExtendedCommand7:
                case DaliCommand.DaliStdGenericCommandType.ApplicationExtendedCommand8:
                case DaliCommand.DaliStdGenericCommandType.ApplicationExtendedCommand9:
                case DaliCommand.DaliStdGenericCommandType.ApplicationExtendedCommand10:
                case DaliCommand.DaliStdGenericCommandType.ApplicationExtendedCommand11:
                case DaliCommand.DaliStdGenericCommandType.ApplicationExtendedCommand12:
                case DaliCommand.DaliStdGenericCommandType.ApplicationExtendedCommand13:
                case DaliCommand.DaliStdGenericCommandType.ApplicationExtendedCommand14:
                case DaliCommand.DaliStdGenericCommandType.ApplicationExtendedCommand15:
                case DaliCommand.DaliStdGenericCommandType.ApplicationExtendedCommand16:
                case DaliCommand.DaliStdGenericCommandType.ApplicationExtendedCommand17:
                case DaliCommand.DaliStdGenericCommandType.ApplicationExtendedCommand18:
                case DaliCommand.DaliStdGenericCommandType.ApplicationExtendedCommand19:
                case DaliCommand.DaliStdGenericCommandType.ApplicationExtendedCommand20:
                case DaliCommand.DaliStdGenericCommandType.ApplicationExtendedCommand21:
                case DaliCommand.DaliStdGenericCommandType.ApplicationExtendedCommand22:
                case DaliCommand.DaliStdGenericCommandType.ApplicationExtendedCommand23:
                case DaliCommand.DaliStdGenericCommandType.ApplicationExtendedCommand24:
                case DaliCommand.DaliStdGenericCommandType.ApplicationExtendedCommand25:
                case DaliCommand.DaliStdGenericCommandType.ApplicationExtendedCommand26:
                case DaliCommand.DaliStdGenericCommandType.ApplicationExtendedCommand27:
                case DaliCommand.DaliStdGenericCommandType.ApplicationExtendedCommand28:
                case DaliCommand.DaliStdGenericCommandType.ApplicationExtendedCommand29:
                case DaliCommand.DaliStdGenericCommandType.ApplicationExtendedCommand30:
                case DaliCommand.DaliStdGenericCommandType.QueryExtendedVersionNo:
                    // Extended commands reach an extension only if EnableDeviceType for an
                    // existing extension came directly before. Otherwise they are ignored and
                    // still count as executed.
                    if (_currentEnabledDeviceType != DaliRealBallastDeviceType.None && _ballastExtensions.TryGetValue(_currentEnabledDeviceType, out var ext))
                        commandExecuted = ext.ExecuteInterpretation(interpretation, devices);
                    break;
                    #endregion
            }
            return commandExecuted;
        }

        /// <summary>
        /// Decodes the DTR0 byte into a short address. A byte that does not decode leaves the
        /// address unchanged.
        /// </summary>
        private void BusCmdSetShortAddress(byte shortAddress)
        {
            var actShortAddress = (byte)0;
            // commands just taken from interpretation are not transparency ready
            if (IsSimulatorDevice)
                if (DaliCommand.ExtractBallastShortAddressFromQueryResult(shortAddress, ref actShortAddress))
                    VarShortAddress = actShortAddress;
        }

        /// <summary>
        /// Runs special commands. DTR and search address commands store their data byte; Compare,
        /// VerifyShortAddress and QueryShortAddress may answer with a frame; EnableDeviceType
        /// reports its result through nextEnabledDeviceType.
        /// </summary>
        private bool ExecuteInterpretationSpecialCommands(DaliCommandInterpretation interpretation, DaliRealDevices devices, ref DaliRealBallastDeviceType nextEnabledDeviceType)
        {
            var commandExecuted = true;
            var specialCommand = (DaliCommand.DaliStdSpecialCommandType)(byte)interpretation.Command;
            switch (specialCommand)
            {
                // DTR0..DTR2 keep the command's first data byte for later commands.
                case DaliCommand.DaliStdSpecialCommandType.Dtr0:
                    VarDtr0 = interpretation.Data[0];
                    break;
                case DaliCommand.DaliStdSpecialCommandType.Dtr1:
                    VarDtr1 = interpretation.Data[0];
                    break;
                case DaliCommand.DaliStdSpecialCommandType.Dtr2:
                    VarDtr2 = interpretation.Data[0];
                    break;
                // Terminate acts on a single frame, while Initialise needs two.
                case DaliCommand.DaliStdSpecialCommandType.Terminate:
                    BusCmdInitialise(InitialisationState.Disabled);
                    break;
                case DaliCommand.DaliStdSpecialCommandType.Initialise:
                    if (interpretation.IsSentTwice)
                        BusCmdInitialise(InitialisationState.Enabled);
                    break;
                case DaliCommand.DaliStdSpecialCommandType.Randomise:
                    // Randomise runs only if sent twice and not suppressed by the device
                    // collection.
                    if (interpretation.IsSentTwice && !devices.IgnoreRandomizeDeviceCommand)
                        BusCmdRandomise();
                    break;
                case DaliCommand.DaliStdSpecialCommandType.Compare:
                    // The three search bytes form a 24-bit address. For example, H 0x12, M 0x34
                    // and L 0x56 give 0x123456.
                    var searchAddress = (uint)(VarSearchAddressH << 16) | (uint)(VarSearchAddressM << 8) | VarSearchAddressL;
                    // A match is answered with 0xFF.
                    if (BusCmdCompare(searchAddress))
                    {
                        if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandExecuted))
                            devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(0xFF, 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF);
                    }
                    break;
                // Withdraw uses the base-class search address.
                case DaliCommand.DaliStdSpecialCommandType.Withdraw:
                    BusCmdWithdraw(VarSearchAddress);
                    break;
                case DaliCommand.DaliStdSpecialCommandType.SearchAddressH:
                    // The search address bytes are kept separately and combined by Compare.
                    VarSearchAddressH = interpretation.Data[0];
                    break;
                case DaliCommand.DaliStdSpecialCommandType.SearchAddressM:
                    VarSearchAddressM = interpretation.Data[0];
                    break;
                case DaliCommand.DaliStdSpecialCommandType.SearchAddressL:
                    VarSearchAddressL = interpretation.Data[0];
                    break;
                case DaliCommand.DaliStdSpecialCommandType.ProgrammShortAddress:
                    var shortAddress_01011010 = interpretation.Data[0];
                    // 0xFF is the start value, overwritten only when the byte decodes.
                    var actShortAddress_01011010 = (byte)0xFF;

                    // The short address is taken only if it decodes. Otherwise nothing is
                    // programmed.
                    if (DaliCommand.ExtractBallastShortAddressFromQueryResult(shortAddress_01011010, ref actShortAddress_01011010))
                    {
                        // Programming targets the ballast selected by the search address.
                        BusCmdProgramShortAddress(VarSearchAddress, actShortAddress_01011010);
                    }
                    break;
                case DaliCommand.DaliStdSpecialCommandType.VerifyShortAddress:
                    // The verify result comes from the command's address.
                    var addr = BusCmdVerifyShortAddress(interpretation.Address);
                    // A verify result of 0 means no match, so no answer is sent.
                    if (addr != 0)
                    {
                        if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandExecuted))
                            devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(addr, 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF);
                    }
                    break;
                case DaliCommand.DaliStdSpecialCommandType.QueryShortAddress:
                    byte shortAddress_01011101;
                    // A reply is sent only when the query finds a short address for the search
                    // address.
                    if (BusCmdQueryShortAddress(VarSearchAddress, out shortAddress_01011101))
                    {
                        if (!DaliRealDevice.CheckResponseFrameForCollision(devices.SendResponseFrame, ref commandExecuted))
                            devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(shortAddress_01011101, 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF);
                    }
                    break;
                case DaliCommand.DaliStdSpecialCommandType.EnableDeviceType: // 0b11000001 193
                    // The result goes back to ExecuteInterpretation, which stores it after the
                    // command.
                    nextEnabledDeviceType = BusCmdEnableDeviceType(interpretation.Data[0]);
                    break;
                // Ping changes nothing and counts as executed.
                case DaliCommand.DaliStdSpecialCommandType.Ping:
                    break;
            }

            return commandExecuted;
        }

        private DaliRealBallastDeviceType BusCmdEnableDeviceType(byte type)
        {
            // Only types 0..9 that have an extension created become enabled. Anything else yields
            // None.
            if (type <= 9)
            {
                // The type byte is cast straight to the enum, so its numeric values are the device
                // type numbers.
                var deviceType = (DaliRealBallastDeviceType)type;
                if (_ballastExtensions.ContainsKey(deviceType))
                {
                    return deviceType;
                }
            }
            return DaliRealBallastDeviceType.None;
        }

        /// <summary>
        /// Drops any enabled type at once, outside the one-command cycle.
        /// </summary>
        internal override void ResetEnabledDeviceType()
        {
            _currentEnabledDeviceType = DaliRealBallastDeviceType.None;
        }

        /// <summary>
        /// Returns null when no Dt8 entry exists or the entry is of another class.
        /// </summary>
        protected DaliRealBallastExtensionDt8 GetExistingDt8Extension()
        {
            if (_ballastExtensions.TryGetValue(DaliRealBallastDeviceType.Dt8ColorControl, out var extension))
            {
                return extension as DaliRealBallastExtensionDt8;
            }
            return null;
        }

        /// <summary>
        /// Answers the whole status byte.
        /// </summary>
        protected byte BusCmdQueryStatus()
        {
            return PropObjStatus.Value;
        }

        protected byte BusCmdQueryLampFailure()
        {
            return (byte)(VarIsLampFailure ? 1 : 0);
        }

        protected byte BusCmdQueryLampPowerOn()
        {
            return (byte)(VarIsLampOn ? 1 : 0);
        }

        protected byte BusCmdQueryLimitError()
        {
            return (byte)(VarIsLimitError ? 1 : 0);
        }

        protected byte BusCmdQueryResetState()
        {
            return (byte)(VarIsResetState ? 1 : 0);
        }

        /// <summary>
        /// Answers 1 while IsUnaddressed reports true.
        /// </summary>
        protected byte BusCmdQueryMissingShortAddress()
        {
            return (byte)(IsUnaddressed() ? 1 : 0);
        }

        protected byte BusCmdQueryVersionNo()
        {
            return PropObjVersionNo.Value;
        }

        protected byte BusCmdQueryContentDtr0()
        {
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

        protected int BusCmdQueryDeviceType()
        {
            if (_ballastExtensions.Count > 1)
            {
                // Several extensions answer 255. An empty dictionary falls through to -1, so no
                // reply is sent.
                return 255;
            }
            // With exactly one extension, its type number is returned.
            foreach (var key in _ballastExtensions.Keys)
            {
                return (int)key;
            }
            return -1;
        }

        protected byte BusCmdQueryPhysicalMinimum()
        {
            return VarPhm;
        }

        protected byte BusCmdQueryPowerFailure()
        {
            return (byte)(VarIsPowerCycleSeen ? 1 : 0);
        }

        protected byte BusCmdQueryOperatingMode()
        {
            return VarOperatingMode;
        }

        protected byte BusCmdQueryLightSourceType()
        {
            return PropObjLightSourceType.Value;
        }

        protected byte BusCmdQueryCurrentLevel()
        {
            return VarCurrentLevel;
        }

        protected byte BusCmdQueryMaxLevel()
        {
            return VarMaxLevel;
        }

        protected byte BusCmdQueryMinLevel()
        {
            return VarMinLevel;
        }

        protected byte BusCmdQueryPowerOnLevel()
        {
            return VarPowerOnLevel;
        }

        protected byte BusCmdQuerySystemFailureLevel()
        {
            return VarSystemFailureLevel;
        }

        protected byte BusCmdQueryFadeTimeFadeRate()
        {
            // Fade time goes in the high nibble and fade rate in the low nibble. For example, time
            // 3 and rate 7 give 0x37.
            return (byte)((VarFadeTime << 4) | VarFadeRate);
        }

        protected byte BusCmdQueryManufacturerSpecificMode()
        {
            return PropObjManufacturerSpecificMode.Value;
        }

        protected byte BusCmdQueryNextDeviceType()
        {
            return 254;
        }

        protected byte BusCmdQueryExtendedFadeTime()
        {
            return PropObjExtendedFadeTime.Value;
        }

        protected byte BusCmdQueryExtendedVersionNo()
        {
            return 0; // not handled in interpretation of til 20200718
        }

        protected byte BusCmdQueryControlGearFailure()
        {
            return (byte)(VarIsControlGearFailure ? 1 : 0);
        }

        /// <summary>
        /// Reports the scene level for scenes 0..15. Other numbers return false with value 0, so no
        /// reply is sent.
        /// </summary>
        protected bool BusCmdQuerySceneLevelX(byte scene, out byte value)
        {
            value = 0;
            if (scene < PropObjScenes.Count)
            {
                value = PropObjScenes[scene].Value;
                return true;
            }

            return false;
        }

        protected byte BusCmdQueryGroup0To7()
        {
            // Groups 0..7 are the low byte of the 16-bit membership mask.
            return (byte)(VarGearGroups & 0xFF);
        }

        protected byte BusCmdQueryGroup8To15()
        {
            // Groups 8..15 are the second byte of the mask.
            return (byte)((VarGearGroups >> 8) & 0xFF);
        }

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

        /// <summary>
        /// Reads a memory bank cell, with the bank from the first argument and the cell from the
        /// second; ExecuteInterpretation passes DTR1 and DTR0. A missing bank list, bank or cell,
        /// or an index out of range, returns false.
        /// </summary>
        protected bool BusCmdReadMemoryLocation(byte bankIndex, byte cellIndex, out byte value)
        {
            value = 0;
            if (MemoryBanks == null)
                return false;

            if (bankIndex >= MemoryBanks.Count)
                return false;

            var bank = MemoryBanks[bankIndex];

            if (bank == null)
                return false;
            if (cellIndex >= bank.Count)
                return false;
            // Cell index 0xFF is refused even when the bank is larger.
            if (cellIndex >= 0xFF)
                return false;
            if (bank[cellIndex] == null)
                return false;

            // A cell with no value answers 0.
            if (!bank[cellIndex].Value.HasValue)
                value = 0; // not correct, should be 0xFF according to Dali Norm
            else
                value = bank[cellIndex].Value.Value;

            // DTR0 is advanced after each successful read, so repeated reads walk through
            // consecutive cells.
            VarDtr0++;
            // A false return leaves DTR0 unchanged, and the caller sends no frame.
            return true;
        }

        protected void BusCmdEnableWriteMemory()
        {
        }
        #endregion

        /// <summary>
        /// Stores the clamped current level as Confirmed and returns it. For example, with min 20
        /// and max 200, 5 gives 20 and 0 stays 0.
        /// </summary>
        internal byte UpdateCurrentLevelPropConsiderMinMax(byte currentLevel)
        {
            // The same clamping is applied as for the target: 0 stays off, and anything else is
            // forced into min..max.
            if (currentLevel == 0)
                PropObjCurrentLevel.Value = currentLevel;
            else if (currentLevel < VarMinLevel)
                PropObjCurrentLevel.Value = VarMinLevel;
            else if (currentLevel > VarMaxLevel)
                PropObjCurrentLevel.Value = VarMaxLevel;
            else
                PropObjCurrentLevel.Value = currentLevel;

            // Set explicitly, since Value was assigned directly.
            PropObjCurrentLevel.State = DaliBaseProperty.ValueState.Confirmed;

            // hold value, that ballast can be switched on again (for darkness sensors switching off luminaires in groups)
            if (_fadeTimeCalcType == FadeTimeCalcType.ByFadeRateFor200Ms)
                VarLastActiveLevel = PropObjCurrentLevel.Value;

            return PropObjCurrentLevel.Value;
        }

        /// <summary>
        /// Adds an extension for each listed type. Existing extensions are kept, and a null set
        /// changes nothing.
        /// </summary>
        internal void UpdateDeviceTypeExtensions(HashSet<DaliRealBallastDeviceType> ballastDeviceTypes)
        {
            if (ballastDeviceTypes != null)
            {
                foreach (var type in ballastDeviceTypes)
                {
                    CreateAndAddBallastExtension(type);
                }
            }
        }

        /// <summary>
        /// Describes scene sceneNo for the current colour type: luminance percent, colour
        /// temperature, or hue, saturation and luminance. Each value comes with a flag saying
        /// whether the scene sets it.
        /// </summary>
        internal void GetCurrentSceneValue(byte sceneNo, out double hue, out double saturation, out double luminance,
            out uint temperatureKelvin,
            out bool hueActive, out bool saturationActive, out bool luminanceActive, out bool temperatureKelvinActive)
        {
            hue = 0;
            saturation = 0;
            luminance = 0;
            temperatureKelvin = 0;

            hueActive = false;
            saturationActive = false;
            luminanceActive = false;
            temperatureKelvinActive = false;

            // Scene numbers of 16 or more leave all outputs at zero and inactive.
            if (sceneNo >= 16)
                return;

            switch (CurrentColorType)
            {
                case ColorType.Intensity:
                    // A scene level of 0xFF leaves luminance inactive.
                    if (PropObjScenes[sceneNo].Value != 0xFF)
                    {
                        luminance = DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, PropObjScenes[sceneNo].Value);
                        luminanceActive = true;
                    }
                    break;
                case ColorType.ColorTc:
                    var dt8 = GetExistingDt8Extension();
                    if (dt8 != null)
                    {
                        // Temperature and level are reported independently, each only if the scene
                        // sets it.
                        var tcMirek = dt8.PropObjColorTcScenes[sceneNo].Value;
                        if (tcMirek!=DaliSpecialBallastDt8Basic.ColorTcTemperatureInvalid)
                        {
                            temperatureKelvin = DaliGeneric.MirekToKelvin(tcMirek);
                            temperatureKelvinActive = true;
                        }
                        if (PropObjScenes[sceneNo].Value != 255)
                        {
                            luminance = DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, PropObjScenes[sceneNo].Value);
                            luminanceActive = true;
                        }
                    }
                    break;
                case ColorType.ColorRgb:
                    dt8 = GetExistingDt8Extension();
                    if (dt8 != null)
                    {
                        // The white channel is discarded, so only R, G and B decide.
                        DaliGeneric.UIntToRgbw(dt8.PropObjColorRgbwScenes[sceneNo].Value, out var targetR, out var targetG, out var targetB, out _);
                        // HSL is reported only when no channel is masked. Otherwise the plain
                        // scene level is used if it is set.
                        if (targetR != 255 && targetG != 255 && targetB != 255)
                        {
                            // abs level from arc code rgb
                            var r = DaliGeneric.ConvertArcByteToDouble(CurrentDimmingCurve, targetR);
                            var g = DaliGeneric.ConvertArcByteToDouble(CurrentDimmingCurve, targetG);
                            var b = DaliGeneric.ConvertArcByteToDouble(CurrentDimmingCurve, targetB);
                            // The channel doubles from the curve are converted to hue, saturation
                            // and luminance together.
                            DaliGeneric.RgbToHsl(r, g, b, out hue, out saturation, out luminance);
                            hueActive = saturationActive = luminanceActive = true;
                        }
                        else if (PropObjScenes[sceneNo].Value != 0xFF)
                        {
                            luminance = DaliGeneric.ConvertArcByteToPercent(CurrentDimmingCurve, PropObjScenes[sceneNo].Value);
                            luminanceActive = true;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Fade duration depends on the calc type. ByFadeTime uses the configured fade time,
        /// ByFadeRateFor200Ms fixes 200 ms, and ByFadeRateImmediately gives 0.
        /// </summary>
        internal long GetCurrentFadeDurationInMs()
        {
            long durationInMs = 0;
            switch (_fadeTimeCalcType) // only for Fade when receiving DACP by bus
            {
                case FadeTimeCalcType.ByFadeTime:
                    durationInMs = CalculatedFadeTimeInMs;
                    break;
                case FadeTimeCalcType.ByFadeRateFor200Ms:
                    durationInMs = SteppingTimeInMs;
                    break;
                case FadeTimeCalcType.ByFadeRateImmediately:
                    break;
            }

            return durationInMs;
        }

        internal void CreateAndAddBallastExtension(DaliRealBallastDeviceType ballastDeviceType)
        {
            // Each device type gets one extension. Types other than Dt6 and Dt8 are not created.
            if (_ballastExtensions.ContainsKey(ballastDeviceType))
                return;

            switch (ballastDeviceType)
            {
                case DaliRealBallastDeviceType.Dt6LedModules:
                    _ballastExtensions.Add(ballastDeviceType, new DaliRealBallastExtensionDt6(this));
                    break;
                case DaliRealBallastDeviceType.Dt8ColorControl:
                    _ballastExtensions.Add(ballastDeviceType, new DaliRealBallastExtensionDt8(this));
                    break;
            }
        }

        internal void StopFading()
        {
        }

        /// <summary>
        /// Moves PropObjValuesInitialized from Initializing to basic or complete initialisation as
        /// property reads finish. The complete and failed states are final here.
        /// </summary>
        internal override void UpdateDeviceValuesAreInitialized()
        {
            // The stored byte is read as a ValuesInitializationState.
            switch ((ValuesInitializationState)PropObjValuesInitialized.Value)
            {
                case ValuesInitializationState.Initializing:
                    // A status read that fails with a config present still counts as basic
                    // initialisation. Complete initialisation requires groups and actual level to
                    // be confirmed or failed, with no pending instant update.
                    if (HasConfig && PropObjStatus.State == DaliBaseProperty.ValueState.Error)
                        PropObjValuesInitialized.SetValue((byte)ValuesInitializationState.BasicInitializationIsDone, DaliBaseProperty.ValueState.Confirmed);
                    else if (HasConfig &&
                        (PropObjMemberOfGroups.State == DaliBaseProperty.ValueState.Confirmed || PropObjMemberOfGroups.State == DaliBaseProperty.ValueState.Error) &&
                        PropObjMemberOfGroups.InstantUpdate == DaliBaseProperty.InstantUpdateType.None &&
                        (PropObjActualLevel.State == DaliBaseProperty.ValueState.Confirmed || PropObjActualLevel.State == DaliBaseProperty.ValueState.Error) &&
                        PropObjActualLevel.InstantUpdate == DaliBaseProperty.InstantUpdateType.None)
                        PropObjValuesInitialized.SetValue((byte)ValuesInitializationState.CompleteInitializationIsDone, DaliBaseProperty.ValueState.Confirmed);
                    break;
                case ValuesInitializationState.BasicInitializationIsDone:
                    // This is reached from basic initialisation once a later status read is
                    // confirmed.
                    if (HasConfig && PropObjStatus.State == DaliBaseProperty.ValueState.Confirmed)
                        PropObjValuesInitialized.SetValue((byte)ValuesInitializationState.CompleteInitializationIsDone, DaliBaseProperty.ValueState.Confirmed);
                    break;
                case ValuesInitializationState.CompleteInitializationIsDone:
                    break;
                case ValuesInitializationState.InitializationFailed:
                    break;
            }
        }

        /// <summary>
        /// Prepares the next periodic status read.
        /// </summary>
        internal override void PrepareReadStateProperty(long refreshIntervalInSeconds, bool isAutoAddressing)
        {
            // The status is always reread. The random address is reread only during
            // auto-addressing.
            PropObjStatus.State = DaliBaseProperty.ValueState.WaitForConfirmation; // read again! needed for busCmdlevelLoad
            if (isAutoAddressing)
                PropObjRandomAddress.State = DaliBaseProperty.ValueState.WaitForConfirmation; // read again! needed for busCmdlevelLoad

            // Schedules the next status check from the refresh interval.
            RefreshNextStatusCheckTime(refreshIntervalInSeconds);
        }

        /// <summary>
        /// Adds the ballast's level and fade settings to the base set of properties marked for
        /// reading again.
        /// </summary>
        internal override void MarkPropertiesForReload()
        {
            base.MarkPropertiesForReload();

            PropObjActualLevel.State = DaliBaseProperty.ValueState.WaitForConfirmation;

            PropObjPowerOnLevel.State = DaliBaseProperty.ValueState.WaitForConfirmation;
            PropObjSystemFailureLevel.State = DaliBaseProperty.ValueState.WaitForConfirmation;

            PropObjMinLevel.State = DaliBaseProperty.ValueState.WaitForConfirmation;
            PropObjMaxLevel.State = DaliBaseProperty.ValueState.WaitForConfirmation;

            PropObjFadeTime.State = DaliBaseProperty.ValueState.WaitForConfirmation;
            PropObjFadeRate.State = DaliBaseProperty.ValueState.WaitForConfirmation;
        }

        /// <summary>
        /// Colour modes. Intensity is 0 and is the constructor default.
        /// </summary>
        internal enum ColorType
        {
            Intensity = 0,
            ColorTc = 1,
            ColorRgb = 2,
        }

        /// <summary>
        /// Fade duration modes read by GetCurrentFadeDurationInMs.
        /// </summary>
        private enum FadeTimeCalcType
        {
            ByFadeTime = 0,
            ByFadeRateFor200Ms = 1,
            ByFadeRateImmediately = 2,
        }
    }
}
