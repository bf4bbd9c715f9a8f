/*
 * Read-only view of one RdmDeviceImpl for API output. Scalar properties read through to the device
 * on every access, while the sensor list is built once at construction for indexes 0 up to
 * SensorCount minus one.
 */
using System.Collections.Generic;
using Torverex.Model.Devices;
using Torverex.Model.Devices.Rdm;

namespace Torverex.Sympholight.PublicApi.Rdm;

public class RdmDeviceInfo
{
    private readonly RdmDeviceImpl            _device;
    private readonly List<RdmSensorInfo>      _sensors;

    internal RdmDeviceInfo(RdmDeviceImpl device)
    {
        _device = device;
        _sensors = new List<RdmSensorInfo>(_device.DeviceInfo.SensorCount);
        // Each RdmSensorInfo looks up its definition and value by index, so SensorCount must not
        // exceed the number of sensor definitions, or that lookup throws.
        for (byte i = 0; i < _device.DeviceInfo.SensorCount; ++i)
            _sensors.Add(new RdmSensorInfo(_device, i));
    }

    public string Identifier => _device.Identifier;
    public string Name => _device.DeviceLabel;
    public string Manufacturer => _device.ManufacturerLabel;
    public uint SoftwareVersion => _device.DeviceInfo.SoftwareVersionId;
    public string SoftwareVersionLabel => _device.SoftwareVersionLabel;
    public ushort ModelId => _device.DeviceInfo.DeviceModelId;
    public ushort DmxStartAddress => _device.DmxStartAddress;
    public ushort DmxFootprint => _device.DeviceInfo.DmxFootprint;
    public byte DmxPersonality => _device.DeviceInfo.DmxPersonality;
    public byte DmxPersonalityCount => _device.DeviceInfo.DmxPersonalityCount;
    public uint? DeviceHours => _device.DeviceHours;
    public uint? PowerCycles => _device.DevicePowerCycles;
    public LampState? LampState => _device.LampState;

    public IReadOnlyCollection<RdmSensorInfo> Sensors => _sensors.AsReadOnly();
}
