/*
 * Extends the Sympl configuration with a dimming resolution, channel 1 offline and boot
 * intensities, DALI startup and offline behaviours, and two read-only sensor properties for
 * relative humidity and temperature. The constructor registers all seven descriptors, then seeds
 * both sensor properties with values built only from a sensor type and a unit. DeviceStatusChanged
 * later replaces those values with averaged sensor data, choosing the target property by the
 * reading's sensor type. After a save, OnAfterSaveConfiguration clears the dirty flag of the five
 * editable properties and leaves the two sensor properties untouched.
 */
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.ENet;

namespace Torverex.Devices.ENet.Management
{
    /// <summary>
    /// Configuration object for Symplight.
    /// </summary>
    internal sealed class ENet2DeviceConfigurationSymplEnv : ENet2DeviceConfigurationSympl
    {
        #region Properties

        /// <summary>
        /// The dimming resolution property.
        /// </summary>
        public static readonly PropertyDescriptor<int> DimmingResolutionProperty =
            new PropertyDescriptor<int>("Dimming Resolution", PropertyAccess.AllAccess, true, "Dimming resolution of the output.", 0);

        /// <summary>
        /// Channel 1 value when device is offline.
        /// </summary>
        public static readonly PropertyDescriptor<int> Dmx1WhenOfflineProperty =
            new PropertyDescriptor<int>("Offline Behaviour", PropertyAccess.AllAccess, true, "In case the device is unexpectedly offline, represents the intensity of channel 1 (range 0-100).", 100);

        /// <summary>
        /// Channel 1 value when device is booting.
        /// </summary>
        public static readonly PropertyDescriptor<int> Dmx1OnStartupProperty =
            new PropertyDescriptor<int>("Booting Behaviour", PropertyAccess.AllAccess, true, "On device boot, represents the intensity of channel 1 (range 0-100).", 17);

        /// <summary>
        /// Behaviour when device is booting.
        /// </summary>
        public static readonly PropertyDescriptor<SymplDmxStartupBehaviour> dali1StartupBehaviourProperty =
            new PropertyDescriptor<SymplDmxStartupBehaviour>("Dali Startup Behaviour", PropertyAccess.AllAccess, true, "", SymplDmxStartupBehaviour.HighImpedance);

        /// <summary>
        /// Behaviour when device is offline.
        /// </summary>
        public static readonly PropertyDescriptor<SymplDmxOfflineBehaviour> dali1OfflineBehaviourProperty =
            new PropertyDescriptor<SymplDmxOfflineBehaviour>("Dali Offline Behaviour", PropertyAccess.AllAccess, true, "", SymplDmxOfflineBehaviour.HoldLastFrame);

        /// <summary>
        /// The relative humidity property.
        /// </summary>
        public static readonly PropertyDescriptor<ENetECubeSensorValue> RelativeHumidityProperty =
            new PropertyDescriptor<ENetECubeSensorValue>("Relative Humidity", PropertyAccess.ReadOnly, false, "Relative humidity", null);

        /// <summary>
        /// The temperature property.
        /// </summary>
        public static readonly PropertyDescriptor<ENetECubeSensorValue> TemperatureProperty =
            new PropertyDescriptor<ENetECubeSensorValue>("Temperature", PropertyAccess.ReadOnly, false, "Temperature", null);

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a Symplight configuration object.
        /// </summary>
        /// <param name="info">Device information.</param>
        /// <param name="deviceTypeName">Name of the device type.</param>
        public ENet2DeviceConfigurationSymplEnv(ENetDeviceInfoECube info, StringPropertyDescriptor deviceTypeName)
            : base(info, deviceTypeName)
        {
            // The five editable settings are registered first, in declaration order, followed by
            // the two sensor properties that are declared with ReadOnly access.
            RegisterProperty(DimmingResolutionProperty);
            RegisterProperty(Dmx1WhenOfflineProperty);
            RegisterProperty(Dmx1OnStartupProperty);
            RegisterProperty(dali1StartupBehaviourProperty);
            RegisterProperty(dali1OfflineBehaviourProperty);
            RegisterProperty(RelativeHumidityProperty);
            RegisterProperty(TemperatureProperty);
            // Both sensor descriptors default to null, so these two calls give each one a value
            // that already carries its sensor type and unit (percentage for humidity, Celsius for
            // temperature) before any averaged data arrives; they come after the matching
            // RegisterProperty calls above.
            SetPropertyValueInternal(RelativeHumidityProperty, new ENetECubeSensorValue(ECubeSensorType.Humidity, ECubeSensorUnit.Percentage));
            SetPropertyValueInternal(TemperatureProperty, new ENetECubeSensorValue(ECubeSensorType.Temperature, ECubeSensorUnit.Celsius));
        }


        #endregion

        /// <summary>
        /// Internal processing for the post save configuration call.
        /// </summary>
        protected override void OnAfterSaveConfiguration()
        {
            // The base class does its own post-save processing first; only then are the dirty
            // flags of this class's editable properties cleared.
            base.OnAfterSaveConfiguration();
            // These five calls mirror the first five registrations in the constructor, so a new
            // editable property added there needs its own line here; RelativeHumidityProperty and
            // TemperatureProperty are not cleared.
            SetPropertyDirtyFlag(DimmingResolutionProperty, false);
            SetPropertyDirtyFlag(Dmx1WhenOfflineProperty, false);
            SetPropertyDirtyFlag(Dmx1OnStartupProperty, false);
            SetPropertyDirtyFlag(dali1StartupBehaviourProperty, false);
            SetPropertyDirtyFlag(dali1OfflineBehaviourProperty, false);

        }



        /// <summary>
        /// Internal process for device property change.
        /// </summary>
        /// <param name="envDetector">The averaged sensor data.</param>
        internal void DeviceStatusChanged(ENetECubeSensorAveragedValue envDetector)
        {
            // Only humidity and temperature readings are stored; any other SensorType matches
            // neither branch and the call returns without changing any property.
            if (envDetector.SensorType == ECubeSensorType.Humidity)
            {
                // A fresh ENetECubeSensorValue is built from the averaged data and replaces the
                // whole stored value, including the one seeded in the constructor.
                SetPropertyValueInternal(RelativeHumidityProperty, new ENetECubeSensorValue(envDetector));
            }
            else if (envDetector.SensorType == ECubeSensorType.Temperature)
            {
                // Same replacement for temperature, so a later reading of either type simply
                // overwrites the earlier one.
                SetPropertyValueInternal(TemperatureProperty, new ENetECubeSensorValue(envDetector));
            }
        }

    }
}
