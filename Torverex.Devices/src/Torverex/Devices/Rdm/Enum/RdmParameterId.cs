namespace Torverex.Devices.Rdm.Enum
{
    /// <summary>
    /// Each ID is written with its two bytes swapped relative to the protocol's big-endian PID,
    /// e.g. DEVICE_INFO 0x0060 appears as 0x6000, so conversion to and from the wire must swap
    /// bytes.
    /// </summary>
    public enum RdmParameterId : ushort
    {
        /// <summary>
        /// Zero stands for no parameter and is never sent as a request.
        /// </summary>
        None = 0x0000,

        ///////////////////////////////////////////
        // Network Management Parameters
        // From ANSI E1.20-2010
        DiscoveryUniqueBranch = 0x0100,
        DiscoveryMute = 0x0200,
        DiscoveryUnmute = 0x0300,
        ProxiedDevices = 0x1000,
        ProxiedDeviceCount = 0x1100,
        CommsStatus = 0x1500,

        ///////////////////////////////////////////
        // Status Collection Parameters
        // From ANSI E1.20-2010
        QueuedMesssage = 0x2000,
        StatusMessages = 0x3000,
        StatusIdDescription = 0x3100,
        ClearStatusId = 0x3200,
        SubDeviceStatusReportThreshold = 0x3300,

        ///////////////////////////////////////////
        // RDM Information Parameters
        // From ANSI E1.20-2010
        SupportedParameters = 0x5000,
        ParameterDescription = 0x5100,

        ///////////////////////////////////////////
        // Product Information Parameters
        // From ANSI E1.20-2010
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

        ///////////////////////////////////////////
        // DMX512 Setup Parameters
        // From ANSI E1.20-2010
        DmxPersonality = 0xE000,
        DmxPersonalityDescription = 0xE100,
        DmxStartAddress = 0xF000,

        /// <summary>
        /// These are listed out of numeric order; only the value matters, not the position in the
        /// enum.
        /// </summary>
        SlotInfo = 0x2001,
        SlotDescription = 0x2101,
        DefaultSlotValue = 0x2201,

        /// <summary>
        /// Sensor IDs follow the same swapped layout, e.g. 0x0200 becomes 0x0002.
        /// </summary>
        SensorDefinition = 0x0002,
        SensorValue = 0x0102,
        RecordSensors = 0x0202,

        ///////////////////////////////////////////
        // Dimmer Settings Parameters
        // From ANSI E1.20-2010
        DeviceHours = 0x0004,
        LampHours = 0x0104,
        LampStrikes = 0x0204,
        LampState = 0x0304,
        LampOnMode = 0x0404,
        DevicePowerCycles = 0x0504,

        ///////////////////////////////////////////
        // Display Settings Parameters
        // From ANSI E1.20-2010
        DisplayInvert = 0x0005,
        DisplayLevel = 0x0105,

        ///////////////////////////////////////////
        // Configuration Parameters
        // From ANSI E1.20-2010
        PanInvert = 0x0006,
        TiltInvert = 0x0106,
        PanTiltSwap = 0x0206,
        RealTimeClock = 0x0306,

        ///////////////////////////////////////////
        // Control Parameters
        // From ANSI E1.20-2010
        IdentifyDevice = 0x0010,
        ResetDevice = 0x0110,
        PowerState = 0x1010,
        PerformSelftest = 0x2010,
        SelfTestDescription = 0x2110,
        CapturePreset = 0x3010,
        PresetPlayback = 0x3110,
        IdentifyMode = 0x4010,

        //////////////////////////////////////////
        // E1.37-1 added Lock/Unlock optionally to save programming to protect settings from accidental changes
        LockState = 0x4106,
        LockStateDescription = 0x4206,

        /// <summary>
        /// The following IDs are grouped outside the commented sections, but their values follow
        /// the same byte layout.
        /// </summary>
        BurnIn = 0x4004,

        PowerOnSelfTest = 0x4410,

        PresetMergeMode = 0x4310,

        MaximumLevel = 0x4203,

        LockPin = 0x4006,

        /// <summary>
        /// Manufacturer-specific ids that the full-discovery trigger watches. Their real values
        /// are not in the repository: these are placeholders, distinct values in the
        /// manufacturer-specific range (wire 0xF001-0xF008, stored byte-swapped like the ids
        /// above).
        /// </summary>
        Name = 0x01F0,
        CapabilityList = 0x02F0,
        RoleList = 0x03F0,
        DetectCapabilityNames = 0x04F0,
        DimmerHours = 0x05F0,
        PowerUpTime = 0x06F0,
        PowerControlStates = 0x07F0,
        PowerUsageIndex = 0x08F0
    }
}
