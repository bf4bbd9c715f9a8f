using System;
using System.ComponentModel;
using Torverex.Contracts.Devices;
using Torverex.Devices.ENet.Protocol;

namespace Torverex.Devices.DeviceManagement
{
    /// <summary>
    /// Information container for a single sensor.
    /// </summary>
    public class SensorInfo : ISensorInfo
    {
        /// <summary>
        /// Marked obsolete so that code does not call it directly. XmlSerializer needs a public
        /// parameterless constructor.
        /// </summary>
        [Obsolete("Required for XmlSerializer")]
        public SensorInfo()
        {
        }

        /// <summary>
        /// Speaking name.
        /// </summary>
        public string Name { get; internal set; }

        /// <summary>
        /// Sensor value
        /// </summary>
        public double Value { get; internal set; }

        /// <summary>
        /// Unit of the value.
        /// </summary>
        public string Unit { get; internal set; }

        /// <summary>
        /// Type classification of the sensor value.
        /// </summary>
        /// <remarks>Might be useful to look up an appropriate icon.</remarks>
        public SensorType Type { get; internal set; }

        /// <summary>
        /// The unit is always the temperature unit from the resources, whatever the payload holds.
        /// </summary>
        internal static SensorInfo From(string name, ENetTemperature temperature)
        {
            return new SensorInfo
            {
                Name = name,
                Type = SensorType.Temperature,
                Value = temperature.ToDouble(),
                Unit = Strings.Temperature_Unit
            };
        }

        /// <summary>
        /// Throws InvalidEnumArgumentException when the sensor type is not one of the mapped
        /// values.
        /// </summary>
        internal static SensorInfo From(string name, ENetECubeSensorValue sensorValue)
        {
            return new SensorInfo
            {
                Name = name,
                Type = sensorValue.SensorType.ToSensorType(),
                Value = sensorValue.ToDouble(),
                Unit = sensorValue.Unit.ToUnitString()
            };
        }
    }

    /// <summary>
    /// Extensions for <see cref="SensorType"/>
    /// </summary>
    public static class SensorTypeExtensions
    {
        /// <summary>
        /// Convert <paramref name="type"/> to corresponding <see cref="SensorType"/>.
        /// </summary>
        /// <exception cref="InvalidEnumArgumentException">if <paramref name="type"/> is undefined.</exception>
        public static SensorType ToSensorType(this ECubeSensorType type)
        {
            // This is a one-to-one mapping with no fallback. A new ECubeSensorType member throws
            // until a case for it is added here.
            switch(type)
            {
                case ECubeSensorType.None: return SensorType.None;
                case ECubeSensorType.Temperature: return SensorType.Temperature;
                case ECubeSensorType.Humidity: return SensorType.Humidity;
                case ECubeSensorType.Intensity: return SensorType.Intensity;
                case ECubeSensorType.Motion: return SensorType.Motion;
                case ECubeSensorType.Power: return SensorType.Power;
                case ECubeSensorType.Energy: return SensorType.Energy;
                case ECubeSensorType.LightValue: return SensorType.LightValue;
                case ECubeSensorType.Presence: return SensorType.Presence;
                default: throw new InvalidEnumArgumentException($"Undefined {nameof(ECubeSensorType)} {type}.");
            }
        }
    }
}
