/*
 * Keeps the colour state of one DALI light as DaliDeviceProperty objects: temporary, report and
 * actual colour values, colour temperature limits, feature flags and 16 scene slots each for
 * colour temperature and RGBW. ProcessCommand handles bus commands: it reads DTR0 to DTR2 from the
 * device, stores temporary values and records a temporary colour type. An Activate command pushes
 * those values to the device's colour logic according to DeviceMode. OnPropertyChanged sets that
 * mode from the init colour type and keeps limits and support flags in step with the Kelvin range
 * and the features byte. Scene methods move temporary values into scene slots and clear the
 * pending type.
 */
using Torverex.Dali.Engine;
using Torverex.Generic.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using static Torverex.Dali.DaliDevicePropertyIds;
using static Torverex.Dali.DaliGeneric;

namespace Torverex.Dali.DDCMLight
{
    /// <summary>
    /// Holds the colour state for the DDCMLight instance passed to the base constructor. Device,
    /// used throughout, comes from that base and must be ready before this constructor runs,
    /// because every property is built against Device.Properties.
    /// </summary>
    internal sealed class DDCMLight14Bit : DDCMLightExtension
    {
        #region Properties

        /// <summary>
        /// A byte flag, 0 or 1, derived again from bit 1 of the colour type features whenever a
        /// byte-typed features value arrives in OnPropertyChanged.
        /// </summary>
        internal readonly DaliDeviceProperty PropDt8SupportColorTemperature;

        /// <summary>
        /// Set to 1 when the features report at least one RGBWAF channel (bits 5 to 7 non-zero),
        /// otherwise 0. It is written only from OnPropertyChanged.
        /// </summary>
        internal readonly DaliDeviceProperty PropDt8SupportColorRgb;

        /// <summary>
        /// When this equals 1, ActivateColor blends the temporary white level into red, green and
        /// blue instead of ignoring white.
        /// </summary>
        internal readonly DaliDeviceProperty PropDt8ColorRgbwInterpretationMode;

        /// <summary>
        /// Changes to this property drive OnPropertyChanged: 1 enters colour temperature mode, 3
        /// enters RGB colour mode, and any other value falls back to no colour mode.
        /// </summary>
        internal readonly DaliDeviceProperty PropDt8InitColorType;

        /// <summary>
        /// The raw feature byte: bit 0 is xy, bit 1 is colour temperature, and bits 2 to 4 and 5 to
        /// 7 are channel counts. The static helpers below decode it, and QueryColorTypeFeatures
        /// returns it unchanged.
        /// </summary>
        internal readonly DaliDeviceProperty PropDt8ColorTypeFeatures;

        /// <summary>
        /// Physical limits in mirek. They are filled from the device's Kelvin minimum (warmest) and
        /// Kelvin maximum (coolest), and the user limits are set to the same values at that time.
        /// </summary>
        internal readonly GenericUInt32DaliDeviceProperty PropDt8ColorTemperatureTcPhysicalWarmest_Generic;

        internal readonly GenericUInt32DaliDeviceProperty PropDt8ColorTemperatureTcPhysicalCoolest_Generic;

        /// <summary>
        /// User limits in mirek. They are also set from the Kelvin minimum and maximum and by
        /// StoreColorTemperatureTcLimit. The physical warmest setter pulls the warmest limit down
        /// when it lies above the new physical value.
        /// </summary>
        internal readonly GenericUInt32DaliDeviceProperty PropDt8ColorTemperatureTcWarmest_Generic;

        internal readonly GenericUInt32DaliDeviceProperty PropDt8ColorTemperatureTcCoolest_Generic;

        internal readonly DaliDeviceProperty PropDt8RgbwafControl;

        internal readonly DaliDeviceProperty PropDt8AssignedColor;

        /// <summary>
        /// Each colour has a temporary level written by commands and a report level mirrored at the
        /// same time. Both start at 255, which ActivateColor treats as no value.
        /// </summary>
        internal readonly DaliDeviceProperty PropDt8TemporaryRedDimLevel;

        internal readonly DaliDeviceProperty PropDt8ReportRedDimLevel;

        internal readonly DaliDeviceProperty PropDt8RedDimLevel;

        internal readonly DaliDeviceProperty PropDt8TemporaryGreenDimLevel;

        internal readonly DaliDeviceProperty PropDt8ReportGreenDimLevel;

        internal readonly DaliDeviceProperty PropDt8GreenDimLevel;

        internal readonly DaliDeviceProperty PropDt8TemporaryBlueDimLevel;

        internal readonly DaliDeviceProperty PropDt8ReportBlueDimLevel;

        internal readonly DaliDeviceProperty PropDt8BlueDimLevel;

        internal readonly DaliDeviceProperty PropDt8TemporaryWhiteDimLevel;

        internal readonly DaliDeviceProperty PropDt8ReportWhiteDimLevel;

        internal readonly DaliDeviceProperty PropDt8WhiteDimLevel;

        /// <summary>
        /// Temporary colour temperature in mirek. 0xFFFF means unset, so ActivateColor skips it and
        /// SetTemporaryColorTemperatureTc does not copy it to the actual value.
        /// </summary>
        internal readonly GenericUInt32DaliDeviceProperty PropDt8TemporaryColorTemperatureTc_Generic;

        internal readonly GenericUInt32DaliDeviceProperty PropDt8ReportColorTemperatureTc;

        /// <summary>
        /// Actual colour temperature. SetTemporaryColorTemperatureTc writes it as soon as a
        /// non-0xFFFF value arrives, and CopyTemporaryToActualColorType writes it for type 1.
        /// </summary>
        internal readonly GenericUInt32DaliDeviceProperty PropDt8ColorTemperatureTc;

        /// <summary>
        /// Byte form of the Dt8ColorType chosen by the last temporary-setting command. ColorSceneX
        /// and the copy methods branch on 1 and 3, and 0xFF marks that nothing is pending after a
        /// scene store or removal.
        /// </summary>
        internal readonly DaliDeviceProperty PropDt8TemporaryColorType;

        /// <summary>
        /// Read and written through PropDt8ReportColorType. The copy methods set it to 0xFF when
        /// the temporary type is neither 1 nor 3.
        /// </summary>
        internal readonly DaliDeviceProperty PropDt8ReportColorType_Generic;

        internal readonly DaliDeviceProperty PropDt8Scene0To15ColorType;

        internal readonly DaliDeviceProperty PropDt8Scene0To15ColorValue;

        internal readonly DaliDeviceProperty PropDt8PowerOnColorType;

        internal readonly GenericUInt32DaliDeviceProperty PropDt8PowerOnColorValue;

        internal readonly DaliDeviceProperty PropDt8SystemFailureColorType;

        internal readonly GenericUInt32DaliDeviceProperty PropDt8SystemFailureColorValue;

        /// <summary>
        /// Bits 6 and 7 are exposed through the two bool accessors below, and the whole byte
        /// answers QueryGearFeaturesStatus.
        /// </summary>
        internal readonly DaliDeviceProperty PropDt8GearFeaturesStatus;

        internal readonly DaliDeviceProperty PropDt8ColorStatus;

        /// <summary>
        /// Sixteen entries indexed by scene number 0 to 15, created once in the constructor. A
        /// scene number above 15 makes the list indexer in ColorSceneX and
        /// HandleRemoveFromColorScene throw ArgumentOutOfRangeException.
        /// </summary>
        internal readonly List<GenericUInt32DaliDeviceProperty> PropDt8ColorTemperatureTcScenes = new List<GenericUInt32DaliDeviceProperty>();

        /// <summary>
        /// RGBW scene slots with the same layout as the colour temperature list. Each holds one
        /// uint built by RgbwToUInt, or UInt32.MaxValue after a removal or reset.
        /// </summary>
        internal readonly List<GenericUInt32DaliDeviceProperty> PropDt8ColorRgbwScenes = new List<GenericUInt32DaliDeviceProperty>();

        protected bool PropDt8GearFeaturesStatus_PrimaryDimLevelLockedByContext
        {
            get => PropDt8GearFeaturesStatus.Value.GetOneBit(6);
            set
            {
                // Returning early when the bit already matches avoids rewriting the property and
                // forcing its stability to Stable when nothing changes.
                if (PropDt8GearFeaturesStatus.Value.GetOneBit(6) == value) return;
                // The byte is widened to int for SetOneBit and cast back to byte before storing,
                // so only the low eight bits survive.
                PropDt8GearFeaturesStatus.SetDaliDeviceProperty((byte)((int)PropDt8GearFeaturesStatus.Value).SetOneBit(6, value), DaliDeviceProperty.DataAreaStability.Stable, false);
            }
        }

        protected bool PropDt8GearFeaturesStatus_LockOnPreLevel
        {
            get => PropDt8GearFeaturesStatus.Value.GetOneBit(7);
            set
            {
                // Same skip-if-unchanged pattern as bit 6, applied to bit 7.
                if (PropDt8GearFeaturesStatus.Value.GetOneBit(7) == value) return;
                PropDt8GearFeaturesStatus.SetDaliDeviceProperty((byte)((int)PropDt8GearFeaturesStatus.Value).SetOneBit(7, value), DaliDeviceProperty.DataAreaStability.Stable, false);
            }
        }

        /// <summary>
        /// These uint wrappers write through SetDaliDeviceProperty with Stable, so assigning one
        /// also marks the value stable. Reads return the stored value directly.
        /// </summary>
        protected uint PropDt8TemporaryColorTemperatureTc
        {
            get => PropDt8TemporaryColorTemperatureTc_Generic.Value;
            set => PropDt8TemporaryColorTemperatureTc_Generic.SetDaliDeviceProperty(value, DaliDeviceProperty.DataAreaStability.Stable, false);
        }

        protected uint PropDt8ColorTemperatureTcWarmest
        {
            get => PropDt8ColorTemperatureTcWarmest_Generic.Value;
            set => PropDt8ColorTemperatureTcWarmest_Generic.SetDaliDeviceProperty(value, DaliDeviceProperty.DataAreaStability.Stable, false);
        }

        protected uint PropDt8ColorTemperatureTcCoolest
        {
            get => PropDt8ColorTemperatureTcCoolest_Generic.Value;
            set => PropDt8ColorTemperatureTcCoolest_Generic.SetDaliDeviceProperty(value, DaliDeviceProperty.DataAreaStability.Stable, false);
        }

        protected uint PropDt8ColorTemperatureTcPhysicalCoolest
        {
            get => PropDt8ColorTemperatureTcPhysicalCoolest_Generic.Value;
            set
            {
                PropDt8ColorTemperatureTcPhysicalCoolest_Generic.SetDaliDeviceProperty(value, DaliDeviceProperty.DataAreaStability.Stable, false);
                // After storing the new physical coolest, both physical limits are handed to the
                // two-argument SetDaliDeviceProperty of the coolest user limit.
                PropDt8ColorTemperatureTcCoolest_Generic.SetDaliDeviceProperty(PropDt8ColorTemperatureTcPhysicalCoolest_Generic.Value, PropDt8ColorTemperatureTcPhysicalWarmest_Generic.Value);
            }
        }

        protected uint PropDt8ColorTemperatureTcPhysicalWarmest
        {
            get => PropDt8ColorTemperatureTcPhysicalWarmest_Generic.Value;
            set
            {
                PropDt8ColorTemperatureTcPhysicalWarmest_Generic.SetDaliDeviceProperty(value, DaliDeviceProperty.DataAreaStability.Stable, false);
                PropDt8ColorTemperatureTcCoolest_Generic.SetDaliDeviceProperty(PropDt8ColorTemperatureTcPhysicalCoolest_Generic.Value, PropDt8ColorTemperatureTcPhysicalWarmest_Generic.Value);
                // Example: setting the physical warmest to 370 while the user warmest is 400 makes
                // the user warmest 370. A user warmest of 350 is left unchanged. The assignment
                // goes through the wrapper, so the new warmest is marked Stable.
                if(PropDt8ColorTemperatureTcPhysicalWarmest < PropDt8ColorTemperatureTcWarmest)
                {
                    PropDt8ColorTemperatureTcWarmest = PropDt8ColorTemperatureTcPhysicalWarmest;
                }
            }
        }

        /// <summary>
        /// Bit 0 of the colour temperature support property. This property can be set only from inside this
        /// class.
        /// </summary>
        internal bool PropDt8SupportColorTemperature_SupportColorTemperature
        {
            get => PropDt8SupportColorTemperature.Value.GetOneBit(0);
            private set
            {
                if (PropDt8SupportColorTemperature.Value.GetOneBit(0) == value) return;
                // Only this class can change the flag. It is rewritten only when bit 0 differs,
                // and is then marked Stable.
                PropDt8SupportColorTemperature.SetDaliDeviceProperty((byte)((int)PropDt8SupportColorTemperature.Value).SetOneBit(0, value), DaliDeviceProperty.DataAreaStability.Stable, false);
            }
        }

        /// <summary>
        /// Unlike the other wrappers, the setter assigns Value directly instead of calling
        /// SetDaliDeviceProperty, so no stability argument is passed.
        /// </summary>
        internal byte PropDt8ReportColorType
        {
            get => PropDt8ReportColorType_Generic.Value;
            set => PropDt8ReportColorType_Generic.Value = value;
        }
        #endregion

        /// <summary>
        /// Builds every fixed property against Device.Properties, then creates the two sets of
        /// scene slots. Each arguments list runs from the property id and stabilities to a start
        /// value, a range and a change type.
        /// </summary>
        internal DDCMLight14Bit(DDCMLight baseInstance) : base(baseInstance)
        {
            // Both support flags accept only 0 or 1 and begin at 0 with Reserve stability until
            // the features byte updates them.
            PropDt8SupportColorTemperature = new DaliDeviceProperty(Device.Properties,
                PropIdDt8SupportColorTemperature, DaliDeviceProperty.DataAreaStability.Reserve,
                DaliDeviceProperty.DaliCommandSequenceType.None, DaliDeviceProperty.DaliCommandSequenceType.None,
                0, 0, 1, DaliDeviceProperty.DaliDevicePropertyChangeType.CalibrationResult, 0, true);
            PropDt8SupportColorRgb = new DaliDeviceProperty(Device.Properties, PropIdDt8SupportColorRgb,
                DaliDeviceProperty.DataAreaStability.Reserve, DaliDeviceProperty.DaliCommandSequenceType.None,
                DaliDeviceProperty.DaliCommandSequenceType.None, 0, 0, 1,
                DaliDeviceProperty.DaliDevicePropertyChangeType.CalibrationResult, 0, true);
            PropDt8ColorRgbwInterpretationMode = new DaliDeviceProperty(Device.Properties,
                PropIdDt8ColorRgbwInterpretationMode, DaliDeviceProperty.DataAreaStability.Stable,
                DaliDeviceProperty.DaliCommandSequenceType.None, DaliDeviceProperty.DaliCommandSequenceType.None,
                0, 0, 255, DaliDeviceProperty.DaliDevicePropertyChangeType.CalibrationResult, 0, false);
            PropDt8InitColorType = new DaliDeviceProperty(Device.Properties, PropIdDt8InitColorType,
                DaliDeviceProperty.DataAreaStability.Stable, DaliDeviceProperty.DaliCommandSequenceType.None,
                DaliDeviceProperty.DaliCommandSequenceType.None, 0, 0, 255,
                DaliDeviceProperty.DaliDevicePropertyChangeType.InitColorType, 0, false);
            // The features byte starts Dynamic. The instance helpers such as SupportXy answer
            // false or 0 while its stability is not Stable.
            PropDt8ColorTypeFeatures = new DaliDeviceProperty(Device.Properties, PropIdDt8ColorTypeFeatures,
                DaliDeviceProperty.DataAreaStability.Dynamic, DaliDeviceProperty.DaliCommandSequenceType.None,
                DaliDeviceProperty.DaliCommandSequenceType.QueryColorTypeFeatures, 0, 0, 255,
                DaliDeviceProperty.DaliDevicePropertyChangeType.InitColorType, 0, false);
            // The physical limits start at 0xFFFF and accept 1 to 0xFFFF.
            PropDt8ColorTemperatureTcPhysicalWarmest_Generic = new GenericUInt32DaliDeviceProperty(Device.Properties,
                PropIdDt8ColorTemperatureTcPhysicalWarmest, DaliDeviceProperty.DataAreaStability.Dynamic,
                DaliDeviceProperty.DaliCommandSequenceType.None, DaliDeviceProperty.DaliCommandSequenceType.None,
                UInt16.MaxValue, 1, UInt16.MaxValue, DaliDeviceProperty.DaliDevicePropertyChangeType.InitColorType, 0,
                false);
            PropDt8ColorTemperatureTcPhysicalCoolest_Generic = new GenericUInt32DaliDeviceProperty(
                Device.Properties, PropIdDt8ColorTemperatureTcPhysicalCoolest,
                DaliDeviceProperty.DataAreaStability.Dynamic, DaliDeviceProperty.DaliCommandSequenceType.None,
                DaliDeviceProperty.DaliCommandSequenceType.None, UInt16.MaxValue, 1, UInt16.MaxValue,
                DaliDeviceProperty.DaliDevicePropertyChangeType.InitColorType, 0, false);
            // The user warmest starts at 0xFFFE and the user coolest at 1, both within 1 to
            // 0xFFFE. Before any Kelvin data arrives, the user range therefore spans everything
            // the properties allow.
            PropDt8ColorTemperatureTcWarmest_Generic = new GenericUInt32DaliDeviceProperty(Device.Properties,
                PropIdDt8ColorTemperatureTcWarmest, DaliDeviceProperty.DataAreaStability.Dynamic,
                DaliDeviceProperty.DaliCommandSequenceType.None, DaliDeviceProperty.DaliCommandSequenceType.QueryColorTemperatureTcWarmest,
                UInt16.MaxValue - 1, 1, UInt16.MaxValue - 1,
                DaliDeviceProperty.DaliDevicePropertyChangeType.InitColorType, 0, true);
            PropDt8ColorTemperatureTcCoolest_Generic = new GenericUInt32DaliDeviceProperty(Device.Properties,
                PropIdDt8ColorTemperatureTcCoolest, DaliDeviceProperty.DataAreaStability.Dynamic,
                DaliDeviceProperty.DaliCommandSequenceType.None, DaliDeviceProperty.DaliCommandSequenceType.QueryColorTemperatureTcCoolest,
                1, 1, UInt16.MaxValue - 1, DaliDeviceProperty.DaliDevicePropertyChangeType.InitColorType, 0, true);
            PropDt8RgbwafControl = new DaliDeviceProperty(Device.Properties, PropIdDt8RgbwafControl,
                DaliDeviceProperty.DataAreaStability.Reserve, DaliDeviceProperty.DaliCommandSequenceType.QueryRgbwafControl,
                DaliDeviceProperty.DaliCommandSequenceType.None, 0, 0, 255,
                DaliDeviceProperty.DaliDevicePropertyChangeType.InitColorType, 0, false);
            PropDt8AssignedColor = new DaliDeviceProperty(Device.Properties, PropIdDt8AssignedColor,
                DaliDeviceProperty.DataAreaStability.Reserve, DaliDeviceProperty.DaliCommandSequenceType.QueryAssignedColor,
                DaliDeviceProperty.DaliCommandSequenceType.None, 0, 0, 255,
                DaliDeviceProperty.DaliDevicePropertyChangeType.InitColorType, 0, false);
            // Every dim level starts at 255 and accepts 0 to 255. ResetTemporaryRgbwDimLevels
            // writes 255 back, and ActivateColor treats it as no level.
            PropDt8TemporaryRedDimLevel = new DaliDeviceProperty(Device.Properties,
                PropIdDt8TemporaryRedDimLevel, DaliDeviceProperty.DataAreaStability.Dynamic,
                DaliDeviceProperty.DaliCommandSequenceType.None, DaliDeviceProperty.DaliCommandSequenceType.None,
                255, 0, 255, DaliDeviceProperty.DaliDevicePropertyChangeType.InitColorType, 0,
                false);
            PropDt8ReportRedDimLevel = new DaliDeviceProperty(Device.Properties, PropIdDt8ReportRedDimLevel,
                DaliDeviceProperty.DataAreaStability.Dynamic, DaliDeviceProperty.DaliCommandSequenceType.None,
                DaliDeviceProperty.DaliCommandSequenceType.None, 255, 0, 255,
                DaliDeviceProperty.DaliDevicePropertyChangeType.InitColorType, 0, false);
            PropDt8RedDimLevel = new DaliDeviceProperty(Device.Properties, PropIdDt8RedDimLevel,
                DaliDeviceProperty.DataAreaStability.Dynamic, DaliDeviceProperty.DaliCommandSequenceType.None,
                DaliDeviceProperty.DaliCommandSequenceType.None, 255, 0, 255,
                DaliDeviceProperty.DaliDevicePropertyChangeType.InitColorType, 0, false);
            PropDt8TemporaryGreenDimLevel = new DaliDeviceProperty(Device.Properties,
                PropIdDt8TemporaryGreenDimLevel, DaliDeviceProperty.DataAreaStability.Dynamic,
                DaliDeviceProperty.DaliCommandSequenceType.None, DaliDeviceProperty.DaliCommandSequenceType.None,
                255, 0, 255, DaliDeviceProperty.DaliDevicePropertyChangeType.InitColorType, 0,
                false);
            PropDt8ReportGreenDimLevel = new DaliDeviceProperty(Device.Properties, PropIdDt8ReportGreenDimLevel,
                DaliDeviceProperty.DataAreaStability.Dynamic, DaliDeviceProperty.DaliCommandSequenceType.None,
                DaliDeviceProperty.DaliCommandSequenceType.None, 255, 0, 255,
                DaliDeviceProperty.DaliDevicePropertyChangeType.InitColorType, 0, false);
            PropDt8GreenDimLevel = new DaliDeviceProperty(Device.Properties, PropIdDt8GreenDimLevel,
                DaliDeviceProperty.DataAreaStability.Dynamic, DaliDeviceProperty.DaliCommandSequenceType.None,
                DaliDeviceProperty.DaliCommandSequenceType.None, 255, 0, 255,
                DaliDeviceProperty.DaliDevicePropertyChangeType.InitColorType, 0, false);
            PropDt8TemporaryBlueDimLevel = new DaliDeviceProperty(Device.Properties,
                PropIdDt8TemporaryBlueDimLevel, DaliDeviceProperty.DataAreaStability.Dynamic,
                DaliDeviceProperty.DaliCommandSequenceType.None, DaliDeviceProperty.DaliCommandSequenceType.None,
                255, 0, 255, DaliDeviceProperty.DaliDevicePropertyChangeType.InitColorType, 0,
                false);
            PropDt8ReportBlueDimLevel = new DaliDeviceProperty(Device.Properties, PropIdDt8ReportBlueDimLevel,
                DaliDeviceProperty.DataAreaStability.Dynamic, DaliDeviceProperty.DaliCommandSequenceType.None,
                DaliDeviceProperty.DaliCommandSequenceType.None, 255, 0, 255,
                DaliDeviceProperty.DaliDevicePropertyChangeType.InitColorType, 0, false);
            PropDt8BlueDimLevel = new DaliDeviceProperty(Device.Properties, PropIdDt8BlueDimLevel,
                DaliDeviceProperty.DataAreaStability.Dynamic, DaliDeviceProperty.DaliCommandSequenceType.None,
                DaliDeviceProperty.DaliCommandSequenceType.None, 255, 0, 255,
                DaliDeviceProperty.DaliDevicePropertyChangeType.InitColorType, 0, false);
            PropDt8TemporaryWhiteDimLevel = new DaliDeviceProperty(Device.Properties,
                PropIdDt8TemporaryWhiteDimLevel, DaliDeviceProperty.DataAreaStability.Dynamic,
                DaliDeviceProperty.DaliCommandSequenceType.None, DaliDeviceProperty.DaliCommandSequenceType.None,
                255, 0, 255, DaliDeviceProperty.DaliDevicePropertyChangeType.InitColorType, 0,
                false);
            PropDt8ReportWhiteDimLevel = new DaliDeviceProperty(Device.Properties, PropIdDt8ReportWhiteDimLevel,
                DaliDeviceProperty.DataAreaStability.Dynamic, DaliDeviceProperty.DaliCommandSequenceType.None,
                DaliDeviceProperty.DaliCommandSequenceType.None, 255, 0, 255,
                DaliDeviceProperty.DaliDevicePropertyChangeType.InitColorType, 0, false);
            PropDt8WhiteDimLevel = new DaliDeviceProperty(Device.Properties, PropIdDt8WhiteDimLevel,
                DaliDeviceProperty.DataAreaStability.Dynamic, DaliDeviceProperty.DaliCommandSequenceType.None,
                DaliDeviceProperty.DaliCommandSequenceType.None, 255, 0, 255,
                DaliDeviceProperty.DaliDevicePropertyChangeType.InitColorType, 0, false);
            // ExceptionalValues holds 0xFFFF, the unset marker, so it is accepted beyond the maximum.
            PropDt8TemporaryColorTemperatureTc_Generic = new GenericUInt32DaliDeviceProperty(Device.Properties,
                PropIdDt8TemporaryColorTemperatureTc, DaliDeviceProperty.DataAreaStability.Dynamic,
                DaliDeviceProperty.DaliCommandSequenceType.None, DaliDeviceProperty.DaliCommandSequenceType.None,
                UInt16.MaxValue, 1, UInt16.MaxValue - 1, DaliDeviceProperty.DaliDevicePropertyChangeType.InitColorType,
                0, false)
            { ExceptionalValues = new List<uint> { UInt16.MaxValue } };
            // The report and actual colour temperatures use the same 0xFFFF start and exception as
            // the temporary value, so an unset temperature can be copied into them.
            PropDt8ReportColorTemperatureTc = new GenericUInt32DaliDeviceProperty(Device.Properties,
                PropIdDt8ReportColorTemperatureTc, DaliDeviceProperty.DataAreaStability.Dynamic,
                DaliDeviceProperty.DaliCommandSequenceType.None, DaliDeviceProperty.DaliCommandSequenceType.None,
                UInt16.MaxValue, 1, UInt16.MaxValue - 1, DaliDeviceProperty.DaliDevicePropertyChangeType.InitColorType,
                0, false)
            { ExceptionalValues = new List<uint> { UInt16.MaxValue } };
            PropDt8ColorTemperatureTc = new GenericUInt32DaliDeviceProperty(Device.Properties,
                PropIdDt8ColorTemperatureTc, DaliDeviceProperty.DataAreaStability.Dynamic,
                DaliDeviceProperty.DaliCommandSequenceType.None, DaliDeviceProperty.DaliCommandSequenceType.QueryColorTemperatureTc,
                UInt16.MaxValue, 1, UInt16.MaxValue - 1, DaliDeviceProperty.DaliDevicePropertyChangeType.InitColorType, 0,
                true)
            { ExceptionalValues = new List<uint> { UInt16.MaxValue } };
            // The temporary colour type starts at 0, which is neither 1 nor 3, so ColorSceneX
            // returns false until a command sets a type.
            PropDt8TemporaryColorType = new DaliDeviceProperty(Device.Properties, PropIdDt8TemporaryColorType,
                DaliDeviceProperty.DataAreaStability.Reserve, DaliDeviceProperty.DaliCommandSequenceType.None,
                DaliDeviceProperty.DaliCommandSequenceType.None, 0, 0, 255,
                DaliDeviceProperty.DaliDevicePropertyChangeType.InitColorType, 0, false);
            PropDt8ReportColorType_Generic = new DaliDeviceProperty(Device.Properties, PropIdDt8ReportColorType,
                DaliDeviceProperty.DataAreaStability.Dynamic, DaliDeviceProperty.DaliCommandSequenceType.None,
                DaliDeviceProperty.DaliCommandSequenceType.None, 0, 0, 255,
                DaliDeviceProperty.DaliDevicePropertyChangeType.InitColorType, 0, false);
            PropDt8Scene0To15ColorType = new DaliDeviceProperty(Device.Properties,
                PropIdDt8Scene0To15ColorType, DaliDeviceProperty.DataAreaStability.Dynamic,
                DaliDeviceProperty.DaliCommandSequenceType.None, DaliDeviceProperty.DaliCommandSequenceType.None, 0, 0,
                255, DaliDeviceProperty.DaliDevicePropertyChangeType.InitColorType, 0, false);
            PropDt8Scene0To15ColorValue = new DaliDeviceProperty(Device.Properties,
                PropIdDt8Scene0To15ColorValue, DaliDeviceProperty.DataAreaStability.Dynamic,
                DaliDeviceProperty.DaliCommandSequenceType.None, DaliDeviceProperty.DaliCommandSequenceType.None, 0, 0,
                255, DaliDeviceProperty.DaliDevicePropertyChangeType.InitColorType, 0, false);
            PropDt8PowerOnColorType = new DaliDeviceProperty(Device.Properties, PropIdDt8PowerOnColorType,
                DaliDeviceProperty.DataAreaStability.Dynamic, DaliDeviceProperty.DaliCommandSequenceType.None,
                DaliDeviceProperty.DaliCommandSequenceType.None, 0, 0, 255,
                DaliDeviceProperty.DaliDevicePropertyChangeType.InitColorType, 0, false);
            // The power-on and system-failure colour values start at 0xFFFFFF and accept the full
            // uint range.
            PropDt8PowerOnColorValue = new GenericUInt32DaliDeviceProperty(Device.Properties,
                PropIdDt8PowerOnColorValue, DaliDeviceProperty.DataAreaStability.Dynamic,
                DaliDeviceProperty.DaliCommandSequenceType.None, DaliDeviceProperty.DaliCommandSequenceType.None,
                0xFFFFFF, 0, UInt32.MaxValue, DaliDeviceProperty.DaliDevicePropertyChangeType.InitColorType, 0, false);
            PropDt8SystemFailureColorType = new DaliDeviceProperty(Device.Properties, PropIdDt8SystemFailureColorType,
                DaliDeviceProperty.DataAreaStability.Dynamic, DaliDeviceProperty.DaliCommandSequenceType.None,
                DaliDeviceProperty.DaliCommandSequenceType.None, 0, 0, 255,
                DaliDeviceProperty.DaliDevicePropertyChangeType.InitColorType, 0, false);
            PropDt8SystemFailureColorValue = new GenericUInt32DaliDeviceProperty(Device.Properties,
                PropIdDt8SystemFailureColorValue, DaliDeviceProperty.DataAreaStability.Dynamic,
                DaliDeviceProperty.DaliCommandSequenceType.None, DaliDeviceProperty.DaliCommandSequenceType.None,
                0xFFFFFF, 0, UInt32.MaxValue, DaliDeviceProperty.DaliDevicePropertyChangeType.InitColorType, 0, false);
            // Gear features status starts at 1 with Event stability. Inside this class, bits 6 and
            // 7 change only through the bool accessors.
            PropDt8GearFeaturesStatus = new DaliDeviceProperty(Device.Properties, PropIdDt8GearFeaturesStatus,
                DaliDeviceProperty.DataAreaStability.Event, DaliDeviceProperty.DaliCommandSequenceType.QueryGearFeaturesStatus,
                DaliDeviceProperty.DaliCommandSequenceType.QueryObject, 1, 0, 255,
                DaliDeviceProperty.DaliDevicePropertyChangeType.InitColorType, 0, false);
            PropDt8ColorStatus = new DaliDeviceProperty(Device.Properties, PropIdDt8ColorStatus,
                DaliDeviceProperty.DataAreaStability.Dynamic, DaliDeviceProperty.DaliCommandSequenceType.None,
                DaliDeviceProperty.DaliCommandSequenceType.None, 0, 0, 255,
                DaliDeviceProperty.DaliDevicePropertyChangeType.InitColorType, 0, false);
            // Both Init calls add 16 entries only to empty lists, giving 32 scene properties in
            // all once the constructor finishes.
            InitDt8ColorTemperatureTcScenes();
            InitDt8ColorRgbwScenes();
        }

        /// <summary>
        /// Disposes and clears both scene lists; the fixed properties from the constructor are not
        /// disposed here. Afterwards the lists are empty, so ColorSceneX or
        /// HandleRemoveFromColorScene would throw on any scene number whenever a colour type of 1
        /// or 3 is pending.
        /// </summary>
        public override void Dispose()
        {
            DisposeProperties();
            DisposeAllScenes();
        }

        /// <summary>
        /// Disposes each colour temperature scene slot and empties that list.
        /// </summary>
        private void DisposeProperties()
        {
            foreach (var gs in PropDt8ColorTemperatureTcScenes)
            {
                gs.Dispose();
            }
            PropDt8ColorTemperatureTcScenes.Clear();
        }

        /// <summary>
        /// Disposes each RGBW scene slot and empties that list.
        /// </summary>
        private void DisposeAllScenes()
        {
            foreach (var gs in PropDt8ColorRgbwScenes)
            {
                gs.Dispose();
            }
            PropDt8ColorRgbwScenes.Clear();
        }

        /// <summary>
        /// Returns false only for the three query commands, which leave their reply in
        /// ic.SendResponseFrame; every other handled command returns true. The enum comes from the
        /// low byte of cmd.Command, and a byte with no case throws ArgumentOutOfRangeException, so
        /// a new command needs its own case.
        /// </summary>
        public override bool ProcessCommand(DaliCommand cmd, IntermediateCommand ic)
        {
            bool result = true;
            switch ((DaliCommands.LightCommands)(byte)cmd.Command)
            {
                case DaliCommands.LightCommands.SetTemporaryXCoordinate:
                    SetTemporaryXCoordinate();
                    break;
                case DaliCommands.LightCommands.SetTemporaryYCoordinate:
                    SetTemporaryYCoordinate();
                    break;
                case DaliCommands.LightCommands.Activate:
                    ActivateColor(cmd.TimestampInMicros);
                    break;
                case DaliCommands.LightCommands.SetTemporaryColorTemperatureTc:
                    SetTemporaryColorTemperatureTc();
                    break;
                case DaliCommands.LightCommands.ColorTemperatureTcStepCooler:
                    ColorTemperatureStepCooler();
                    break;
                case DaliCommands.LightCommands.ColorTemperatureTcStepWarmer:
                    ColorTemperatureStepWarmer();
                    break;
                case DaliCommands.LightCommands.SetTemporaryPrimaryNDimLevel:
                    SetTemporaryPrimaryNDimLevel();
                    break;
                case DaliCommands.LightCommands.SetTemporaryRgbDimLevel:
                    // DTR0, DTR1 and DTR2 carry red, green and blue. The device must be a
                    // DaliControlGear, or the cast throws InvalidCastException.
                    SetTemporaryColorRgb(((DaliControlGear)Device).Dtr0, ((DaliControlGear)Device).Dtr1, ((DaliControlGear)Device).Dtr2);
                    break;
                case DaliCommands.LightCommands.SetTemporaryWafDimLevel:
                    // Here DTR0 is the white level, and DTR1 and DTR2 are passed in the amber and
                    // free-colour positions.
                    SetTemporaryColorWaf(((DaliControlGear)Device).Dtr0, ((DaliControlGear)Device).Dtr1, ((DaliControlGear)Device).Dtr2);
                    break;
                case DaliCommands.LightCommands.SetTemporaryRgbwafControl:
                    SetTemporaryRgbwafControl();
                    break;
                case DaliCommands.LightCommands.StoreColorTemperatureTcLimit:
                    // DTR0 and DTR1 are the low and high bytes of the mirek value, and DTR2
                    // selects which limit is stored.
                    StoreColorTemperatureTcLimit(((DaliControlGear)Device).Dtr0, ((DaliControlGear)Device).Dtr1, ((DaliControlGear)Device).Dtr2);
                    break;
                case DaliCommands.LightCommands.QueryGearFeaturesStatus:
                    ic.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame8Bit(PropDt8GearFeaturesStatus.Value, 0xFF, SignalDirection.None);
                    result = false;
                    break;
                case DaliCommands.LightCommands.QueryColorTypeFeatures:
                    ic.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame8Bit(GetColorTypeFeatures(), 0xFF, SignalDirection.None);
                    result = false;
                    break;
                case DaliCommands.LightCommands.QueryExtendedVersionNumber:
                    // The extended version number is answered with the fixed value 2.
                    ic.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame8Bit(2, 0xFF, SignalDirection.None);
                    result = false;
                    break;
                // These commands are accepted and return true without changing any state in this
                // method.
                case DaliCommands.LightCommands.XCoordinateStepUp:
                case DaliCommands.LightCommands.XCoordinateStepDown:
                case DaliCommands.LightCommands.YCoordinateStepUp:
                case DaliCommands.LightCommands.YCoordinateStepDown:
                case DaliCommands.LightCommands.CopyReportToTemporary:
                case DaliCommands.LightCommands.StoreTyPrimaryN:
                case DaliCommands.LightCommands.StoreXyCoordinatePrimaryN:
                case DaliCommands.LightCommands.StoreGearFeaturesStatus:
                case DaliCommands.LightCommands.AssignColorToLinkedChannel:
                case DaliCommands.LightCommands.StartAutoCalibration:
                case DaliCommands.LightCommands.QueryColorStatus:
                case DaliCommands.LightCommands.QueryColorValue:
                case DaliCommands.LightCommands.QueryRgbwafControl:
                case DaliCommands.LightCommands.QueryAssignedColor:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return result;
        }

        /// <summary>
        /// Tests bit 0 of the features byte: 0x63 gives true and 0x62 gives false.
        /// </summary>
        public static bool IsSupportXy(byte value) => (value & 1) == 1;

        /// <summary>
        /// Returns false while the features property is not Stable, whatever its stored bits.
        /// </summary>
        public bool SupportXy() => PropDt8ColorTypeFeatures.ChangeAreaStability == DaliDeviceProperty.DataAreaStability.Stable &&
                IsSupportXy(PropDt8ColorTypeFeatures.Value);

        /// <summary>
        /// Tests bit 1: for 0x62, (0x62 &gt;&gt; 1) &amp; 1 = 1, so the result is true.
        /// </summary>
        public static bool IsSupportColorTemperature(byte value) => ((value >> 1) & 1) == 1;

        public bool SupportColorTemperature() => PropDt8ColorTypeFeatures.ChangeAreaStability == DaliDeviceProperty.DataAreaStability.Stable &&
                IsSupportColorTemperature(PropDt8ColorTypeFeatures.Value);

        /// <summary>
        /// Bits 2 to 4 count the primaries: 0x62 gives (98 &gt;&gt; 2) &amp; 7 = 24 &amp; 7 = 0,
        /// while 0x0C gives 3.
        /// </summary>
        public static byte GetNumberOfPrimariesRgb(byte value) => (byte)((value >> 2) & 7);

        /// <summary>
        /// Returns 0 instead of decoding while the features property is not Stable.
        /// </summary>
        public byte GetNumberOfPrimariesRgb() => 
            PropDt8ColorTypeFeatures.ChangeAreaStability != DaliDeviceProperty.DataAreaStability.Stable? (byte)0:
            GetNumberOfPrimariesRgb(PropDt8ColorTypeFeatures.Value);

        /// <summary>
        /// Bits 5 to 7 hold the number of RGBWAF channels, so the result is 0 to 7.
        /// </summary>
        public static byte GetNumberOfPrimariesRgbw(byte value) => (byte)((value >> 5) & 7);

        /// <summary>
        /// With features 0x62 and Stable stability this returns (98 &gt;&gt; 5) &amp; 7 = 3.
        /// </summary>
        public byte GetNumberOfPrimariesRgbw() =>
            PropDt8ColorTypeFeatures.ChangeAreaStability != DaliDeviceProperty.DataAreaStability.Stable ? (byte)0:
            GetNumberOfPrimariesRgbw(PropDt8ColorTypeFeatures.Value);

        public override void InitializeProperties()
        {
        }

        /// <summary>
        /// Dispatches on the changed property id. The init colour type is checked first, and
        /// changes to scene slots, recognised by their id prefixes, are kept out of the remaining
        /// branches.
        /// </summary>
        public override void OnPropertyChanged(DaliDevicePropertyEventArgs e)
        {
            if (e.PropertyId == PropIdDt8InitColorType)
            {
                // Value 1 sets up colour temperature and 3 sets up RGB. Any other byte, including
                // 0 and 2, clears the colour mode.
                if ((byte)e.Value == 1)
                {
                    InitColorTemperature();
                }
                else if ((byte)e.Value == 3)
                {
                    InitColorRgb();
                }
                else
                {
                    InitNone();
                }
            }
            else if (!e.PropertyId.Contains(PropIdDt8ColorTcSceneX) && !e.PropertyId.Contains(PropIdDt8ColorRgbwSceneX))
            {
                if (e.PropertyId == PropIdDt8ColorTypeFeatures)
                {
                    // Only byte-typed values are decoded; any other value type leaves the support
                    // flags as they are.
                    if (e.ValueType == DaliDevicePropertyEventArgs.PropertyValueType.Byte)
                    {
                        var value = (byte)e.Value;
                        // The support flags are derived again every time a byte value of the
                        // features arrives. RGB counts as supported whenever at least one RGBWAF
                        // channel is reported.
                        PropDt8SupportColorTemperature.SetDaliDeviceProperty(IsSupportColorTemperature(value) ? (byte)1 : (byte)0, DaliDeviceProperty.DataAreaStability.Stable, false);
                        // For features 0x62 this writes colour temperature support 1 and RGB
                        // support 1, because bit 1 is set and bits 5 to 7 hold 3.
                        PropDt8SupportColorRgb.SetDaliDeviceProperty(GetNumberOfPrimariesRgbw(value) > 0 ? (byte)1 : (byte)0, DaliDeviceProperty.DataAreaStability.Stable, false);
                    }
                }
                else if(e.PropertyId == PropIdTemperatureKelvinMin)
                {
                    // The Kelvin minimum, converted to mirek, sets both warmest limits with Event
                    // stability, and the Kelvin maximum below sets both coolest limits. The
                    // _Generic properties are written directly, so the clamp in the physical
                    // warmest wrapper does not run.
                    PropDt8ColorTemperatureTcPhysicalWarmest_Generic.SetDaliDeviceProperty(KelvinToMirek(Device.PropTemperatureKelvinMin.Value), DaliDeviceProperty.DataAreaStability.Event, false);
                    PropDt8ColorTemperatureTcWarmest_Generic.SetDaliDeviceProperty(KelvinToMirek(Device.PropTemperatureKelvinMin.Value), DaliDeviceProperty.DataAreaStability.Event, false);
                }
                else if(e.PropertyId == PropIdTemperatureKelvinMax)
                {
                    PropDt8ColorTemperatureTcPhysicalCoolest_Generic.SetDaliDeviceProperty(KelvinToMirek(Device.PropTemperatureKelvinMax.Value), DaliDeviceProperty.DataAreaStability.Event, false);
                    PropDt8ColorTemperatureTcCoolest_Generic.SetDaliDeviceProperty(KelvinToMirek(Device.PropTemperatureKelvinMax.Value), DaliDeviceProperty.DataAreaStability.Event, false);
                }
            }
        }

        /// <summary>
        /// Copies pending temporary values into the report set by temporary type. Type 1 copies the
        /// colour temperature, type 3 copies all four dim levels, and any other type sets the
        /// report type to 0xFF without copying values. The temporary type itself is left as it was.
        /// </summary>
        public void CopyTemporaryToReportColorType()
        {
            switch (PropDt8TemporaryColorType.Value)
            {
                case 1:
                    PropDt8ReportColorType = PropDt8TemporaryColorType.Value;
                    PropDt8ReportColorTemperatureTc.Value = PropDt8TemporaryColorTemperatureTc_Generic.Value;
                    break;
                case 3:
                    PropDt8ReportColorType = PropDt8TemporaryColorType.Value;

                    PropDt8ReportRedDimLevel.Value = PropDt8TemporaryRedDimLevel.Value;
                    PropDt8ReportGreenDimLevel.Value = PropDt8TemporaryGreenDimLevel.Value;
                    PropDt8ReportBlueDimLevel.Value = PropDt8TemporaryBlueDimLevel.Value;
                    PropDt8ReportWhiteDimLevel.Value = PropDt8TemporaryWhiteDimLevel.Value;
                    break;
                default:
                    PropDt8ReportColorType = 0xFF;
                    break;
            }
        }

        /// <summary>
        /// Works like CopyTemporaryToReportColorType, except that type 1 also writes the actual
        /// colour temperature. Type 3 writes only the report dim levels.
        /// </summary>
        public void CopyTemporaryToActualColorType()
        {
            switch (PropDt8TemporaryColorType.Value)
            {
                case 1:
                    PropDt8ReportColorType = PropDt8TemporaryColorType.Value;
                    PropDt8ReportColorTemperatureTc.Value = PropDt8TemporaryColorTemperatureTc_Generic.Value;
                    PropDt8ColorTemperatureTc.Value = PropDt8TemporaryColorTemperatureTc_Generic.Value;
                    break;
                case 3:
                    PropDt8ReportColorType = PropDt8TemporaryColorType.Value;

                    PropDt8ReportRedDimLevel.Value = PropDt8TemporaryRedDimLevel.Value;
                    PropDt8ReportGreenDimLevel.Value = PropDt8TemporaryGreenDimLevel.Value;
                    PropDt8ReportBlueDimLevel.Value = PropDt8TemporaryBlueDimLevel.Value;
                    PropDt8ReportWhiteDimLevel.Value = PropDt8TemporaryWhiteDimLevel.Value;
                    break;
                default:
                    PropDt8ReportColorType = 0xFF;
                    break;
            }
        }

        /// <summary>
        /// Returns the stored features byte even when its stability is not Stable, unlike the
        /// Support helpers.
        /// </summary>
        protected byte GetColorTypeFeatures()
        {
            return PropDt8ColorTypeFeatures.Value;
        }

        /// <summary>
        /// Records the temporary type as Rgbwaf and writes red, green and blue into both the
        /// temporary and report properties at once, so the report holds the new levels before any
        /// Activate. White is left untouched.
        /// </summary>
        protected void SetTemporaryColorRgb(byte red, byte green, byte blue)
        {
            SetTemporaryType(Dt8ColorType.Rgbwaf);
            PropDt8TemporaryRedDimLevel.SetDaliDeviceProperty(red, DaliDeviceProperty.DataAreaStability.Stable, false);
            PropDt8TemporaryGreenDimLevel.SetDaliDeviceProperty(green, DaliDeviceProperty.DataAreaStability.Stable, false);
            PropDt8TemporaryBlueDimLevel.SetDaliDeviceProperty(blue, DaliDeviceProperty.DataAreaStability.Stable, false);

            PropDt8ReportRedDimLevel.SetDaliDeviceProperty(red, DaliDeviceProperty.DataAreaStability.Stable, false);
            PropDt8ReportGreenDimLevel.SetDaliDeviceProperty(green, DaliDeviceProperty.DataAreaStability.Stable, false);
            PropDt8ReportBlueDimLevel.SetDaliDeviceProperty(blue, DaliDeviceProperty.DataAreaStability.Stable, false);
        }

        /// <summary>
        /// Marks the temporary type as Rgbwaf and stores the white level in both the temporary and
        /// report properties.
        /// </summary>
        protected void SetTemporaryColorWaf(byte white, byte amber = 0xFF, byte freeColor = 0xFF)
        {
            SetTemporaryType(Dt8ColorType.Rgbwaf);
            PropDt8TemporaryWhiteDimLevel.SetDaliDeviceProperty(white, DaliDeviceProperty.DataAreaStability.Stable, false);
            PropDt8ReportWhiteDimLevel.SetDaliDeviceProperty(white, DaliDeviceProperty.DataAreaStability.Stable, false);
        }

        /// <summary>
        /// Switches the device into colour temperature mode and replaces the setter command
        /// sequence types of the four limit properties. It then loads all four limits, physical and
        /// user alike, from the device's Kelvin range with Event stability.
        /// </summary>
        protected void InitColorTemperature()
        {
            Device.DeviceMode = DDCMLight.LightMode.ColorTemperature;

            PropDt8ColorTemperatureTcPhysicalWarmest_Generic.SetterDaliCommandSequenceType = DaliDeviceProperty.DaliCommandSequenceType.QueryType;
            PropDt8ColorTemperatureTcPhysicalCoolest_Generic.SetterDaliCommandSequenceType = DaliDeviceProperty.DaliCommandSequenceType.EventType;
            PropDt8ColorTemperatureTcWarmest_Generic.SetterDaliCommandSequenceType = DaliDeviceProperty.DaliCommandSequenceType.SetterType;
            PropDt8ColorTemperatureTcCoolest_Generic.SetterDaliCommandSequenceType = DaliDeviceProperty.DaliCommandSequenceType.CalibrationResult;

            // The minimum Kelvin value maps to the warmest limits and the maximum to the coolest
            // ones.
            PropDt8ColorTemperatureTcPhysicalWarmest_Generic.SetDaliDeviceProperty(KelvinToMirek(Device.PropTemperatureKelvinMin.Value), DaliDeviceProperty.DataAreaStability.Event, false);
            PropDt8ColorTemperatureTcPhysicalCoolest_Generic.SetDaliDeviceProperty(KelvinToMirek(Device.PropTemperatureKelvinMax.Value), DaliDeviceProperty.DataAreaStability.Event, false);

            PropDt8ColorTemperatureTcWarmest_Generic.SetDaliDeviceProperty(KelvinToMirek(Device.PropTemperatureKelvinMin.Value), DaliDeviceProperty.DataAreaStability.Event, false);
            PropDt8ColorTemperatureTcCoolest_Generic.SetDaliDeviceProperty(KelvinToMirek(Device.PropTemperatureKelvinMax.Value), DaliDeviceProperty.DataAreaStability.Event, false);

            // Runs last: it marks every byte property Stable and resets to 0xFFFF the colour
            // temperature scene slots still in User stability.
            InitColorTemperatureScenes();
        }

        /// <summary>
        /// Switches the device into colour mode and resets to UInt32.MaxValue the RGBW scene slots
        /// still in User stability.
        /// </summary>
        protected void InitColorRgb()
        {
            Device.DeviceMode = DDCMLight.LightMode.Color;

            ResetTemporaryColorValue();
            InitColorRgbScenes();
        }

        /// <summary>
        /// Unlike SetTemporaryColorRgb, this also writes white and leaves the temporary colour type
        /// unchanged. ColorSceneX therefore stores these levels only if a type of 3 was set
        /// beforehand.
        /// </summary>
        internal void SetTemporaryColorRgbw(byte red, byte green, byte blue, byte whiteDimLevel)
        {
            PropDt8TemporaryRedDimLevel.SetDaliDeviceProperty(red, DaliDeviceProperty.DataAreaStability.Stable, false);
            PropDt8TemporaryGreenDimLevel.SetDaliDeviceProperty(green, DaliDeviceProperty.DataAreaStability.Stable, false);
            PropDt8TemporaryBlueDimLevel.SetDaliDeviceProperty(blue, DaliDeviceProperty.DataAreaStability.Stable, false);
            PropDt8TemporaryWhiteDimLevel.SetDaliDeviceProperty(whiteDimLevel, DaliDeviceProperty.DataAreaStability.Stable, false);

            PropDt8ReportRedDimLevel.SetDaliDeviceProperty(red, DaliDeviceProperty.DataAreaStability.Stable, false);
            PropDt8ReportGreenDimLevel.SetDaliDeviceProperty(green, DaliDeviceProperty.DataAreaStability.Stable, false);
            PropDt8ReportBlueDimLevel.SetDaliDeviceProperty(blue, DaliDeviceProperty.DataAreaStability.Stable, false);
            PropDt8ReportWhiteDimLevel.SetDaliDeviceProperty(whiteDimLevel, DaliDeviceProperty.DataAreaStability.Stable, false);
        }

        /// <summary>
        /// Writes the temporary and report colour temperature together, but neither the actual
        /// value nor the temporary type.
        /// </summary>
        internal void SetTemporaryColorTemperature(uint value)
        {
            PropDt8TemporaryColorTemperatureTc_Generic.SetDaliDeviceProperty(value, DaliDeviceProperty.DataAreaStability.Stable, false);
            PropDt8ReportColorTemperatureTc.SetDaliDeviceProperty(value, DaliDeviceProperty.DataAreaStability.Stable, false);
        }

        internal void ResetTemporaryColorValue()
        {
            
        }

        /// <summary>
        /// Returns red, green and blue only; ActivateColor reads white separately.
        /// </summary>
        internal void ReadTemporaryRgbwDimLevels(out byte temporaryRedDimLevel, out byte temporaryGreenDimLevel, out byte temporaryBlueDimLevel)
        {
            temporaryRedDimLevel = PropDt8TemporaryRedDimLevel.Value;
            temporaryGreenDimLevel = PropDt8TemporaryGreenDimLevel.Value;
            temporaryBlueDimLevel = PropDt8TemporaryBlueDimLevel.Value;
        }

        /// <summary>
        /// Puts red, green and blue back to 255, so ActivateColor then skips the colour update
        /// because a 255 channel counts as unset. White is not reset.
        /// </summary>
        internal void ResetTemporaryRgbwDimLevels()
        {
            PropDt8TemporaryRedDimLevel.Value = 0xFF;
            PropDt8TemporaryGreenDimLevel.Value = 0xFF;
            PropDt8TemporaryBlueDimLevel.Value = 0xFF;
        }

        /// <summary>
        /// ActivateColor compares this value with 0xFFFF to decide whether a temperature is set.
        /// </summary>
        internal void ReadTemporaryColorTemperature(out uint temporaryColorTemperature)
        {
            temporaryColorTemperature = (uint)PropDt8TemporaryColorTemperatureTc_Generic.Value;
        }

        /// <summary>
        /// Stores the pending temporary colour into slot sceneValue (0 to 15) and clears the
        /// pending type to 0xFF. Type 1 stores the temporary mirek value in the colour temperature
        /// slot, and type 3 packs the four temporary levels with RgbwToUInt into the RGBW slot. Any
        /// other type returns false and stores nothing, so a repeat call without a new temporary
        /// command also returns false.
        /// </summary>
        internal bool ColorSceneX(byte sceneValue)
        {
            if (PropDt8TemporaryColorType.Value == 0x01)
            {
                if (PropDt8ColorTemperatureTcScenes[sceneValue] != null)
                {
                    PropDt8ColorTemperatureTcScenes[sceneValue].SetDaliDeviceProperty(PropDt8TemporaryColorTemperatureTc_Generic.Value, DaliDeviceProperty.DataAreaStability.Stable, false);
                }
                PropDt8TemporaryColorType.Value = 0xFF;
                return true;
            }
            else if (PropDt8TemporaryColorType.Value == 0x03)
            {
                if (PropDt8ColorRgbwScenes[sceneValue] != null)
                {
                    PropDt8ColorRgbwScenes[sceneValue].SetDaliDeviceProperty(RgbwToUInt(
                        PropDt8TemporaryRedDimLevel.Value,
                        PropDt8TemporaryGreenDimLevel.Value,
                        PropDt8TemporaryBlueDimLevel.Value,
                        PropDt8TemporaryWhiteDimLevel.Value), DaliDeviceProperty.DataAreaStability.Stable, false);
                }
                PropDt8TemporaryColorType.Value = 0xFF;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Marks slot sceneValue as empty for the pending colour type, using 0xFFFF for colour
        /// temperature and UInt32.MaxValue for RGBW. The first branch resets the type to 0xFF, so
        /// the second test then fails and at most one slot is cleared per call.
        /// </summary>
        internal void HandleRemoveFromColorScene(byte sceneValue)
        {
            if (PropDt8TemporaryColorType.Value == 0x01)
            {
                if (PropDt8ColorTemperatureTcScenes[sceneValue] != null)
                {
                    PropDt8ColorTemperatureTcScenes[sceneValue].SetDaliDeviceProperty(0xFFFF, DaliDeviceProperty.DataAreaStability.Stable, false);
                }
                PropDt8TemporaryColorType.Value = 0xFF;
            }
            if (PropDt8TemporaryColorType.Value == 0x03)
            {
                if (PropDt8ColorRgbwScenes[sceneValue] != null)
                {
                    PropDt8ColorRgbwScenes[sceneValue].SetDaliDeviceProperty(UInt32.MaxValue, DaliDeviceProperty.DataAreaStability.Stable, false);
                }
                PropDt8TemporaryColorType.Value = 0xFF;
            }
        }

        /// <summary>
        /// Example: DTR0 0x72 and DTR1 0x01 give (1 &lt;&lt; 8) + 0x72 = 370. A limit byte matching
        /// no case stores nothing. The _Generic properties are written directly, so the warmest
        /// clamp and coolest update done by the wrapper setters do not run here.
        /// </summary>
        private void StoreColorTemperatureTcLimit(byte lowByte, byte highByte, byte limit)
        {
            switch ((DaliCommands.ColorTemperatureTcLimit)limit)
            {
                case DaliCommands.ColorTemperatureTcLimit.Coolest:
                    PropDt8ColorTemperatureTcCoolest_Generic.SetDaliDeviceProperty(((uint)highByte << 8) + lowByte, DaliDeviceProperty.DataAreaStability.Stable, false);
                    break;
                case DaliCommands.ColorTemperatureTcLimit.Warmest:
                    PropDt8ColorTemperatureTcWarmest_Generic.SetDaliDeviceProperty(((uint)highByte << 8) + lowByte, DaliDeviceProperty.DataAreaStability.Stable, false);
                    break;
                case DaliCommands.ColorTemperatureTcLimit.PhysicalCoolest:
                    PropDt8ColorTemperatureTcPhysicalCoolest_Generic.SetDaliDeviceProperty(((uint)highByte << 8) + lowByte, DaliDeviceProperty.DataAreaStability.Stable, false);
                    break;
                case DaliCommands.ColorTemperatureTcLimit.PhysicalWarmest:
                    PropDt8ColorTemperatureTcPhysicalWarmest_Generic.SetDaliDeviceProperty(((uint)highByte << 8) + lowByte, DaliDeviceProperty.DataAreaStability.Stable, false);
                    break;
            }
        }

        /// <summary>
        /// Clears the colour mode and gives every byte property of the device Event stability.
        /// </summary>
        private void InitNone()
        {
            Device.DeviceMode = DDCMLight.LightMode.None;
            SetAllProperties(DaliDeviceProperty.DataAreaStability.Event);
        }

        private void ColorTemperatureStepWarmer()
        {
        }

        private void ColorTemperatureStepCooler()
        {
        }

        /// <summary>
        /// Acts on DeviceMode, not on the temporary colour type, so a pending value of the other
        /// kind is ignored. Both the command timestamp and the device's current timestamp go to the
        /// colour logic.
        /// </summary>
        private void ActivateColor(long currentMicroTimestamp)
        {
            switch (Device.DeviceMode)
            {
                case DDCMLight.LightMode.ColorTemperature:
                    var microTimestamp = Device.GetCurrentMicroTimestamp();
                    uint tc;
                    ReadTemporaryColorTemperature(out tc);
                    // 0xFFFF means no temperature is pending, so nothing is sent. Otherwise the
                    // actual arc level is converted to a percentage through the current dimming
                    // curve and divided by 100 to give a 0 to 1 fraction, and the mirek value is
                    // converted to Kelvin.
                    if (tc != 0xFFFF)
                    {
                        Device._colorsLogic.SetColorTemperature(
                            currentMicroTimestamp,
                            microTimestamp,
                            DaliGeneric.ConvertArcByteToPercent(Device.CurrentDimmingCurve, Device.PropActualLevel.Value, false) / 100d,
                            (double)DaliGeneric.MirekToKelvin(tc)
                            );
                    }

                    break;
                case DDCMLight.LightMode.Color:
                    var rgbTimestamp = Device.GetCurrentMicroTimestamp();
                    byte red, green, blue;
                    ReadTemporaryRgbwDimLevels(out red, out green, out blue);
                    // A 255 in any of the three channels means the levels are unset, and no colour
                    // is sent.
                    if (red != 0xFF && green != 0xFF && blue != 0xFF)
                    {
                        // Levels are scaled by 254, so 254 gives 1.0 and 127 gives 0.5.
                        double redLevel = red / 254d;
                        double greenLevel = green / 254d;
                        double blueLevel = blue / 254d;
                        // In interpretation mode 1 with a set white level, white lifts each
                        // channel to c*(1-w)+w. For red 127 and white 127, c and w are both 0.5,
                        // so red becomes 0.5*0.5+0.5 = 0.75. A white of 254 makes every channel
                        // 1.0.
                        if (PropDt8ColorRgbwInterpretationMode.Value == 0x01 && PropDt8TemporaryWhiteDimLevel.Value != 0xFF)
                        {
                            double whiteLevel = PropDt8TemporaryWhiteDimLevel.Value / 254d;
                            double remainingLevel = 1d - whiteLevel;
                            redLevel = redLevel * remainingLevel + whiteLevel;
                            greenLevel = greenLevel * remainingLevel + whiteLevel;
                            blueLevel = blueLevel * remainingLevel + whiteLevel;
                        }
                        Device._colorsLogic.SetColorRgb(currentMicroTimestamp, rgbTimestamp, redLevel, greenLevel, blueLevel);
                    }
                    break;
                // In None or any other mode, Activate sends nothing.
                default:
                    break;
            }
        }

        /// <summary>
        /// Adds the 16 RGBW scene slots only while the list is empty. Ids are the RGBW scene prefix
        /// followed by 0 to 15. Each slot carries its scene number as a byte under SceneNumber,
        /// starts at UInt32.MaxValue and begins in User stability.
        /// </summary>
        private void InitDt8ColorRgbwScenes()
        {
            if(PropDt8ColorRgbwScenes.Count == 0)
            {
                for (var i = 0; i < 16; i++)
                {
                    PropDt8ColorRgbwScenes.Add(
                        new GenericUInt32DaliDeviceProperty(Device.Properties, PropIdDt8ColorRgbwSceneX + i.ToString(),
                            DaliDeviceProperty.DataAreaStability.User, DaliDeviceProperty.DaliCommandSequenceType.QueryColorRgbwScene,
                            DaliDeviceProperty.DaliCommandSequenceType.None,
                            UInt32.MaxValue, 0, UInt32.MaxValue, DaliDeviceProperty.DaliDevicePropertyChangeType.Scene, 0, false,
                            new Dictionary<string, object> { { "SceneNumber", (byte)i } }));
                }
            }
        }

        /// <summary>
        /// Marks every byte property Stable, then gives each RGBW slot still in User stability the
        /// value UInt32.MaxValue with Event stability.
        /// </summary>
        private void InitColorRgbScenes()
        {
            SetAllProperties(DaliDeviceProperty.DataAreaStability.Stable);
            foreach(var gs in PropDt8ColorRgbwScenes)
            {
                if (gs.ChangeAreaStability == DaliDeviceProperty.DataAreaStability.User)
                {
                    gs.SetDaliDeviceProperty(UInt32.MaxValue, DaliDeviceProperty.DataAreaStability.Event, false);
                }
            }
        }

        /// <summary>
        /// Builds the colour temperature slots the same way, each starting at 0xFFFF with range 1
        /// to 0xFFFF and a store command sequence.
        /// </summary>
        private void InitDt8ColorTemperatureTcScenes()
        {
            if (PropDt8ColorTemperatureTcScenes.Count == 0)
            {
                for (var i=0; i<16; i++)
                {
                    PropDt8ColorTemperatureTcScenes.Add(
                        new GenericUInt32DaliDeviceProperty(Device.Properties, PropIdDt8ColorTcSceneX + i.ToString(),
                            DaliDeviceProperty.DataAreaStability.User, DaliDeviceProperty.DaliCommandSequenceType.QueryColorTcScene,
                            DaliDeviceProperty.DaliCommandSequenceType.StoreColorTcScene,
                            UInt16.MaxValue, 1, UInt16.MaxValue, DaliDeviceProperty.DaliDevicePropertyChangeType.Scene, 0, false,
                            new Dictionary<string, object>{{ "SceneNumber", (byte)i } }));
                }
            }
        }

        /// <summary>
        /// Sets the change area stability of every property in Device.ByteProperties, not only the
        /// colour ones.
        /// </summary>
        private void SetAllProperties(DaliDeviceProperty.DataAreaStability stability)
        {
            foreach(var gs in Device.ByteProperties)
            {
                gs.ChangeAreaStability = stability;
            }
        }

        /// <summary>
        /// The colour temperature counterpart of InitColorRgbScenes: it resets slots still in User
        /// stability to 0xFFFF.
        /// </summary>
        private void InitColorTemperatureScenes()
        {
            SetAllProperties(DaliDeviceProperty.DataAreaStability.Stable);
            foreach (var gs in PropDt8ColorTemperatureTcScenes)
            {
                if(gs.ChangeAreaStability == DaliDeviceProperty.DataAreaStability.User)
                {
                    gs.SetDaliDeviceProperty(UInt16.MaxValue, DaliDeviceProperty.DataAreaStability.Event, false);
                }
            }
        }

        /// <summary>
        /// Only records the type; no control value is stored.
        /// </summary>
        private void SetTemporaryRgbwafControl()
        {
            SetTemporaryType(Dt8ColorType.Rgbwaf);
        }

        private void SetTemporaryRgbwafType()
        {
            SetTemporaryType(Dt8ColorType.Rgbwaf);
        }

        /// <summary>
        /// Only records the PrimaryN type; no primary level is stored.
        /// </summary>
        private void SetTemporaryPrimaryNDimLevel()
        {
            SetTemporaryType(Dt8ColorType.PrimaryN);
        }

        /// <summary>
        /// Sets the type, then stores the 16-bit value built from DTR0 and DTR1. A value other than
        /// 0xFFFF also becomes the actual colour temperature at once, before any Activate. The
        /// report value is not written here.
        /// </summary>
        private void SetTemporaryColorTemperatureTc()
        {
            SetTemporaryType(Dt8ColorType.ColorTemperature);
            PropDt8TemporaryColorTemperatureTc_Generic.Value = DaliGeneric.CombineBytes(((DaliControlGear)Device).Dtr0, ((DaliControlGear)Device).Dtr1);
            if (PropDt8TemporaryColorTemperatureTc_Generic.Value != UInt16.MaxValue)
            {
                PropDt8ColorTemperatureTc.SetDaliDeviceProperty(
                    PropDt8TemporaryColorTemperatureTc_Generic.Value,
                    DaliDeviceProperty.DataAreaStability.Stable, false);
            }
        }

        /// <summary>
        /// The x and y commands only record the Xy type; no coordinate is stored.
        /// </summary>
        private void SetTemporaryYCoordinate()
        {
            SetTemporaryType(Dt8ColorType.Xy);
        }

        private void SetTemporaryXCoordinate()
        {
            SetTemporaryType(Dt8ColorType.Xy);
        }

        /// <summary>
        /// Every temporary-setting command ends here, so the stored byte is the enum value of the
        /// last such command until a scene store or removal sets 0xFF.
        /// </summary>
        private void SetTemporaryType(Dt8ColorType type)
        {
            PropDt8TemporaryColorType.Value = (byte)type;
        }
    }
}
