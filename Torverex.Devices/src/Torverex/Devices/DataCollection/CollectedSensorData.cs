/*
 * Holds one timestamped reading from a numbered sensor of a given type on a source device, built
 * either from live values or from JSON. It writes itself as compact JSON whose keys the JSON
 * constructor reads back.
 */
using Torverex.Devices.Description;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Torverex.Devices.DataCollection
{
    internal sealed class CollectedSensorData : CollectedData
    {
        public CollectedSensorData(Guid sourceDevice, TorverexSensorType sensorType, int sensorIndex, DateTime timestamp, double value)
            : base(CollectedDataType.SensorData)
        {
            this.SourceDevice = sourceDevice;
            this.SensorType = sensorType;
            this.SensorIndex = sensorIndex;
            this.Timestamp = timestamp;
            this.Value = value;
        }

        /// <summary>
        /// Every key must be present; a malformed Guid, an unknown enum name or a value that does
        /// not convert to its target type throws rather than defaulting.
        /// </summary>
        public CollectedSensorData(JObject json)
            : base(CollectedDataType.SensorData)
        {
            this.SourceDevice = Guid.Parse(json["source"].Value<string>());
            // The sensor type is stored by enum name, so renaming an TorverexSensorType member
            // breaks reading older JSON.
            this.SensorType = (TorverexSensorType)Enum.Parse(typeof(TorverexSensorType), json["sensorType"].Value<string>());
            this.SensorIndex = json["sensorIndex"].Value<int>();
            this.Timestamp = json["timestamp"].Value<DateTime>();
            this.Value = json["value"].Value<double>();
        }

        public Guid SourceDevice { get; }
        public TorverexSensorType SensorType { get; }
        public int SensorIndex { get; }
        public override DateTime Timestamp { get; }
        public double Value { get; }

        /// <summary>
        /// SourceDevice is written as a Guid token, which serializes as a string and matches the
        /// Guid.Parse above; SensorType is written by name.
        /// </summary>
        public override string ToJsonString()
        {
            return new JObject
            {
                ["type"] = "SensorData",
                ["source"] = SourceDevice,
                ["sensorType"] = SensorType.ToString(),
                ["sensorIndex"] = SensorIndex,
                ["timestamp"] = Timestamp,
                ["value"] = Value
            }.ToString(Formatting.None);
        }
    }
}
