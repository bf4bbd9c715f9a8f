/*
 * Describes one sensor of an RDM device by index, combining its definition metadata with the
 * sensor value read at construction.
 */
using System.Linq;
using Torverex.Model.Devices.Rdm;

namespace Torverex.Sympholight.PublicApi.Rdm;

public class RdmSensorInfo
{
    private readonly SensorDefinitionData     _sensorDefinitionData;
    private readonly byte                     _sensorIndex;
    private readonly double?                  _sensorValue;

    internal RdmSensorInfo(RdmDeviceImpl device, byte sensorIndex)
    {
        _sensorIndex = sensorIndex;
        _sensorDefinitionData = device.SensorDefinitions.ElementAt(sensorIndex);
        // The value is copied once here, so later sensor updates do not show in this object,
        // whereas the metadata getters read the stored definition. An index beyond either list
        // makes ElementAt throw.
        _sensorValue = device.SensorProperties.ElementAt(sensorIndex).Value;
    }

    public byte Index => _sensorIndex;
    public string Name => _sensorDefinitionData.Description;
    public SensorType Type => _sensorDefinitionData.SensorType;
    public string Unit => _sensorDefinitionData.Unit;
    public double? Value => _sensorValue;
    public double? RangeMin => _sensorDefinitionData.RangeMin;
    public double? RangeMax => _sensorDefinitionData.RangeMax;
    public double? NormalMin => _sensorDefinitionData.NormalMin;
    public double? NormalMax => _sensorDefinitionData.NormalMax;
}
