using Torverex.Devices.Description;
using System;

namespace Torverex.Devices.Contracts.Internal.Interfaces.SymplTrace
{
    /// <summary>
    /// Represents a data record for a sensor on a SymplTrace device.
    /// </summary>
    public sealed class SymplTraceSensorData
    {
        readonly int sensorIndexCN;
        readonly TorverexSensorType sensorTypeCN;
        readonly DateTime timestampCN;
        readonly double valueCN;
        readonly SensorDataClassification classificationCN;

        /// <summary>
        /// Index and type are passed separately from this sensor info and are never checked against
        /// it.
        /// </summary>
        readonly A.SymplTraceSensorInfo deviceCN;

        /// <summary>
        /// Only this assembly creates readings. Nothing is validated: Value may be NaN or infinite,
        /// and Timestamp keeps whatever Kind the caller gave it.
        /// </summary>
        internal SymplTraceSensorData(int sensorIndex, TorverexSensorType sensorType, DateTime timestamp, double value, SensorDataClassification classification, A.SymplTraceSensorInfo device)
        {
            this.sensorIndexCN = sensorIndex;
            this.sensorTypeCN = sensorType;
            this.timestampCN = timestamp;
            this.valueCN = value;
            this.classificationCN = classification;
            this.deviceCN = device;
        }

        /// <summary>
        /// Gets the logical index of the sensor on the sensor box.
        /// </summary>
        public int SensorIndex { get { return this.sensorIndexCN; } }

        /// <summary>
        /// Gets the type of the sensor.
        /// </summary>
        public TorverexSensorType SensorType { get { return this.sensorTypeCN; } }

        /// <summary>
        /// Gets the timestamp that the sensor was polled.
        /// </summary>
        public DateTime Timestamp { get { return this.timestampCN; } }

        /// <summary>
        /// Gets the value of the sensor.
        /// </summary>
        public double Value { get { return this.valueCN; } }

        /// <summary>
        /// Gets an indication of whether the quality of this data point is normal, measurement error, or device error.
        /// </summary>
        public SensorDataClassification Classification { get { return this.classificationCN; } }

        /// <summary>
        /// Internal so code outside the assembly sees only index, type, time, value and
        /// classification, not the box description.
        /// </summary>
        internal A.SymplTraceSensorInfo DeviceInfo { get { return this.deviceCN; } }
    }  // class SymplTraceSensorData
}
