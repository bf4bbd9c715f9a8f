/*
 * Carries one reading from one sensor of one device: the device Guid, the sensor type and index,
 * the reading's time and its numeric value. The first constructor takes these values directly. The
 * second reads them back from the JObject that ToJsonString produces, under the same keys, so the
 * two round-trip. CollectedData.FromJsonString reaches the JSON constructor when the type tag is
 * CollectedDataType_SensorFeedData, and any exception thrown while reading the fields becomes a
 * null result there.
 */
using System;
using Torverex.Devices.Description;
using Newtonsoft.Json.Linq;

namespace Torverex.Devices.DataCollection
{
    internal sealed class SensorDataSampleEvent : CollectedData
    {
        public SensorDataSampleEvent(Guid sourceDevice, TorverexSensorType sensorType, int sensorIndex, DateTime timestamp,
            double value) :
            base(CollectedDataType.SensorData)
        {
            SourceDevice = sourceDevice;
            SensorType = sensorType;
            SensorIndex = sensorIndex;
            Timestamp = timestamp;
            Value = value;
        }

        public SensorDataSampleEvent(JObject json) : base(CollectedDataType.SensorData)
        {
            SourceDevice = Guid.Parse(json[JsonKeyNames.SensorDataSampleEventSourceDeviceJsonKey].Value<string>());
            // The sensor type is stored by enum member name, matching SensorType.ToString() in
            // ToJsonString. Renaming a member therefore stops older strings from parsing, and
            // Enum.Parse throws ArgumentException on an unknown name.
            SensorType = (TorverexSensorType)Enum.Parse(typeof(TorverexSensorType),
                json[JsonKeyNames.SensorDataSampleSensorTypeJsonKey].Value<string>());
            SensorIndex = json[JsonKeyNames.SensorDataSampleSensorIndexJsonKey].Value<Int32>();
            Timestamp = json[JsonKeyNames.SensorDataSampleTimestampJsonKey].Value<DateTime>();
            Value = json[JsonKeyNames.SensorDataSampleValueJsonKey].Value<Double>();
        }

        public Guid SourceDevice { get; }

        public TorverexSensorType SensorType { get; }

        public int SensorIndex { get; }

        public override DateTime Timestamp { get; }

        public double Value { get; }

        public override string ToJsonString()
        {
            return new JObject
            {
                [JsonKeyNames.CollectedDataTypeJsonKey] = JsonKeyNames.CollectedDataType_SensorFeedData,
                [JsonKeyNames.SensorDataSampleEventSourceDeviceJsonKey] = SourceDevice,
                [JsonKeyNames.SensorDataSampleSensorTypeJsonKey] = SensorType.ToString(),
                [JsonKeyNames.SensorDataSampleSensorIndexJsonKey] = SensorIndex,
                [JsonKeyNames.SensorDataSampleTimestampJsonKey] = Timestamp,
                [JsonKeyNames.SensorDataSampleValueJsonKey] = Value
            }.ToString(Newtonsoft.Json.Formatting.None);
        }
    }
}
