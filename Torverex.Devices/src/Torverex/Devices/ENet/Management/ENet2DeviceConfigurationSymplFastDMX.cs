/*
 * Holds the settings of a single-port fast DMX device: a minimum frame distance in milliseconds,
 * DMX break and MAB lengths, and startup and offline behaviour, all persistent and writable. It
 * also exposes two read-only, non-persistent chassis readings, humidity and temperature. The
 * constructor registers both groups and gives each sensor property a value carrying its type and
 * unit. UpdateFromSensorData then replaces a reading whenever matching sensor data arrives, while
 * the save hook resets only the five persistent settings.
 */
using System.ComponentModel;
using Torverex.Devices.ENet.Protocol;
using Torverex.Contracts.Internal.Devices;

namespace Torverex.Devices.ENet.Management
{
    internal sealed class ENet2DeviceConfigurationSymplFastDmx : ENet2DeviceConfigurationSympl
    {
        /// <summary>
        /// A default of 0 ms leaves no minimum gap between frames.
        /// </summary>
        public static readonly PropertyDescriptor<int> MinFrameDistanceProperty = new PropertyDescriptor<int>(
            displayName: "MinFrameDistance",
            propertyAccess: PropertyAccess.ReadWrite,
            isPersistent: true,
            description: "Minimum frame distance (ms)",
            initialValue: 0);
        public static readonly PropertyDescriptor<int> BreakLengthProperty = new PropertyDescriptor<int>(
            displayName: "BreakLength",
            propertyAccess: PropertyAccess.ReadWrite,
            isPersistent: true,
            description: "DMX Break Length (us)",
            initialValue: 100);
        public static readonly PropertyDescriptor<int> MabLengthProperty = new PropertyDescriptor<int>(
            displayName: "MabLength",
            propertyAccess: PropertyAccess.ReadWrite,
            isPersistent: true,
            description: "DMX MAB Length (us)",
            initialValue: 17);

        public static readonly PropertyDescriptor<SymplDmxStartupBehaviour> StartupBehaviorProperty = new PropertyDescriptor<SymplDmxStartupBehaviour>(
            displayName: "StartupBehavior",
            propertyAccess: PropertyAccess.ReadWrite,
            isPersistent: true,
            description: "Startup Behavior",
            initialValue: SymplDmxStartupBehaviour.HighImpedance);
        public static readonly PropertyDescriptor<SymplDmxOfflineBehaviour> OfflineBehaviorProperty = new PropertyDescriptor<SymplDmxOfflineBehaviour>(
            displayName: "OfflineBehavior",
            propertyAccess: PropertyAccess.ReadWrite,
            isPersistent: true,
            description: "Offline Behavior",
            initialValue: SymplDmxOfflineBehaviour.HoldLastFrame);

        /// <summary>
        /// Starts as null in the descriptor, but the constructor replaces it with a typed,
        /// unit-bearing value. Being read-only and non-persistent, it is filled only by sensor
        /// data, not by saved configuration.
        /// </summary>
        public static readonly PropertyDescriptor<ENetECubeSensorValue> HumidityChassisProperty = new PropertyDescriptor<ENetECubeSensorValue>(
            displayName: "Humidity",
            propertyAccess: PropertyAccess.Read,
            isPersistent: false,
            description: "The current measured humidity.",
            initialValue: null);

        public static readonly PropertyDescriptor<ENetECubeSensorValue> TemperatureChassisProperty = new PropertyDescriptor<ENetECubeSensorValue>(
            displayName: "Temperature (Chassis)",
            propertyAccess: PropertyAccess.Read,
            isPersistent: false,
            description: "The current measured temperature.",
            initialValue: null);

        public ENet2DeviceConfigurationSymplFastDmx(ENetDeviceInfoECube deviceInfo, StringPropertyDescriptor nameProperty) : base(deviceInfo, nameProperty)
        {
            base.RegisterProperty(MinFrameDistanceProperty);
            base.RegisterProperty(BreakLengthProperty);
            base.RegisterProperty(MabLengthProperty);
            base.RegisterProperty(StartupBehaviorProperty);
            base.RegisterProperty(OfflineBehaviorProperty);

            base.RegisterProperty(HumidityChassisProperty);
            base.RegisterProperty(TemperatureChassisProperty);
            // Seeding both readings means they hold a value with the right type and unit, percent
            // relative humidity and Celsius, before the first sensor data arrives, instead of the
            // descriptor's null.
            base.SetPropertyValueInternal(HumidityChassisProperty, new ENetECubeSensorValue(ECubeSensorType.Humidity, ECubeSensorUnit.PercentRelativeHumidity));
            base.SetPropertyValueInternal(TemperatureChassisProperty, new ENetECubeSensorValue(ECubeSensorType.Temperature, ECubeSensorUnit.Celsius));
        }

        /// <summary>
        /// The two sensor properties are left out of this hook. They are not persistent and are
        /// only written internally from sensor data.
        /// </summary>
        protected override void OnAfterSaveConfiguration()
        {
            base.OnAfterSaveConfiguration();

            base.SetPropertyDirtyFlag(MinFrameDistanceProperty, false);
            base.SetPropertyDirtyFlag(BreakLengthProperty, false);
            base.SetPropertyDirtyFlag(MabLengthProperty, false);
            base.SetPropertyDirtyFlag(StartupBehaviorProperty, false);
            base.SetPropertyDirtyFlag(OfflineBehaviorProperty, false);
        }

        /// <summary>
        /// Picks the target property by the data's sensor type and stores a new value built from
        /// the whole data object. Data of any other sensor type is ignored, and a null argument
        /// throws when SensorType is read.
        /// </summary>
        internal void UpdateFromSensorData(ENetECubeSensorData sensorData)
        {
            if(sensorData.SensorType == ECubeSensorType.Humidity) {
                base.SetPropertyValueInternal(HumidityChassisProperty, new ENetECubeSensorValue(sensorData));
            } else if(sensorData.SensorType == ECubeSensorType.Temperature) {
                base.SetPropertyValueInternal(TemperatureChassisProperty, new ENetECubeSensorValue(sensorData));
            }
        }
    }
}
