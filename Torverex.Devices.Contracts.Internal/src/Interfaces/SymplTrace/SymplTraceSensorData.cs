using Torverex.Devices.Description;
using System;

namespace Torverex.Devices.Contracts.Internal.Interfaces.SymplTrace
{
    /// <summary>
    /// Represents a data record for a sensor on a SymplTrace device.
    /// </summary>
    public sealed class SymplTraceSensorData
    {
        readonly int sensorIndex;
        readonly TorverexSensorType sensorType;
        readonly DateTime timestamp;
        readonly double value;
        readonly SensorDataClassification classification;

        /// <summary>
        /// Index and type are passed separately from this sensor info and are never checked against
        /// it.
        /// </summary>
        readonly A.SymplTraceSensorInfo sensorInfo;

        /// <summary>
        /// Only this assembly creates readings. Nothing is validated: Value may be NaN or infinite,
        /// and Timestamp keeps whatever Kind the caller gave it.
        /// </summary>
        internal SymplTraceSensorData(int sensorIndex, TorverexSensorType sensorType, DateTime timestamp, double value, SensorDataClassification classification, A.SymplTraceSensorInfo device)
        {
            this.sensorIndex = sensorIndex;
            this.sensorType = sensorType;
            this.timestamp = timestamp;
            this.value = value;
            this.classification = classification;
            this.sensorInfo = device;
        }

        /// <summary>
        /// The sensor description the reading belongs to; set by the constructor taking a
        /// <see cref="SensorDeviceInfo"/>.
        /// </summary>
        readonly SensorDeviceInfo deviceInfo;

        /// <summary>
        /// Creates a reading of the sensor described by <paramref name="device"/>. Nothing is validated.
        /// </summary>
        public SymplTraceSensorData(int sensorIndex, TorverexSensorType sensorType, DateTime timestamp, double value, SensorDataClassification classification, SensorDeviceInfo device)
        {
            this.sensorIndex = sensorIndex;
            this.sensorType = sensorType;
            this.timestamp = timestamp;
            this.value = value;
            this.classification = classification;
            this.deviceInfo = device;
        }

        /// <summary>
        /// Gets the logical index of the sensor on the sensor box.
        /// </summary>
        public int SensorIndex { get { return this.sensorIndex; } }

        /// <summary>
        /// Gets the type of the sensor.
        /// </summary>
        public TorverexSensorType SensorType { get { return this.sensorType; } }

        /// <summary>
        /// Gets the timestamp that the sensor was polled.
        /// </summary>
        public DateTime Timestamp { get { return this.timestamp; } }

        /// <summary>
        /// Gets the value of the sensor.
        /// </summary>
        public double Value { get { return this.value; } }

        /// <summary>
        /// Gets an indication of whether the quality of this data point is normal, measurement error, or device error.
        /// </summary>
        public SensorDataClassification Classification { get { return this.classification; } }

        /// <summary>
        /// Internal so code outside the assembly sees only index, type, time, value and
        /// classification, not the box description.
        /// </summary>
        internal A.SymplTraceSensorInfo SensorInfo { get { return this.sensorInfo; } }

        /// <summary>
        /// Gets the description of the sensor (and through its parent, the sensor box) that sent
        /// this reading.
        /// </summary>
        public SensorDeviceInfo DeviceInfo { get { return this.deviceInfo; } }
    }  // class SymplTraceSensorData
}
