using Torverex.Model.Devices.Rdm;

namespace Torverex.Sympholight.Rdm;

/// <summary>
///     Represents a descriptor of an Torverex RDM device.
/// </summary>
internal sealed class RdmDeviceDescriptor {
    /// <summary>
    ///     Initializes a new <see cref="RdmDeviceDescriptor" /> to describe an RDM device.
    /// </summary>
    /// <param name="deviceInfoData"><see cref="DeviceInfoData" /> of the device.</param>
    /// <param name="dmxStartAddress">DMX512 start address of the device.</param>
    /// <param name="deviceLabel">Label of the device, <see cref="string.Empty" /> if none.</param>
    /// <param name="manufacturerLabel">Label of the device manufacturer, <see cref="string.Empty" /> if none.</param>
    /// <param name="softwareVersionLabel">Label of the device software version.</param>
    /// <param name="sensorDefinitions">
    ///     Array of <see cref="SensorDefinitionData" />, empty-length array if
    ///     <see cref="DeviceInfoData.SensorCount" /> was zero.
    /// </param>
    /// <param name="deviceHours">Optional amount of <see cref="DeviceHours" /> device has.</param>
    /// <param name="devicePowerCycles">Optional amount of <see cref="DevicePowerCycles" /> device has.</param>
    /// <param name="lampState">Optional <see cref="LampState" /> the device's lamps are in.</param>
    /// <param name="sensorValues">
    ///     Optional array of <see cref="short" /> which denote a present <see cref="SensorDefinitionData" />
    ///     value.
    /// </param>
    public RdmDeviceDescriptor(
        DeviceInfoData deviceInfoData,
        ushort dmxStartAddress,
        string deviceLabel,
        string manufacturerLabel,
        string softwareVersionLabel,
        SensorDefinitionData[] sensorDefinitions,
        uint? deviceHours,
        uint? devicePowerCycles,
        LampState? lampState,
        short?[] sensorValues) {
        // The constructor stores the arrays as passed without copying or checking them, so callers
        // must not mutate them afterwards; SensorValues is read index-by-index against
        // SensorDefinitions, so both arrays are expected to have SensorCount entries.
        SensorDefinitions = sensorDefinitions;
        DeviceHours = deviceHours;
        DevicePowerCycles = devicePowerCycles;
        LampState = lampState;
        // An entry of SensorValues is null when the device exposed no present value for that
        // sensor, and the definition at the same index still exists.
        SensorValues = sensorValues;
        // DeviceInfo is kept whole so consumers can read SensorCount, footprint and personality
        // without the observer copying each field.
        DeviceInfo = deviceInfoData;
        DmxStartAddress = dmxStartAddress;
        // DeviceLabel and ManufacturerLabel are never null when built by the observer, which
        // substitutes an empty string when the attribute is absent.
        DeviceLabel = deviceLabel;
        ManufacturerLabel = manufacturerLabel;
        SoftwareVersionLabel = softwareVersionLabel;
    }

    /// <summary><see cref="SensorDefinitionData" /> for <see cref="DeviceInfoData.SensorCount" /> sensors of a device.</summary>
    public SensorDefinitionData[] SensorDefinitions { get; }

    /// <summary>A <see cref="uint" />, denoting a device's amount of "Hours".</summary>
    public uint? DeviceHours { get; }

    /// <summary>A <see cref="uint" />, denoting a device's amount of times it went through a power on/off cycle.</summary>
    public uint? DevicePowerCycles { get; }

    /// <summary>
    ///     A <see cref="LampState" />, denoting a device's <see cref="LampState" />.
    /// </summary>
    public LampState? LampState { get; }

    /// <summary>
    ///     Array of <see cref="short" />, denoting a device's sensor value for the <see cref="SensorDefinitions" /> at the
    ///     same index.
    /// </summary>
    public short?[] SensorValues { get; }

    /// <summary>The <see cref="DeviceInfoData" />.</summary>
    public DeviceInfoData DeviceInfo { get; }

    /// <summary>The DMX512 start address of the device.</summary>
    public ushort DmxStartAddress { get; }

    /// <summary>Optional, the label of the device.</summary>
    public string DeviceLabel { get; }

    /// <summary>The <see cref="string" /> of the device's manufacturer, may be "". Mainly used for UI.</summary>
    public string ManufacturerLabel { get; }

    /// <summary>The <see cref="string" /> of the device's Software version.</summary>
    public string SoftwareVersionLabel { get; }
}
