/*
 * Holds one immutable sensor reading: its index, sensor type, timestamp, value, classification and
 * the source module's info, all set by a constructor that only this assembly can call.
 */
using Torverex.Devices.Contracts.Internal.Interfaces.SymplTrace;
namespace Torverex.Devices.Interfaces.SymplTrace
{
    using System;

    using Torverex.Devices.Description;

    public sealed class SymplTraceSensorData
    {
        private readonly int _sensorIndex;
        private readonly TorverexSensorType _sensorType;
        private readonly DateTime _timestamp;
        private readonly double _value;
        /// <summary>
        /// The repository skips storage for readings classified as Info, while still forwarding
        /// them to subscribers.
        /// </summary>
        private readonly SensorDataClassification _classification;
        private readonly SymplTraceSensorModuleInfo _deviceInfo;

        internal SymplTraceSensorData(int sensorIndex, TorverexSensorType sensorType, DateTime timestamp, double value, SensorDataClassification classification, SymplTraceSensorModuleInfo deviceInfo)
        {
            _sensorIndex = sensorIndex;
            _sensorType = sensorType;
            _timestamp = timestamp;
            _value = value;
            _classification = classification;
            _deviceInfo = deviceInfo;
        }

        public int SensorIndex => _sensorIndex;
        public TorverexSensorType SensorType => _sensorType;
        public DateTime Timestamp => _timestamp;
        public double Value => _value;
        public SensorDataClassification Classification => _classification;
        /// <summary>
        /// The module info stays internal, so public consumers see the reading but not which module
        /// produced it.
        /// </summary>
        internal SymplTraceSensorModuleInfo DeviceInfo => _deviceInfo;
    }
}
