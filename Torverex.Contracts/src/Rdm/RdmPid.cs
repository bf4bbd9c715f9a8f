/*
 * Defines RDM parameter identifiers as 16-bit values, so each member converts directly to and from
 * a ushort. Every member has an explicit number, so reordering the members leaves their values
 * unchanged.
 */
namespace Torverex.Contracts.Rdm;

public enum RdmPid : ushort
{
    /// <summary>
    /// Zero is the default of an RdmPid that was never assigned, so such a field reads as None.
    /// </summary>
    None = 0,

    DiscoveryUniqueBranch = 0x0100,
    DiscoveryMute = 0x0200,
    DiscoveryUnmute = 0x0300,

    ProxiedDevices = 0x1000,
    ProxiedDeviceCount = 0x1100,

    CommsStatus = 0x1500,

    QueuedMesssage = 0x2000,

    StatusMessages = 0x3000,
    StatusIdDescription = 0x3100,
    ClearStatusId = 0x3200,
    SubDeviceStatusReportThreshold = 0x3300,

    SupportedParameters = 0x5000,
    ParameterDescription = 0x5100,

    DeviceInfo = 0x6000,
    ProductDetailIdList = 0x7000,
    DeviceModelDescription = 0x8000,
    ManufacturerLabel = 0x8100,
    DeviceLabel = 0x8200,
    FactoryDefaults = 0x9000,
    LanguageCapabilities = 0xA000,
    Language = 0xB000,
    SoftwareVersionLabel = 0xC000,
    BootSoftwareVersionId = 0xC100,
    BootSoftwareVersionLabel = 0xC200,
    DmxPersonality = 0xE000,
    DmxPersonalityDescription = 0xE100,
    DmxStartAddress = 0xF000,
    /// <summary>
    /// The members are not in numeric order: SlotInfo at 0x2001 follows DmxStartAddress at 0xF000.
    /// </summary>
    SlotInfo = 0x2001,
    SlotDescription = 0x2101,
    DefaultSlotValue = 0x2201,

    /// <summary>
    /// Within this group, and in the lamp, display and pan/tilt groups below, the low byte is
    /// shared and the high byte counts up: SensorDefinition is 0x0002, SensorValue 0x0102 and
    /// RecordSensors 0x0202.
    /// </summary>
    SensorDefinition = 0x0002,
    SensorValue = 0x0102,
    RecordSensors = 0x0202,

    DeviceHours = 0x0004,
    LampHours = 0x0104,
    LampStrikes = 0x0204,
    LampState = 0x0304,
    LampOnMode = 0x0404,
    DevicePowerCycles = 0x0504,

    DisplayInvert = 0x0005,
    DisplayLevel = 0x0105,
    PanInvert = 0x0006,
    TiltInvert = 0x0106,
    PanTiltSwap = 0x0206,
    RealTimeClock = 0x0306,

    IdentifyDevice = 0x0010,
    ResetDevice = 0x0110,
    PowerState = 0x1010,
    PerformSelftest = 0x2010,
    SelfTestDescription = 0x2110,
    CapturePreset = 0x3010,
    PresetPlayback = 0x3110,
    IdentifyMode = 0x4010,
    LockState = 0x4106,
    LockStateDescription = 0x4206,
    BurnIn = 0x4004,
    PowerOnSelfTest = 0x4410,
    PresetMergeMode = 0x4310,

    MaximumLevel = 0x4203,
}
