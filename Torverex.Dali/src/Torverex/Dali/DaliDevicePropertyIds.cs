using System;
using System.Linq;

namespace Torverex.Dali
{
  /// <summary>
  /// Property Ids of devices.
  /// </summary>
  /// <remarks>
  /// Advice: Take the length of the names into account => use short texts
  /// </remarks>
  public static class DaliDevicePropertyIds
  {
    #region Device properties

    /// <summary>
    /// Unique id of the device.
    /// </summary>
    /// <remarks>
    /// The id is stored in the configuration. In case of DALI gears the id must be moved from one gear to another if the gear is replaced by another gear of the same model.
    /// </remarks>
    public static readonly string PropIdId = "Id";

    /// <summary>
    /// Underlying device number of a device part of a virtual compound device.
    /// </summary>
    public static readonly string PropIdVersionNo = "Version";

    /// <summary>
    /// Short address part of the DALI standard.
    /// </summary>
    public static readonly string PropIdShortAddress = "ShortAddress";

    /// <summary>
    /// Random address part of the DALI standard.
    /// </summary>
    public static readonly string PropIdRandomAddress = "RandomAddress";

    /// <summary>
    /// Search address part of the DALI standard.
    /// </summary>
    public static readonly string PropIdSearchAddress = "SearchAddress";

    /// <summary>
    /// Channel number of a gateway where the DALI device is connected to.
    /// </summary>
    public static readonly string PropIdChannelNo = "ChannelNo";

    /// <summary>
    /// Global trade item number (GTIN) of the device.
    /// </summary>
    public static readonly string PropIdGtin = "Gtin";

    /// <summary>
    /// Firmware major version of control gear/input devices.
    /// </summary>
    public static readonly string PropIdFirmwareMajor = "FirmwareMaj";

    /// <summary>
    /// Firmware minor version of control gear/input devices.
    /// </summary>
    public static readonly string PropIdFirmwareMinor = "FirmwareMin";

    /// <summary>
    /// DTR0.
    /// </summary>
    public static readonly string PropIdDtr0 = "Dtr0";

    /// <summary>
    /// DTR1.
    /// </summary>
    public static readonly string PropIdDtr1 = "Dtr1";

    /// <summary>
    /// DTR2.
    /// </summary>
    public static readonly string PropIdDtr2 = "Dtr2";

    /// <summary>
    /// Argb color value of control gears for visualization within a user interface.
    /// </summary>
    public static readonly string PropIdArgbVisualization = "ArgbVisualization";

    /// <summary>
    /// Flag to initializing the properties of a new device.
    /// </summary>
    public static readonly string PropIdValuesInitialized = "ValuesInitialized";

    /// <summary>
    /// Flag whether the device is turned on.
    /// </summary>
    public static readonly string PropIdStatus = "Status";

    /// <summary>
    /// Memory banks of a gear in abstract form.
    /// </summary>
    public static readonly string PropIdMemoryBanks = "MemoryBanks";

    /// <summary>
    /// Detailed memory bank information of gear.
    /// </summary>
    /// <remarks>
    /// The information also contains the source of information (read from standard DALI memory 0, read from extended DALI memory banks, internally defined)
    /// </remarks>
    public static readonly string PropIdMemoryBanksInfo = "MemoryBanksInfo";


    /// <summary>
    /// Id of extension that is enabled.
    /// </summary>
    public static readonly string ExtensionEnabled = "Enabled";


    /// <summary>
    /// Constant part of id of extension character 1.
    /// </summary>
    public static readonly string ExtensionIdDt6 = "DALI_Part207";


    /// <summary>
    /// Part of id of extension character 1 that will be set, if the extension is enabled.
    /// </summary>
    public static readonly string ExtensionIdDt6Enabled = ExtensionIdDt6 + ExtensionEnabled;


    /// <summary>
    /// Constant part of id of extension color control.
    /// </summary>
    public static readonly string ExtensionIdDt8 = "DALI_Part209";

    /// <summary>
    /// Part of id of extension color control that will be set, if the extension is enabled.
    /// </summary>
    public static readonly string ExtensionIdDt8Enabled = ExtensionIdDt8 + ExtensionEnabled;


    /// <summary>
    /// Member of group 0 ... 15.
    /// </summary>
    public static readonly string PropIdMemberOfGroups = "MemberOfGroups";


    /// <summary>
    /// Target level.
    /// </summary>
    public static readonly string PropIdTargetLevel = "TargetLevel";


    /// <summary>
    /// Current level.
    /// </summary>
    public static readonly string PropIdActualLevel = "ActualLevel";


    /// <summary>
    /// Current level.
    /// </summary>
    public static readonly string PropIdCurrentLevel = "CurrentLevel";


    /// <summary>
    /// Last light level.
    /// </summary>
    public static readonly string PropIdLastLightLevel = "LastLightLevel";


    /// <summary>
    /// Last active level.
    /// </summary>
    public static readonly string PropIdLastActiveLevel = "LastActiveLevel";


    /// <summary>
    /// Minimum level.
    /// </summary>
    public static readonly string PropIdMinLevel = "MinLevel";


    /// <summary>
    /// Maximum level.
    /// </summary>
    public static readonly string PropIdMaxLevel = "MaxLevel";


    /// <summary>
    /// Failure level.
    /// </summary>
    public static readonly string PropIdSystemFailureLevel = "SystemFailureLevel";


    /// <summary>
    /// Power on level.
    /// </summary>
    public static readonly string PropIdPowerOnLevel = "PowerOnLevel";


    /// <summary>
    /// DALI fade time.
    /// </summary>
    public static readonly string PropIdFadeTime = "FadeTime";


    /// <summary>
    /// DALI fade rate.
    /// </summary>
    public static readonly string PropIdFadeRate = "FadeTate";


    /// <summary>
    /// DALI extended fade time.
    /// </summary>
    public static readonly string PropIdExtendedFadeTime = "ExtendedFadeTime";


    /// <summary>
    /// DALI gear status error device value.
    /// </summary>
    public static readonly string PropIdStatusError = "StatusError";


    /// <summary>
    /// DALI scene device value.
    /// </summary>
    public static readonly string PropIdSceneX = "SceneX";


    /// <summary>
    /// Operating mode of supported gears.
    /// 
    /// DALI:  Fixed, to be implemented by devices
    /// DALI2: OperatingMode, information about the actual operating mode
    /// Type:  enum (Byte)
    /// </summary>
    public static readonly string PropIdOperatingMode = "OperatingMode";


    /// <summary>
    /// Standard light source type of control gear.
    /// 
    /// DALI:  Implemented by DALI manager and device
    /// DALI2: Stored at manufacturer specific memory bank 0, not standard DALI memory bank 0
    /// Type:  enum (Byte)
    /// </summary>
    public static readonly string PropIdLightSourceType = "LightSourceType";


    /// <summary>
    /// Manufacturer specific mode.
    /// 
    /// DALI:  Readonly
    /// DALI2: OperatingMode, could be changed by the user
    /// Type:  enum (Byte)
    /// </summary>
    public static readonly string PropIdManufacturerSpecificMode = "ManufacturerSpecificMode";


    /// <summary>
    /// Minimum color temperature.
    /// </summary>
    public static readonly string PropIdTemperatureKelvinMin = "TemperatureKelvinMin";


    /// <summary>
    /// Maximum color temperature.
    /// </summary>
    public static readonly string PropIdTemperatureKelvinMax = "TemperatureKelvinMax";


    /// <summary>
    /// Ballast color type.
    /// </summary>
    public static readonly string PropIdBallastColorType = "BallastColorType";


    /// <summary>
    /// Electricpower consumption in Watt at the current light level.
    /// </summary>
    public static readonly string PropIdElectricPowerCurrent = "ElectricPowerCurrent";


    /// <summary>
    /// Electricpower consumption in Watt at turned off level.
    /// </summary>
    public static readonly string PropIdElectricPowerLightOff = "ElectricPowerLightOff";


    /// <summary>
    /// Electricpower consumption in Watt at the minimum level.
    /// </summary>
    public static readonly string PropIdElectricPowerMin = "ElectricPowerMin";


    /// <summary>
    /// Electricpower consumption in Watt at the maximum level.
    /// </summary>
    public static readonly string PropIdElectricPowerMax = "ElectricPowerMax";


    /// <summary>
    /// Emitted luminance as percentage of the luminance at maximum level at the current light level.
    /// </summary>
    public static readonly string PropIdLuminancePercentCurrent = "LuminancePercentCurrent";


    /// <summary>
    /// Supports dimming curves.
    /// </summary>
    public static readonly string PropIdDt6SupportDimmingCurves = ExtensionIdDt6 + "SupportDimmingCurves";


    /// <summary>
    /// Supported mode of operation characters.
    /// </summary>
    public static readonly string PropIdDt6PossibleOperatingModes = ExtensionIdDt6 + "PossibleOperatingModes";


    /// <summary>
    /// Operating mode.
    /// </summary>
    public static readonly string PropIdDt6OperatingMode = ExtensionIdDt6 + PropIdOperatingMode;


    /// <summary>
    /// Selected linear characteristic.
    /// </summary>
    public static readonly string PropIdDt6DimmingCurve = ExtensionIdDt6 + "DimmingCurve";

    /// <summary>
    /// Supports color temperature Tc.
    /// 
    /// DALI:  General check, if color temperature Tc is supported
    /// DALI2: Together with "SupportColorRgb" a DT8 sub type is determined
    /// </summary>
    public static readonly string PropIdDt8SupportColorTemperature = ExtensionIdDt8 + "SupportColorTemperature";


    /// <summary>
    /// Supports red dim level, green dim level and blue dim level.
    /// 
    /// DALI:  General check, if color base rgb is supported
    /// DALI2: Together with "SupportColorTemperature" a DT8 sub type is determined
    /// </summary>
    public static readonly string PropIdDt8SupportColorRgb = ExtensionIdDt8 + "SupportColorRgb";


    /// <summary>
    /// Initial color type of color control extensions.
    /// </summary>
    public static readonly string PropIdDt8InitColorType = ExtensionIdDt8 + "InitColorType";


    /// <summary>
    /// Feature available indicator for rgbwaf interpretation (mask)
    /// </summary>
    /// <remarks>
    /// - AUTO NOT SELECTABLE : RGBWAF channels are linear
    /// - NOT SELECTABLE      : RGBWAF channels are non-lineer (gamma type ???) but not changeable
    /// - SELECTABLE          : Gamma for RGBWAF channels can be selected from pre defined types
    /// - EXTENDED            : Gamma for each channel RGBWAF can be manuel set by parameters gamma type (DTR0)
    /// </remarks>
    public static readonly string PropIdDt8ColorRgbwInterpretationMode = ExtensionIdDt8 + "ColorRgbwInterpretation";


    /// <summary>
    /// Supported color types.
    /// </summary>
    public static readonly string PropIdDt8ColorTypeFeatures = ExtensionIdDt8 + "ColorTypeFeatures";


    /// <summary>
    /// Temporary color temperature in kelvin.
    /// </summary>
    public static readonly string PropIdDt8TemporaryColorTemperatureTc = ExtensionIdDt8 + "TemporaryColorTemperatureTc";


    /// <summary>
    /// Report/standard color temperature in kelvin.
    /// </summary>
    public static readonly string PropIdDt8ReportColorTemperatureTc = ExtensionIdDt8 + "ReportColorTemperatureTc";


    /// <summary>
    /// Permanent color temperature in kelvin.
    /// </summary>
    public static readonly string PropIdDt8ColorTemperatureTc = ExtensionIdDt8 + "ColorTemperatureTc";


    /// <summary>
    /// Maximum color temperature in kelvin.
    /// </summary>
    public static readonly string PropIdDt8ColorTemperatureTcCoolest = ExtensionIdDt8 + "ColorTemperatureTcCoolest";

    /// <summary>
    /// Minimum color temperature in kelvin.
    /// </summary>
    public static readonly string PropIdDt8ColorTemperatureTcWarmest = ExtensionIdDt8 + "ColorTemperatureTcWarmest";


    /// <summary>
    /// Physical maximum color temperature in kelvin.
    /// </summary>
    public static readonly string PropIdDt8ColorTemperatureTcPhysicalCoolest = ExtensionIdDt8 + "ColorTemperatureTcPhysicalCoolest";


    /// <summary>
    /// Physical minimum color temperature in kelvin.
    /// </summary>
    public static readonly string PropIdDt8ColorTemperatureTcPhysicalWarmest = ExtensionIdDt8 + "ColorTemperatureTcPhysicalWarmest";


    /// <summary>
    /// Temporary red dim level.
    /// </summary>
    public static readonly string PropIdDt8TemporaryRedDimLevel = ExtensionIdDt8 + "TemporaryRedDimLevel";


    /// <summary>
    /// Report/standard red dim level.
    /// </summary>
    public static readonly string PropIdDt8ReportRedDimLevel = ExtensionIdDt8 + "ReportRedDimLevel";


    /// <summary>
    /// Permanent red dim level.
    /// </summary>
    public static readonly string PropIdDt8RedDimLevel = ExtensionIdDt8 + "RedDimLevel";


    /// <summary>
    /// Temporary green dim level.
    /// </summary>
    public static readonly string PropIdDt8TemporaryGreenDimLevel = ExtensionIdDt8 + "TemporaryGreenDimLevel";


    /// <summary>
    /// Report/standard green dim level.
    /// </summary>
    public static readonly string PropIdDt8ReportGreenDimLevel = ExtensionIdDt8 + "ReportGreenDimLevel";


    /// <summary>
    /// Permanent green dim level.
    /// </summary>
    public static readonly string PropIdDt8GreenDimLevel = ExtensionIdDt8 + "GreenDimLevel";


    /// <summary>
    /// Temporary blue dim level.
    /// </summary>
    public static readonly string PropIdDt8TemporaryBlueDimLevel = ExtensionIdDt8 + "TemporaryBlueDimLevel";


    /// <summary>
    /// Report/standard blue dim level.
    /// </summary>
    public static readonly string PropIdDt8ReportBlueDimLevel = ExtensionIdDt8 + "ReportBlueDimLevel";


    /// <summary>
    /// Permanent blue dim level.
    /// </summary>
    public static readonly string PropIdDt8BlueDimLevel = ExtensionIdDt8 + "BlueDimLevel";


    /// <summary>
    /// Temporary white dim level.
    /// </summary>
    public static readonly string PropIdDt8TemporaryWhiteDimLevel = ExtensionIdDt8 + "TemporaryWhiteDimLevel";


    /// <summary>
    /// Report/standard white dim level.
    /// </summary>
    public static readonly string PropIdDt8ReportWhiteDimLevel = ExtensionIdDt8 + "ReportWhiteDimLevel";


    /// <summary>
    /// Permanent white dim level.
    /// </summary>
    public static readonly string PropIdDt8WhiteDimLevel = ExtensionIdDt8 + "WhiteDimLevel";


    /// <summary>
    /// RGBWAF control.
    /// </summary>
    public static readonly string PropIdDt8RgbwafControl = ExtensionIdDt8 + "RgbwafControl";


    /// <summary>
    /// Color assigned to standard DALI select color enhance command for automatic cycling though different colors.
    /// </summary>
    public static readonly string PropIdDt8AssignedColor = ExtensionIdDt8 + "AssignedColor";


    /// <summary>
    /// Temporary color type of color control extensions.
    /// </summary>
    public static readonly string PropIdDt8TemporaryColorType = ExtensionIdDt8 + "TemporaryColorType";


    /// <summary>
    /// Color type of color control extensions.
    /// </summary>
    public static readonly string PropIdDt8ReportColorType = ExtensionIdDt8 + "ReportColorType";


    /// <summary>
    /// Color scene lookup table for color type.
    /// </summary>
    public static readonly string PropIdDt8Scene0To15ColorType = ExtensionIdDt8 + "Scene0To15ColorType";

    /// <summary>
    /// Color scene lookup table for color type values.
    /// </summary>
    public static readonly string PropIdDt8Scene0To15ColorValue = ExtensionIdDt8 + "Scene0To15ColorValue";


    /// <summary>
    /// Sets power on color type.
    /// </summary>
    public static readonly string PropIdDt8PowerOnColorType = ExtensionIdDt8 + "PowerOnColorType";

    /// <summary>
    /// Sets power on color type value.
    /// </summary>
    public static readonly string PropIdDt8PowerOnColorValue = ExtensionIdDt8 + "PowerOnColorValue";


    /// <summary>
    /// Sets failure color type.
    /// </summary>
    public static readonly string PropIdDt8SystemFailureColorType = ExtensionIdDt8 + "SystemFailureColorType";
    
    /// <summary>
    /// Sets failure color type value.
    /// </summary>
    public static readonly string PropIdDt8SystemFailureColorValue = ExtensionIdDt8 + "SystemFailureColorValue";


    /// <summary>
    /// Color gear features status.
    /// </summary>
    public static readonly string PropIdDt8GearFeaturesStatus = ExtensionIdDt8 + "GearFeaturesStatus";


    /// <summary>
    /// Color status.
    /// </summary>
    public static readonly string PropIdDt8ColorStatus = ExtensionIdDt8 + "ColorStatus";


    /// <summary>
    /// Extended DALI gear color RGBWAF scene value for (de)activation of scene.
    /// </summary>
    public static readonly string PropIdDt8ColorRgbwSceneX = ExtensionIdDt8 + "ColorRgbwSceneX";


    /// <summary>
    /// Extended DALI gear color TC scene value for (de)activation of scene.
    /// </summary>
    public static readonly string PropIdDt8ColorTcSceneX = ExtensionIdDt8 + "ColorTcSceneX";

    #endregion


    #region Device properties for input devices

    /// <summary>
    /// Is the instance a plug and play controller.
    /// </summary>
    public static readonly string PropIdIsPlugAndPlay = "IsPlugAndPlay";


    /// <summary>
    /// Plug and play controller type.
    /// </summary>
    public static readonly string PropIdPlugAndPlayType = "PlugAndPlayType";


    /// <summary>
    /// Resolution in bit.
    /// </summary>
    public static readonly string PropIdResolution = "Resolution";


    /// <summary>
    /// Event value (low byte only) - read/write.
    /// </summary>
    public static readonly string PropIdEventValue = "EventValue";


    /// <summary>
    /// Event value high.
    /// </summary>
    public static readonly string PropIdEventValueHigh = "EventValueHigh";


    /// <summary>
    /// Event value low.
    /// </summary>
    public static readonly string PropIdEventValueLow = "EventValueLow";


    /// <summary>
    /// Configuration features.
    /// </summary>
    public static readonly string PropIdConfigurationFeatures = "ConfigurationFeatures";


    /// <summary>
    /// Master configuration.
    /// </summary>
    public static readonly string PropIdMasterConfiguration = "MasterConfiguration";


    /// <summary>
    /// ButtonPress - Short.
    /// </summary>
    public static readonly string PropIdBtnShortPress = "BtnShortPress";


    /// <summary>
    /// ButtonPress - Long.
    /// </summary>
    public static readonly string PropIdBtnLongPress = "BtnLongPress";


    /// <summary>
    /// ButtonPress - Double.
    /// </summary>
    public static readonly string PropIdBtnDoublePress = "BtnDoublePress";


    /// <summary>
    /// ButtonPress - Switch.
    /// </summary>
    public static readonly string PropIdBtnSwitch = "BtnSwitch";
    

    /// <summary>
    /// PirMotion.
    /// </summary>
    public static readonly string PropIdPirMotion = "PirMotion";


    /// <summary>
    /// PirBlockTimeMin.
    /// </summary>
    public static readonly string PropIdPirBlockTimeMin = "PirBlockTimeMin";


    /// <summary>
    /// PirBlockTimeMax.
    /// </summary>
    public static readonly string PropIdPirBlockTimeMax = "PirBlockTimeMax";


    /// <summary>
    /// LsLuxCurrent.
    /// </summary>
    public static readonly string PropIdLsLuxCurrent = "LsLuxCurrent";


    /// <summary>
    /// LsLuxMin.
    /// </summary>
    public static readonly string PropIdLsLuxMin = "LsLuxMin";


    /// <summary>
    /// LsLuxMax.
    /// </summary>
    public static readonly string PropIdLsLuxMax = "LsLuxMax";


    /// <summary>
    /// LsDelta.
    /// </summary>
    public static readonly string PropIdLsDelta = "LsDelta";


    /// <summary>
    /// LsSendTimeMin.
    /// </summary>
    public static readonly string PropIdLsSendTimeMin = "LsSendTimeMin";


    /// <summary>
    /// LsSendTimeMax.
    /// </summary>
    public static readonly string PropIdLsSendTimeMax = "LsSendTimeMax";


    /// <summary>
    /// LsHighResolution.
    /// </summary>
    public static readonly string PropIdLsHighResolution = "LsHighResolution";


    /// <summary>
    /// DALI2 device property id for clearring input device instances.
    /// </summary>
    public static readonly string PropIdInpClearInstanceIds = "InpClearInstanceIds";


    /// <summary>
    /// Id of instance.
    /// </summary>
    public static readonly string PropIdInpInstanceId = "InpInstanceId";


    /// <summary>
    /// Poll rate of the instance value in milliseconds.
    /// </summary>
    public static readonly string PropIdInpInstanceValuePollRateInMs = "InpInstanceValuePollRateInMs";


    /// <summary>
    /// Value data of the instance.
    /// </summary>
    public static readonly string PropIdInpInstanceValueData = "InpInstanceValueData";


    /// <summary>
    /// Resolution of data.
    /// </summary>
    public static readonly string PropIdInpInstanceResolution = "Resolution";


    /// <summary>
    /// Event filter.
    /// </summary>
    public static readonly string PropIdInpInstanceEventFilter = "InpInstanceEventFilter";


    /// <summary>
    /// Event priority.
    /// </summary>
    public static readonly string PropIdInpInstanceEventPriority = "InpInstanceEventPriority";


    /// <summary>
    /// Event scheme.
    /// </summary>
    public static readonly string PropIdInpInstanceEventScheme = "InpInstanceEventScheme";


    /// <summary>
    /// Primary group.
    /// </summary>
    public static readonly string PropIdInpInstanceEventPrimaryGroup = "InpInstanceEventPrimaryGroup";


    /// <summary>
    /// Event group 1.
    /// </summary>
    public static readonly string PropIdInpInstanceEventGroup1 = "InpInstanceEventGroup1";


    /// <summary>
    /// Event group 2.
    /// </summary>
    public static readonly string PropIdInpInstanceEventGroup2 = "InpInstanceEventGroup2";


    /// <summary>
    /// Instance error state.
    /// </summary>
    /// <remarks>
    /// One or more errors
    /// </remarks>
    public static readonly string PropIdInpInstanceStatus = "Status";


    /// <summary>
    /// Supported instance features.
    /// </summary>
    /// <remarks>
    /// - INP_FEATURE_INSTANCE_ENABLED
    /// - INP_FEATURE_READ_VALUE
    /// - INP_FEATURE_WRITE_VALUE
    /// - INP_FEATURE_EVENT_MESSAGE
    /// </remarks>
    public static readonly string PropIdInpInstanceFeaturesSupported = "InpInstanceFeaturesSupported";


    /// <summary>
    /// DALI2 device input instance property whether the push button is enabled.
    /// </summary>
    internal static readonly string PropIdInpInstancePbEnabled = "InpInstancePbEnabled";


    /// <summary>
    /// DALI2 device input instance property whether the absolute value input is enabled.
    /// </summary>
    internal static readonly string PropIdInpInstanceAbEnabled = "InpInstanceAbEnabled";


    /// <summary>
    /// DALI2 device input instance property for the push button number timer short.
    /// </summary>
    public static readonly string PropIdInpInstancePbShortTimerTarget = "InpInstancePbShortTimerTarget";

    /// <summary>
    /// DALI2 device input instance property for the push button number timer short.
    /// </summary>
    public static readonly string PropIdInpInstancePbShortTimer = "InpInstancePbShortTimer";


    /// <summary>
    /// DALI2 device input instance property for the push button number timer double.
    /// </summary>
    public static readonly string PropIdInpInstancePbDoubleTimerTarget = "InpInstancePbDoubleTimerTarget";

    /// <summary>
    /// DALI2 device input instance property for the push button number timer double.
    /// </summary>
    public static readonly string PropIdInpInstancePbDoubleTimer = "InpInstancePbDoubleTimer";

    /// <summary>
    /// DALI2 device input instance property for the push button number timer repeat.
    /// </summary>
    public static readonly string PropIdInpInstancePbRepeatTimer = "InpInstancePbRepeatTimer";

    /// <summary>
    /// DALI2 device input instance property for the push button number timer stuck.
    /// </summary>
    public static readonly string PropIdInpInstancePbStuckTimer = "InpInstancePbStuckTimer";


    /// <summary>
    /// DALI2 device input instance property for toggle functionality.
    /// </summary>
    public static readonly string PropIdInpInstanceAbIsSwitch = "InpInstanceAbIsSwitch";

    /// <summary>
    /// DALI2 device input instance property for the absolute value timer report.
    /// </summary>
    public static readonly string PropIdInpInstanceAbReportTimer = "InpInstanceAbReportTimer";

    /// <summary>
    /// DALI2 device input instance property for the absolute value timer deadtime.
    /// </summary>
    public static readonly string PropIdInpInstanceAbDeadtimeTimer = "InpInstanceAbDeadtimeTimer";


    /// <summary>
    /// DALI2 device input instance property for the occupancy timer hold.
    /// </summary>
    public static readonly string PropIdInpInstanceOsHoldTimer = "InpInstanceOsHoldTimer";

    /// <summary>
    /// DALI2 device input instance property for the occupancy timer report.
    /// </summary>
    public static readonly string PropIdInpInstanceOsReportTimer = "InpInstanceOsReportTimer";

    /// <summary>
    /// DALI2 device input instance property for the occupancy deadtime.
    /// </summary>
    public static readonly string PropIdInpInstanceOsDeadtimeTimer = "InpInstanceOsDeadtimeTimer";


    /// <summary>
    /// DALI2 device input instance property for hysteresis.
    /// </summary>
    public static readonly string PropIdInpInstanceLsHysteresis = "InpInstanceLsHysteresis";

    /// <summary>
    /// DALI2 device input instance property for hysteresis minimum.
    /// </summary>
    public static readonly string PropIdInpInstanceLsHysteresisMin = "InpInstanceLsHysteresisMin";

    /// <summary>
    /// DALI2 device input instance property for timer.
    /// </summary>
    public static readonly string PropIdInpInstanceLsReportTimer = "InpInstanceLsReportTimer";

    /// <summary>
    /// DALI2 device input instance property for the illuminance measurement absolute value timer deadtime.
    /// </summary>
    public static readonly string PropIdInpInstanceLsDeadtimeTimer = "InpInstanceLsDeadtimeTimer";
    #endregion

    /// <summary>
    /// Creates the DALI2 device input instance prefix for the provided instance.
    /// </summary>
    /// <param name="instanceNo"></param>
    /// <returns>Prefix.</returns>
    /// <remarks>
    /// Example: For instance 10 the prefix will be
    /// "InpInstance10_"
    /// </remarks>
    public static string CreatePropIdInpInstancePrefix(byte instanceNo)
    {

      // Only instance numbers 0 to 31 get a prefix, which gives 32 distinct prefixes. Any number
      // from 32 to 255 gets no prefix at all. The number is written in plain decimal with no
      // padding, so 5 gives "InpInstance5_" and 31 gives "InpInstance31_". The closing underscore
      // keeps the number apart from the property id that follows it: instance 1 with an id
      // starting "0" reads "InpInstance1_0", and instance 10 reads "InpInstance10_". Without the
      // underscore these two could not be told apart.
      return instanceNo <= 31 ? string.Format("InpInstance{0}_", instanceNo) : string.Empty;
    }

    /// <summary>
    /// Creates the DALI2 device input instance id for the provided instance for the provided property id.
    /// </summary>
    /// <param name="instanceNo"></param>
    /// <param name="propertyId"></param>
    /// <returns>Prefix.</returns>
    /// <remarks>
    /// Example: For instance 10 the prefix will be
    /// "InpInstance10_"
    /// </remarks>
    public static string CreatePropIdInpInstanceId(byte instanceNo, string propertyId)
    {
      // The key is built as prefix followed by property id. Instance 10 with
      // PropIdInpInstanceEventFilter gives "InpInstance10_InpInstanceEventFilter". For instance
      // numbers above 31 the prefix is empty, so the result is the property id unchanged.
      // Concatenating a null property id adds nothing, so the result is the prefix alone.
      return CreatePropIdInpInstancePrefix(instanceNo) + propertyId;
    }
  }
}
