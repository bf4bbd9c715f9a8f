using Torverex.Devices.Description;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Torverex.Devices.DataCollection
{
    /// <summary>
    /// Defines a collected piece of raw sensor data.
    /// </summary>
    internal sealed class VirtualSensorData : CollectedData
    {
        /// <summary>
        /// Gets the ID of the source device.
        /// </summary>
        private readonly Guid SourceDeviceId;

        /// <summary>
        /// Gets the value of the data.
        /// </summary>
        private readonly double value;

        /// <summary>
        /// Creates new instance of <see cref="VirtualSensorData"/>.
        /// </summary>
        /// <param name="sourceDeviceId">ID of the source device.</param>
        /// <param name="sensorType">Sensor type.</param>
        /// <param name="sensorIndex">Sensor index.</param>
        /// <param name="timestamp">Time stamp.</param>
        /// <param name="value">Value.</param>
        public VirtualSensorData(Guid sourceDeviceId, TorverexSensorType sensorType, int sensorIndex, DateTime timestamp, double value)
            : base(CollectedDataType.SensorData)
        {
            // The constructor stores its arguments as given, without checking them. For example,
            // the sensor index is not range-checked.
            this.SourceDeviceId = sourceDeviceId;
            this.SensorType = sensorType;
            this.SensorIndex = sensorIndex;
            this.Timestamp = timestamp;
            this.value = value;
        }

        /// <summary>
        /// Creates new <see cref="VirtualSensorData"/> from JSON message.
        /// </summary>
        /// <param name="source">Message content.</param>
        public VirtualSensorData(JObject source)
            : base(CollectedDataType.SensorData)
        {
            // Keys must match what ToJsonString writes: "SourceDeviceId" and the lowercase "value"
            // come from the private field names. A missing key makes the Guid.Parse or cast throw.
            SourceDeviceId = Guid.Parse((string)source[nameof(this.SourceDeviceId)]);
            // Enum.Parse is case-sensitive here and throws on a name that TorverexSensorType does
            // not define.
            this.SensorType = (TorverexSensorType)Enum.Parse(typeof(TorverexSensorType), (string)source[nameof(this.SensorType)]);
            this.SensorIndex = (int)source[nameof(this.SensorIndex)];
            // The cast relies on Json.NET having kept the timestamp as a date token. A plain
            // string that Json.NET did not recognise as a date fails the cast.
            this.Timestamp = (DateTime)source[nameof(this.Timestamp)];
            this.value = (double)source[nameof(this.value)];
        }

        /// <summary>
        /// Gets the ID of the source device.
        /// </summary>
        public Guid SourceDevice => this.SourceDeviceId;

        /// <summary>
        /// Gets the type of the sensor.
        /// </summary>
        public TorverexSensorType SensorType { get; }

        /// <summary>
        /// Gets the index of the sensor.
        /// </summary>
        public int SensorIndex { get; }

        /// <summary>
        /// Gets the time stamp of the data.
        /// </summary>
        public override DateTime Timestamp { get; }

        /// <summary>
        ///  Gets the value of the data.
        /// </summary>
        public double Value => this.value;

        /// <inheritdoc/>
        public override string ToJsonString()
        {
            // The sensor type is written as its name, not its number, to match Enum.Parse on read.
            // Renaming an enum member therefore breaks reading older messages.
            return new JObject
            {
                { "messageType", "SensorData" },
                { nameof(SourceDeviceId), SourceDeviceId },
                { nameof(this.SensorType), this.SensorType.ToString() },
                { nameof(this.SensorIndex), this.SensorIndex},
                { nameof(this.Timestamp), this.Timestamp },
                { nameof(this.value), this.value },
            }.ToString(Formatting.None);
        }
    }
}
