/*
 * Represents an RDM device whose state is mirrored to MQTT topics under rdm/<lowercased device
 * identifier>/. The constructor passes six device properties to ForwardChangesToMqtt with fixed
 * topics. OnReload rebuilds one sensor-value property per sensor definition, then publishes the
 * device-info fields and sensor metadata. The sensor-value list is exposed internally so sensor
 * views can read values by the same index as SensorDefinitions.
 */
using Torverex.DistributedData; using Torverex.DistributedData.NetCore; using Torverex.DistributedData.NetCore.Mqtt; using Torverex.Model.Devices.Rdm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using MQTTnet;

namespace Torverex.Sympholight.PublicApi.Rdm;

public class RdmDeviceImpl : RdmDevice
{
    private readonly IMqttAccessor _mqttAccessor;
    /// <summary>
    /// Holds one sensor-value property per SensorDefinitions entry, in the same order;
    /// UpdateSensorDefinitions and RdmSensorInfo rely on index i here matching definition i.
    /// </summary>
    protected readonly List<IDistributedObjectProperty<double?>> _sensorProperties = new List<IDistributedObjectProperty<double?>>();

    public RdmDeviceImpl (DistributedRepository owner, string type, string identifier, IMqttAccessor mqttAccessor)
        : base(owner, type, identifier)
    {
        _mqttAccessor = mqttAccessor;
        // Label and manufacturer use Prefix with literal names, so for device ABC the label topic
        // is rdm/abc/label; the other properties derive their topic from the property name.
        DeviceLabelProperty.ForwardChangesToMqtt(mqttAccessor, null, Prefix("label"));
        ManufacturerLabelProperty.ForwardChangesToMqtt(mqttAccessor, null, Prefix("manufacturer"));
        DeviceHoursProperty.ForwardChangesToMqtt(mqttAccessor, null, PrefixProperty(DeviceHoursProperty));
        DevicePowerCyclesProperty.ForwardChangesToMqtt(mqttAccessor, null, PrefixProperty(DevicePowerCyclesProperty));
        LampStateProperty.ForwardChangesToMqtt(mqttAccessor, null, PrefixProperty(LampStateProperty));
        DmxStartAddressProperty.ForwardChangesToMqtt(mqttAccessor, null, PrefixProperty(DmxStartAddressProperty));
    }

    internal IReadOnlyList<IDistributedObjectProperty<double?>> SensorProperties => _sensorProperties;

    protected override void OnReload()
    {
        // Clearing first keeps the list aligned with the current definitions instead of appending
        // to entries from an earlier reload.
        _sensorProperties.Clear();

        int numSensorDefinitions = SensorDefinitions.Count;
        for (int i = 0; i < numSensorDefinitions; i++)
        {
            var sensorDefinition = SensorDefinitions.ElementAt(i);
            var sensorProperty = RegisterProperty<double?>(sensorDefinition.Identifier, null);
            _sensorProperties.Add(sensorProperty);
        }

        // Publishing comes after the list is rebuilt, because UpdateSensorDefinitions indexes
        // _sensorProperties by definition position.
        UpdateDeviceInfo();
        UpdateSensorDefinitions();
    }

    private void UpdateSensorDefinitions()
    {
        for (int i = 0; i < SensorDefinitions.Count; i++)
        {
            var definition = SensorDefinitions.ElementAt(i);
            // Description, SensorType and Unit are published unconditionally, so a null in any of
            // them makes MqttPublish throw, and later sensors are not processed.
            var identifier = Prefix(definition.Identifier);
            MqttPublish(identifier + "/description", definition.Description);
            MqttPublish(identifier + "/type", definition.SensorType);
            MqttPublish(identifier + "/unit", definition.Unit);
            // Range and normal limits are optional, and a topic is published only for a limit that
            // has a value.
            if (definition.RangeMin.HasValue)
            {
                MqttPublish(identifier + "/rangemin", definition.RangeMin.Value);
            }
            if (definition.RangeMax.HasValue)
            {
                MqttPublish(identifier + "/rangemax", definition.RangeMax.Value);
            }
            if (definition.NormalMin.HasValue)
            {
                MqttPublish(identifier + "/normalmin", definition.NormalMin.Value);
            }
            if (definition.NormalMax.HasValue)
            {
                MqttPublish(identifier + "/normalmax", definition.NormalMax.Value);
            }
            _sensorProperties[i].ForwardChangesToMqtt(_mqttAccessor, null, identifier + "/value");
        }
    }

    private void UpdateDeviceInfo()
    {
        var deviceInfoIdentifier = PrefixProperty(DeviceInfoProperty);
        MqttPublish(deviceInfoIdentifier + "/deviceModelId", DeviceInfo.DeviceModelId);
        MqttPublish(deviceInfoIdentifier + "/productCategory", DeviceInfo.ProductCategory);
        MqttPublish(deviceInfoIdentifier + "/softwareVersionId", DeviceInfo.SoftwareVersionId);
        MqttPublish(deviceInfoIdentifier + "/subDeviceCount", DeviceInfo.SubDeviceCount);
        MqttPublish(deviceInfoIdentifier + "/sensorCount", DeviceInfo.SensorCount);
        MqttPublish(deviceInfoIdentifier + "/dmxFootprint", DeviceInfo.DmxFootprint);
        MqttPublish(deviceInfoIdentifier + "/dmxPersonality", DeviceInfo.DmxPersonality);
        MqttPublish(deviceInfoIdentifier + "/dmxPersonalityCount", DeviceInfo.DmxPersonalityCount);
    }

    private void MqttPublish<TValue>(string topic, TValue message)
    {
        // Null is rejected because the payload is the message's ToString text; a footprint of 512,
        // for example, is sent as the text 512.
        if (message == null)
        {
            throw new ArgumentNullException(nameof(message));
        }
        _mqttAccessor.PublishAsync(
            new MqttApplicationMessageBuilder()
                .WithTopic(topic)
                .WithPayload(message.ToString()!)
                .Build());
    }

    /// <summary>
    /// Converts a PascalCase name to lower snake case: for DeviceHours, D becomes d, evice is
    /// copied, H becomes _h and ours is copied, giving device_hours.
    /// </summary>
    private static string ToSnakeCase(string identifier)
    {
        if (identifier == null)
        {
            throw new ArgumentNullException(nameof(identifier));
        }

        // A string shorter than two characters is returned unchanged, so a single uppercase letter
        // is not lowercased.
        if (identifier.Length < 2)
        {
            return identifier;
        }

        var sb = new StringBuilder();
        sb.Append(char.ToLowerInvariant(identifier[0]));
        for (var i = 1; i < identifier.Length; ++i)
        {
            var c = identifier[i];
            if (char.IsUpper(c))
            {
                sb.Append('_');
                sb.Append(char.ToLowerInvariant(c));
            }
            else
            {
                sb.Append(c);
            }
        }
        return sb.ToString();
    }

    private string Prefix(string identifier)
    {
        // Lowercases both parts without inserting underscores, unlike PrefixProperty; device ABC
        // and identifier Temp give rdm/abc/temp.
        return "rdm/" + Identifier.ToLowerInvariant() + "/" + identifier.ToLowerInvariant();
    }

    /// <summary>
    /// A property named DmxStartAddress on device ABC maps to rdm/abc/dmx_start_address.
    /// </summary>
    private string PrefixProperty<TValue>(IDistributedObjectProperty<TValue> property)
    {
        return "rdm/" + Identifier.ToLowerInvariant() + "/" + ToSnakeCase(property.Name);
    }
}
