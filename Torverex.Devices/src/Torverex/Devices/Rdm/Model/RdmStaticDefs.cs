/*
 * Defines the string keys that name RDM parameters, their attributes and a few device flags, and
 * converts between RdmParameterId values and text identifiers. Well-known ids map to and from
 * their enum names through two hand-written switches, one for each direction.
 * Manufacturer-specific ids are written as "SupportedParameters#" plus four hex digits and parsed
 * back from that form. A separate key form puts a prefix, a space and a number together, and the
 * prefix helpers split such keys at the first or the last space. All members are static, and the
 * only state is the public fields, which their initializers set in declaration order.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Torverex.Devices.Rdm.Enum;

namespace Torverex.Devices.Rdm.Model
{
    public static class RdmStaticDefs
    {
        /// <summary>
        /// Public, static and not readonly, like every field in this class, so an assignment
        /// anywhere changes the value that all later readers in the process see.
        /// </summary>
        public static char SplitterChar = '¶';

        public static string UniqueId = "UniqueId";
        public static string DeviceInfo = "DeviceInfo";
        /// <summary>
        /// Singular, so it does not contain SupportedParametersPrefix, and IsPrefixIdentifier gives
        /// false for it.
        /// </summary>
        public static string SupportedParameter = "SupportedParameter";
        /// <summary>
        /// DeviceFlags below is initialized from this value, and DeviceFlagKey is initialized from
        /// TriggerFullDiscovery on the next line.
        /// </summary>
        public static string InternalInformation = "InternalInformation";
        public static string TriggerFullDiscovery = "TriggerFullDiscovery";
        /// <summary>
        /// Begins all three supported-parameter forms: the space form from
        /// GetSupportedParameterKey, the '#' form from GetManufacturerSpecificIdentifierByPid, and
        /// the bare "SupportedParameters" name of the well-known id.
        /// GetRdmParameterIdByManufacturerSpecificIdentifier tests for it with an ordinal
        /// StartsWith, so the case must match exactly.
        /// </summary>
        public static string SupportedParametersPrefix = "SupportedParameters";
        public static string PrioritySettings = "PrioritySettings";
        public static string PrioritySettingPrefix = "PrioritySetting";
        public static string Name = "Name";
        /// <summary>
        /// GetIdentifierByPid returns this text for RdmParameterId.None when that id counts as
        /// well-known, but GetRdmParameterIdByIdentifier has no case for "None" and returns null
        /// for it.
        /// </summary>
        public static string None = "None";
        /// <summary>
        /// From here to LockPin, each value is the same text that GetIdentifierByPid returns for
        /// the id of that name. The switches hold their own literals and never read these fields,
        /// so editing a value here changes neither what the switches produce nor what they accept.
        /// </summary>
        public static string DiscoveryUniqueBranch = "DiscoveryUniqueBranch";
        public static string DiscoveryMute = "DiscoveryMute";
        public static string DiscoveryUnmute = "DiscoveryUnmute";
        public static string ManufacturerLabel = "ManufacturerLabel";
        public static string ProductDetailIdList = "ProductDetailIdList";
        public static string PresetPlayback = "PresetPlayback";
        public static string RealTimeClock = "RealTimeClock";
        public static string Language = "Language";
        public static string LanguageCapabilities = "LanguageCapabilities";
        public static string ProxiedDevices = "ProxiedDevices";
        public static string StatusIdDescription = "StatusIdDescription";
        public static string ProxiedDeviceCount = "ProxiedDeviceCount";
        public static string BootSoftwareVersionId = "BootSoftwareVersionId";
        public static string BootSoftwareVersionLabel = "BootSoftwareVersionLabel";
        public static string CapturePreset = "CapturePreset";
        public static string ClearStatusId = "ClearStatusId";
        public static string CommsStatus = "CommsStatus";
        public static string DefaultSlotValue = "DefaultSlotValue";
        public static string DeviceHours = "DeviceHours";
        public static string DeviceLabel = "DeviceLabel";
        public static string DeviceModelDescription = "DeviceModelDescription";
        public static string DevicePowerCycles = "DevicePowerCycles";
        public static string DisplayInvert = "DisplayInvert";
        public static string DisplayLevel = "DisplayLevel";
        public static string DmxPersonality = "DmxPersonality";
        public static string FactoryDefaults = "FactoryDefaults";
        public static string IdentifyDevice = "IdentifyDevice";
        public static string LampHours = "LampHours";
        public static string LampOnMode = "LampOnMode";
        public static string LampState = "LampState";
        public static string LampStrikes = "LampStrikes";
        public static string PanInvert = "PanInvert";
        public static string TiltInvert = "TiltInvert";
        public static string PanTiltSwap = "PanTiltSwap";
        public static string PerformSelftest = "PerformSelftest";
        public static string PowerState = "PowerState";
        /// <summary>
        /// The triple "s" appears the same way in the enum member and in both switch literals, and
        /// GetRdmParameterIdByIdentifier matches only this exact spelling.
        /// </summary>
        public static string QueuedMesssage = "QueuedMesssage";
        public static string StatusMessages = "StatusMessages";
        public static string SubDeviceStatusReportThreshold = "SubDeviceStatusReportThreshold";
        public static string RecordSensors = "RecordSensors";
        public static string SoftwareVersionLabel = "SoftwareVersionLabel";
        public static string SlotDescription = "SlotDescription";
        public static string SlotInfo = "SlotInfo";
        public static string ResetDevice = "ResetDevice";
        public static string SelfTestDescription = "SelfTestDescription";
        public static string IdentifyMode = "IdentifyMode";
        public static string LockState = "LockState";
        public static string LockStateDescription = "LockStateDescription";
        public static string BurnIn = "BurnIn";
        public static string PowerOnSelfTest = "PowerOnSelfTest";
        public static string PresetMergeMode = "PresetMergeMode";
        public static string MaximumLevel = "MaximumLevel";
        public static string LockPin = "LockPin";

        /// <summary>
        /// Several keys from here on share their text with other fields: CommandClass with
        /// AccessibilityClassKey, SlotDefaultValue with SlotDefaultValuePrefix, and the slot,
        /// self-test and lock-state description prefixes with the parameter keys of the same stem
        /// above. A lookup by text cannot tell such pairs apart.
        /// </summary>
        public static string ProtocolVersion = "ProtocolVersion";
        public static string DeviceModelID = "DeviceModelID";
        public static string ProductCategory = "ProductCategory";
        public static string SoftwareVersionID = "SoftwareVersionID";
        public static string Dmx512Footprint = "Dmx512Footprint";
        public static string CurrentDmx512Personality = "CurrentDmx512Personality";
        public static string Dmx512PersonalitiesCount = "Dmx512PersonalitiesCount";
        /// <summary>
        /// Dmx512StartAddress and DmxStartAddress further down are different texts, and only
        /// DmxStartAddress is the parameter name that both switches use.
        /// </summary>
        public static string Dmx512StartAddress = "Dmx512StartAddress";
        public static string SubDeviceCount = "SubDeviceCount";
        public static string SensorCount = "SensorCount";
        public static string ParameterId = "ParameterId";
        public static string PackageDataLength = "PackageDataLength";
        public static string DataType = "DataType";
        public static string CommandClass = "CommandClass";
        public static string Unit = "Unit";
        public static string Prefix = "Prefix";
        public static string Description = "Description";
        public static string Min = "Min";
        public static string Max = "Max";
        public static string Value = "Value";
        public static string LanguageCapability = "LanguageCapability";
        public static string LanguageCode = "LanguageCode";
        public static string PersonalityRequested = "PersonalityRequested";
        public static string Dmx512SlotsRequired = "Dmx512SlotsRequired";
        public static string LockStateRequested = "LockStateRequested";
        public static string Mode = "Mode";
        public static string Level = "Level";
        public static string ProductDetailId = "ProductDetailId";
        public static string Online = "Online";
        public static string DmxPersonalityValue = "DmxPersonalityValue";
        public static string DmxPersonalityCount = "DmxPersonalityCount";
        public static string LockStateCount = "LockStateCount";
        /// <summary>
        /// Each ...Prefix field in this group is one of the strings IsPrefixIdentifier searches
        /// for, except SlotDefaultValuePrefix and ProxyDevicePrefix. Keys built on those two are
        /// not reported as prefix identifiers unless they also contain one of the other prefixes.
        /// </summary>
        public static string SensorDefinitionPrefix = "SensorDefinition";
        public static string SensorValuePrefix = "SensorValue";
        public static string ParameterDescriptionPrefix = "ParameterDescription";
        public static string CustomParameterValuePrefix = "CustomParameterValue";
        /// <summary>
        /// Starts with CustomParameterValuePrefix, so any identifier holding this text already
        /// passes the shorter check in IsPrefixIdentifier.
        /// </summary>
        public static string CustomParameterValueAttributePrefix = "CustomParameterValueAttribute";
        public static string DmxPersonalityDescriptionPrefix = "DmxPersonalityDescription";
        public static string SlotInfoPrefix = "SlotInfo";
        public static string SlotDescriptionPrefix = "SlotDescription";
        public static string SlotDefaultValuePrefix = "SlotDefaultValue";
        public static string SelfTestDescriptionPrefix = "SelfTestDescription";
        public static string ProxyDevicePrefix = "ProxyDevice";
        public static string DmxStartAddress = "DmxStartAddress";
        public static string LockStateDescriptionPrefix = "LockStateDescription";
        public static string SelfTestIdRequested = "SelfTestIdRequested";
        public static string SensorIdRequested = "SensorIdRequested";
        public static string Type = "Type";
        public static string RangeMinimumValue = "RangeMinimumValue";
        public static string RangeMaximumValue = "RangeMaximumValue";
        public static string NormalMinimumValue = "NormalMinimumValue";
        public static string NormalMaximumValue = "NormalMaximumValue";
        public static string RecordedValueSupport = "RecordedValueSupport";
        public static string SensorId = "SensorId";
        public static string PresentValue = "PresentValue";
        public static string LowestDetectedValue = "LowestDetectedValue";
        public static string HighestDetectedValue = "HighestDetectedValue";
        public static string RecordedValue = "RecordedValue";
        public static string SlotOffset = "SlotOffset";
        /// <summary>
        /// Same text as SlotDefaultValuePrefix above.
        /// </summary>
        public static string SlotDefaultValue = "SlotDefaultValue";
        public static string SlotIdRequested = "SlotIdRequested";
        public static string SlotType = "SlotType";
        public static string SlotLabelId = "SlotLabelId";

        public static string PortId = "PortId";
        public static string PortName = "PortName";

        /// <summary>
        /// Keys of the attributes that the model helper stores inside a parameter element.
        /// </summary>
        public static string AccessibilityClassKey = "CommandClass";
        public static string ManufacturerSpecificPrefix = "ManufacturerSpecific";
        public static string CountKey = "Count";
        public static string LockStateIdKey = "LockStateId";
        public static string SelfTestKey = "SelfTest";
        public static string SelfTestIdKey = "SelfTestId";
        public static string PersonalityIndexKey = "Personality";
        public static string PersonalityIdKey = "PersonalityId";
        public static string SlotNumberKey = "SlotNumber";
        /// <summary>
        /// The stored text is "SensorNumber", not the field's name, so code that matches stored
        /// keys must use the value.
        /// </summary>
        public static string SensorDefinitionNumberKey = "SensorNumber";
        public static string CurrentLanguageKey = "CurrentLanguage";
        public static string DeviceKey = "Device";
        /// <summary>
        /// Static fields initialize in textual order, so this picks up "InternalInformation" only
        /// because InternalInformation is declared above it; placed before that field, DeviceFlags
        /// would be null. The same holds for DeviceFlagKey and TriggerFullDiscovery. Since the
        /// reference is read once, a later assignment to InternalInformation does not change
        /// DeviceFlags.
        /// </summary>
        public static string DeviceFlags = InternalInformation;
        public static string DeviceFlagKey = TriggerFullDiscovery;

        /// <summary>
        /// Key of a parameter id inside the supported-parameters element: "SupportedParameters"
        /// followed by the id as four uppercase hex digits.
        /// </summary>
        public static string GetSupportedParameterKey(RdmParameterId pid)
        {
            // X4 pads to four uppercase hex digits, and a ushort never needs more than four. A
            // space separates the prefix and the digits, so 0x00F0 gives "SupportedParameters
            // 00F0" and 0x8001 gives "SupportedParameters 8001". GetPrefixFromPrefixIdentifier
            // returns "SupportedParameters" for such a key, while
            // GetRdmParameterIdByManufacturerSpecificIdentifier finds no '#' in it and returns
            // null.
            return string.Format("{0} {1:X4}", SupportedParametersPrefix, (ushort)pid);
        }

        /// <summary>
        /// Same key as <see cref="GetSupportedParameterKey"/>; the discovery states and the write
        /// task factory look a parameter up by it.
        /// </summary>
        public static string GetSupportedParameterIdentifierByPid(RdmParameterId pid)
        {
            // Delegates instead of formatting again, so any change to the key format in
            // GetSupportedParameterKey applies to both methods.
            return GetSupportedParameterKey(pid);
        }
        

        /// <summary>
        /// Gets the RDM identifier from to a well known RDM parameter id.
        /// </summary>
        /// <param name="pid">The pid.</param>
        /// <returns>
        /// The RDM identifier by the manufacturer specific parameter id.
        /// </returns>
        public static string GetIdentifierByPid(RdmParameterId pid)
        {
            // Well-known ids go through the switch, and every other id goes to
            // GetManufacturerSpecificIdentifierByPid, which returns null unless the extension
            // classes the id as manufacturer-specific. An id of neither kind therefore yields
            // null.
            if (pid.IsWellKnownRdmParameterId())
            {
                switch (pid)
                {
                    // Each returned name is spelled as its enum member, and
                    // GetRdmParameterIdByIdentifier maps every name in this switch back to its id
                    // except "None".
                    case RdmParameterId.None:
                        return "None";
                    case RdmParameterId.DiscoveryUniqueBranch:
                        return "DiscoveryUniqueBranch";
                    case RdmParameterId.DiscoveryMute:
                        return "DiscoveryMute";
                    case RdmParameterId.DiscoveryUnmute:
                        return "DiscoveryUnmute";
                    case RdmParameterId.BootSoftwareVersionId:
                        return "BootSoftwareVersionId";
                    case RdmParameterId.ManufacturerLabel:
                        return "ManufacturerLabel";
                    case RdmParameterId.BootSoftwareVersionLabel:
                        return "BootSoftwareVersionLabel";
                    case RdmParameterId.CapturePreset:
                        return "CapturePreset";
                    case RdmParameterId.ClearStatusId:
                        return "ClearStatusId";
                    case RdmParameterId.CommsStatus:
                        return "CommsStatus";
                    case RdmParameterId.DefaultSlotValue:
                        return "DefaultSlotValue";
                    case RdmParameterId.DeviceHours:
                        return "DeviceHours";
                    case RdmParameterId.DeviceLabel:
                        return "DeviceLabel";
                    case RdmParameterId.DeviceModelDescription:
                        return "DeviceModelDescription";
                    case RdmParameterId.DevicePowerCycles:
                        return "DevicePowerCycles";
                    case RdmParameterId.DisplayInvert:
                        return "DisplayInvert";
                    case RdmParameterId.DisplayLevel:
                        return "DisplayLevel";
                    case RdmParameterId.FactoryDefaults:
                        return "FactoryDefaults";
                    case RdmParameterId.IdentifyDevice:
                        return "IdentifyDevice";
                    case RdmParameterId.LampHours:
                        return "LampHours";
                    case RdmParameterId.LampOnMode:
                        return "LampOnMode";
                    case RdmParameterId.LampState:
                        return "LampState";
                    case RdmParameterId.LampStrikes:
                        return "LampStrikes";
                    case RdmParameterId.PanInvert:
                        return "PanInvert";
                    case RdmParameterId.PanTiltSwap:
                        return "PanTiltSwap";
                    case RdmParameterId.TiltInvert:
                        return "TiltInvert";
                    case RdmParameterId.PerformSelftest:
                        return "PerformSelftest";
                    case RdmParameterId.PowerState:
                        return "PowerState";
                    case RdmParameterId.PresetPlayback:
                        return "PresetPlayback";
                    case RdmParameterId.ProductDetailIdList:
                        return "ProductDetailIdList";
                    case RdmParameterId.ProxiedDeviceCount:
                        return "ProxiedDeviceCount";
                    case RdmParameterId.ProxiedDevices:
                        return "ProxiedDevices";
                    case RdmParameterId.QueuedMesssage:
                        return "QueuedMesssage";
                    case RdmParameterId.RealTimeClock:
                        return "RealTimeClock";
                    case RdmParameterId.StatusMessages:
                        return "StatusMessages";
                    case RdmParameterId.StatusIdDescription:
                        return "StatusIdDescription";
                    case RdmParameterId.SubDeviceStatusReportThreshold:
                        return "SubDeviceStatusReportThreshold";
                    case RdmParameterId.RecordSensors:
                        return "RecordSensors";
                    case RdmParameterId.SoftwareVersionLabel:
                        return "SoftwareVersionLabel";
                    case RdmParameterId.DmxStartAddress:
                        return "DmxStartAddress";
                    case RdmParameterId.SupportedParameters:
                        return "SupportedParameters";
                    case RdmParameterId.ParameterDescription:
                        return "ParameterDescription";
                    case RdmParameterId.DmxPersonalityDescription:
                        return "DmxPersonalityDescription";
                    case RdmParameterId.SensorDefinition:
                        return "SensorDefinition";
                    case RdmParameterId.SensorValue:
                        return "SensorValue";
                    case RdmParameterId.DeviceInfo:
                        return "DeviceInfo";
                    case RdmParameterId.DmxPersonality:
                        return "DmxPersonality";
                    case RdmParameterId.SlotDescription:
                        return "SlotDescription";
                    case RdmParameterId.LanguageCapabilities:
                        return "LanguageCapabilities";
                    case RdmParameterId.Language:
                        return "Language";
                    case RdmParameterId.SlotInfo:
                        return "SlotInfo";
                    case RdmParameterId.ResetDevice:
                        return "ResetDevice";
                    case RdmParameterId.SelfTestDescription:
                        return "SelfTestDescription";
                    case RdmParameterId.IdentifyMode:
                        return "IdentifyMode";
                    case RdmParameterId.LockState:
                        return "LockState";
                    case RdmParameterId.LockStateDescription:
                        return "LockStateDescription";
                    case RdmParameterId.BurnIn:
                        return "BurnIn";
                    case RdmParameterId.PowerOnSelfTest:
                        return "PowerOnSelfTest";
                    case RdmParameterId.PresetMergeMode:
                        return "PresetMergeMode";
                    case RdmParameterId.MaximumLevel:
                        return "MaximumLevel";
                    case RdmParameterId.LockPin:
                        return "LockPin";
                    // A well-known id with no case here returns null and does not fall through to
                    // the manufacturer-specific form. GetPrefixedIdentifierByPid handles the same
                    // id by falling back to four hex digits.
                    default:
                        return null;
                }
            }

            return GetManufacturerSpecificIdentifierByPid(pid);
        }

        /// <summary>
        /// Gets the RDM identifier from to a manufacturer specific RDM parameter id.
        /// </summary>
        /// <param name="pid">The pid.</param>
        /// <returns>The RDM identifier by the manufacturer specific parameter id.</returns>
        public static string GetManufacturerSpecificIdentifierByPid(RdmParameterId pid)
        {
            // Ids that the extension does not class as manufacturer-specific get null, so a
            // well-known id never receives a '#' identifier from this method.
            if (!pid.IsManufacturerSpecificParameterId())
            {
                return null;
            }

            // X4 gives uppercase hex padded to four digits, and a ushort never needs more than
            // four. Example: 0x8001 gives "SupportedParameters#8001" and 0x00A5 gives
            // "SupportedParameters#00A5".
            return String.Format("{0}#{1:X4}", SupportedParametersPrefix, (ushort)pid);
        }

        /// <summary>
        /// Gets the RDM parameter identifier from to a manufacturer specific RDM identifier.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <returns>The RDM identifier by the identifier.</returns>
        public static RdmParameterId? GetRdmParameterIdByManufacturerSpecificIdentifier(string identifier)
        {
            // A null or empty identifier throws an ArgumentException whose message is the text
            // "identifier", whereas GetRdmParameterIdByIdentifier returns null for the same input.
            if (string.IsNullOrEmpty(identifier))
            {
                throw new ArgumentException("identifier");
            }

            // The comparison is ordinal and case-sensitive, so "supportedParameters#8001" returns
            // null.
            if (!identifier.StartsWith(SupportedParametersPrefix, StringComparison.Ordinal))
            {
                return null;
            }

            // The pattern is not anchored, so it finds the first '#' anywhere after the prefix and
            // takes everything after it up to a line break. "SupportedParameters#8001" leaves
            // "#8001", and "SupportedParametersX#12" still matches "#12". The space form
            // "SupportedParameters 8001" has no '#' and returns null.
            var match = Regex.Match(identifier.Substring(SupportedParametersPrefix.Length), @"\#.*");
            if (!match.Success)
            {
                return null;
            }

            ushort value;
            // Drops the '#' and parses the rest as hex with the invariant culture: "8001" gives
            // 0x8001 and "00A5" gives 0xA5. An empty remainder, a "0x" prefix, non-hex text or a
            // value above FFFF fails the parse and returns null, while surrounding whitespace is
            // accepted.
            if (!ushort.TryParse(match.Value.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
            {
                return null;
            }

            // The cast does not check the value against the enum or the manufacturer-specific
            // test. "SupportedParameters#00F0" yields whatever id has the value 0x00F0, whether
            // well-known or not, and an undefined value comes back as a plain number typed as
            // RdmParameterId.
            var rdmParameterId = (RdmParameterId)value;
            return rdmParameterId;
        }

        /// <summary>
        /// Gets the RDM parameter identifier from to a manufacturer specific RDM identifier.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <returns>The RDM identifier by the identifier.</returns>
        public static RdmParameterId? GetRdmParameterIdByIdentifier(string identifier)
        {
            // Null or empty input gives null here rather than an exception.
            if (string.IsNullOrEmpty(identifier))
            {
                return null;
            }

            // The match is exact and case-sensitive against the enum member names. Text in the '#'
            // form, such as "SupportedParameters#8001", and the space form both hit the default
            // and return null; the '#' form is parsed by
            // GetRdmParameterIdByManufacturerSpecificIdentifier instead.
            switch (identifier)
            {
                case "DiscoveryUniqueBranch":
                    return RdmParameterId.DiscoveryUniqueBranch;
                case "DiscoveryMute":
                    return RdmParameterId.DiscoveryMute;
                case "DiscoveryUnmute":
                    return RdmParameterId.DiscoveryUnmute;
                case "BootSoftwareVersionId":
                    return RdmParameterId.BootSoftwareVersionId;
                case "ManufacturerLabel":
                    return RdmParameterId.ManufacturerLabel;
                case "BootSoftwareVersionLabel":
                    return RdmParameterId.BootSoftwareVersionLabel;
                case "CapturePreset":
                    return RdmParameterId.CapturePreset;
                case "ClearStatusId":
                    return RdmParameterId.ClearStatusId;
                case "CommsStatus":
                    return RdmParameterId.CommsStatus;
                case "DefaultSlotValue":
                    return RdmParameterId.DefaultSlotValue;
                case "DeviceHours":
                    return RdmParameterId.DeviceHours;
                case "DeviceLabel":
                    return RdmParameterId.DeviceLabel;
                case "DeviceModelDescription":
                    return RdmParameterId.DeviceModelDescription;
                case "DevicePowerCycles":
                    return RdmParameterId.DevicePowerCycles;
                case "DisplayInvert":
                    return RdmParameterId.DisplayInvert;
                case "DisplayLevel":
                    return RdmParameterId.DisplayLevel;
                case "DmxPersonalityDescription":
                    return RdmParameterId.DmxPersonalityDescription;
                case "FactoryDefaults":
                    return RdmParameterId.FactoryDefaults;
                case "IdentifyDevice":
                    return RdmParameterId.IdentifyDevice;
                case "LampHours":
                    return RdmParameterId.LampHours;
                case "LampOnMode":
                    return RdmParameterId.LampOnMode;
                case "LampState":
                    return RdmParameterId.LampState;
                case "LampStrikes":
                    return RdmParameterId.LampStrikes;
                case "PanInvert":
                    return RdmParameterId.PanInvert;
                case "PanTiltSwap":
                    return RdmParameterId.PanTiltSwap;
                case "TiltInvert":
                    return RdmParameterId.TiltInvert;
                case "PerformSelftest":
                    return RdmParameterId.PerformSelftest;
                case "PowerState":
                    return RdmParameterId.PowerState;
                case "PresetPlayback":
                    return RdmParameterId.PresetPlayback;
                case "ProductDetailIdList":
                    return RdmParameterId.ProductDetailIdList;
                case "ProxiedDeviceCount":
                    return RdmParameterId.ProxiedDeviceCount;
                case "ProxiedDevices":
                    return RdmParameterId.ProxiedDevices;
                case "QueuedMesssage":
                    return RdmParameterId.QueuedMesssage;
                case "RealTimeClock":
                    return RdmParameterId.RealTimeClock;
                case "StatusMessages":
                    return RdmParameterId.StatusMessages;
                case "StatusIdDescription":
                    return RdmParameterId.StatusIdDescription;
                case "SubDeviceStatusReportThreshold":
                    return RdmParameterId.SubDeviceStatusReportThreshold;
                case "RecordSensors":
                    return RdmParameterId.RecordSensors;
                case "SoftwareVersionLabel":
                    return RdmParameterId.SoftwareVersionLabel;
                case "DmxStartAddress":
                    return RdmParameterId.DmxStartAddress;
                case "SupportedParameters":
                    return RdmParameterId.SupportedParameters;
                case "ParameterDescription":
                    return RdmParameterId.ParameterDescription;
                case "DeviceInfo":
                    return RdmParameterId.DeviceInfo;
                case "SensorDefinition":
                    return RdmParameterId.SensorDefinition;
                case "SensorValue":
                    return RdmParameterId.SensorValue;
                case "DmxPersonality":
                    return RdmParameterId.DmxPersonality;
                case "SlotDescription":
                    return RdmParameterId.SlotDescription;
                case "LanguageCapabilities":
                    return RdmParameterId.LanguageCapabilities;
                case "Language":
                    return RdmParameterId.Language;
                case "SlotInfo":
                    return RdmParameterId.SlotInfo;
                case "ResetDevice":
                    return RdmParameterId.ResetDevice;
                case "SelfTestDescription":
                    return RdmParameterId.SelfTestDescription;
                case "IdentifyMode":
                    return RdmParameterId.IdentifyMode;
                case "BurnIn":
                    return RdmParameterId.BurnIn;
                case "LockState":
                    return RdmParameterId.LockState;
                case "LockStateDescription":
                    return RdmParameterId.LockStateDescription;
                case "PowerOnSelfTest":
                    return RdmParameterId.PowerOnSelfTest;
                case "PresetMergeMode":
                    return RdmParameterId.PresetMergeMode;
                case "MaximumLevel":
                    return RdmParameterId.MaximumLevel;
                case "LockPin":
                    return RdmParameterId.LockPin;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns true when any listed prefix occurs anywhere in the identifier, using an ordinal,
        /// case-sensitive substring search. Bare parameter names also pass because they contain
        /// their own prefix text, so "SlotInfo", "SensorValue" and "SupportedParameters" all give
        /// true, as does "SupportedParameters#8001". A null identifier throws
        /// NullReferenceException at the first Contains call.
        /// </summary>
        public static bool IsPrefixIdentifier(string identifier)
        {
            return
                identifier.Contains(SupportedParametersPrefix) ||
                identifier.Contains(DmxPersonalityDescriptionPrefix) ||
                identifier.Contains(LockStateDescriptionPrefix) ||
                identifier.Contains(ParameterDescriptionPrefix) ||
                identifier.Contains(SelfTestDescriptionPrefix) ||
                identifier.Contains(SensorDefinitionPrefix) ||
                identifier.Contains(SensorValuePrefix) ||
                identifier.Contains(CustomParameterValuePrefix) ||
                identifier.Contains(CustomParameterValueAttributePrefix) ||
                identifier.Contains(SlotDescriptionPrefix) ||
                identifier.Contains(SlotInfoPrefix);
        }

        /// <summary>
        /// Null or empty input returns -1 without scanning, and so does any text that does not end
        /// in a parsable integer. A parsed value of -1 cannot be told apart from that failure.
        /// </summary>
        public static int GetIdFromPrefixIdentifier(string identifier)
        {
            int id;
            if (!string.IsNullOrEmpty(identifier))
            {
                string idStr = string.Empty;
                // Walks backwards from the end, prepending each character to idStr until it meets
                // a space, so "SensorDefinition 12" collects "12". With no space, the whole
                // identifier is collected. With a trailing space, the loop stops at once and idStr
                // stays empty.
                for (var i = identifier.Length - 1; i >= 0; i--)
                {
                    if (identifier[i] != ' ')
                    {
                        idStr = identifier[i] + idStr;
                    }
                    else
                    {
                        break;
                    }
                }

                // Parses in decimal with the default integer style, so "12" gives 12, while "1A"
                // or an empty string fails and the method returns -1.
                if (int.TryParse(idStr, out id))
                {
                    return id;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns the text before the first space, or an empty string when there is no space or
        /// the space is the first character; "SensorValue 3" gives "SensorValue". For "A B 3" this
        /// returns "A" while GetIdFromPrefixIdentifier reads 3, so the middle part belongs to
        /// neither result. A null identifier throws at IndexOf.
        /// </summary>
        public static string GetPrefixFromPrefixIdentifier(string identifier)
        {
            string result = "";

            var p = identifier.IndexOf(' ');
            if (p > 0)
            {
                result = identifier.Substring(0, p);
            }

            return result;
        }

        /// <summary>
        /// Builds the literal "&lt;prefix&gt;" followed directly, with no separator, by either the
        /// well-known name or four uppercase hex digits.
        /// </summary>
        internal static string GetPrefixedIdentifierByPid(RdmParameterId pid)
        {
            if (pid.IsWellKnownRdmParameterId())
            {
                string identifier = GetIdentifierByPid(pid);
                if (!string.IsNullOrEmpty(identifier))
                {
                    // For example, DeviceInfo gives "<prefix>DeviceInfo".
                    return "<prefix>" + identifier;
                }
            }

            // Reached by manufacturer-specific ids and by well-known ids for which
            // GetIdentifierByPid returns null; 0x8001 gives "<prefix>8001". The result has neither
            // a '#' nor a space, so GetRdmParameterIdByManufacturerSpecificIdentifier and the
            // prefix helpers do not parse it back.
            return "<prefix>" + string.Format("{0:X4}", (ushort)pid);
        }

    }
}
