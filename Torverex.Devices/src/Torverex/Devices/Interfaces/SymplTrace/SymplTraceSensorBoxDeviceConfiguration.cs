/*
 * Mirrors one live Symplicity Trace box as a set of readable configuration properties: its name,
 * its identifier and one millivolt value per sensor known when the object is built. The
 * constructor registers the properties, copies the box's current name and identifier, and then
 * subscribes to the box's name-change and sensor-data events. Those handlers keep the property
 * values current until Dispose detaches them.
 */
using System;
using System.Collections.Generic;
using Torverex.Base.Devices;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.Devices;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Contracts.Internal.Interfaces.SymplTrace;
using Torverex.Devices.Interfaces.SymplTrace;

namespace Torverex.Devices.Interfaces.SymplTrace
{
    public sealed class SymplTraceSensorBoxDeviceConfiguration : DeviceConfiguration, IDisposable
    {
        /// <summary>
        /// Gets the unique identifier of the Symplicity Trace Masterbox
        /// </summary>
        public static readonly PropertyDescriptor<string> IdentifierProperty = new PropertyDescriptor<string>("Identifier", PropertyAccess.Read, false, "The unique identifier of the Symplicity Trace Masterbox.", null);

        /// <summary>
        /// Source of the name, the identifier, the sensor list and both events; Dispose detaches
        /// this object's handlers from it.
        /// </summary>
        private readonly LiveSymplTraceSensorBox _masterBox;
        /// <summary>
        /// Routes each incoming reading to its property, using the equality of SensorDeviceInfo as
        /// a dictionary key.
        /// </summary>
        private readonly Dictionary<SensorDeviceInfo, PropertyDescriptor<double>> _sensorProperties;
        private bool _isDisposed;

        internal SymplTraceSensorBoxDeviceConfiguration(LiveSymplTraceSensorBox masterBox)
            : base(DefaultNameProperty)
        {
            RegisterProperty(NameProperty);
            RegisterProperty(IdentifierProperty);

            _masterBox = masterBox;
            _sensorProperties = new Dictionary<SensorDeviceInfo, PropertyDescriptor<double>>();

            // One double property per sensor, keyed by its SensorDeviceInfo; the sensor list is read
            // once here, so sensors added to the box later get no property.
            foreach (SensorDeviceInfo sensor in masterBox.DeviceInfo.Sensors)
            {
                PropertyDescriptor<double> property = new PropertyDescriptor<double>(sensor.DisplayName, PropertyAccess.Read, false, $"The value recorded by the sensor '{sensor.DisplayName}' of the Symplicity Trace Masterbox in mV.", 0d);

                RegisterProperty(property);
                // Dictionary.Add throws on a duplicate SensorDeviceInfo key, which would abort
                // construction.
                _sensorProperties.Add(sensor, property);
            }

            // Initial values are copied before subscribing, so later events only overwrite this
            // snapshot.
            SetPropertyValueInternal(NameProperty, _masterBox.Name);
            SetPropertyValueInternal(IdentifierProperty, _masterBox.Identifier);

            // The box holds references to this object through these handlers until Dispose removes
            // them.
            _masterBox.DeviceNameChanged += OnM_DeviceNameChanged;
            _masterBox.SensorDataTransmitted += OnM_SensorDataTransmitted;
        }

        /// <summary>
        /// Dispose of all releases resources.
        /// </summary>
        public void Dispose()
        {
            // Repeated calls return here, so the handlers are detached only once.
            if (_isDisposed)
            {
                return;
            }

            _masterBox.DeviceNameChanged -= OnM_DeviceNameChanged;
            _masterBox.SensorDataTransmitted -= OnM_SensorDataTransmitted;

            _isDisposed = true;
        }

        /// <inheritdoc/>
        public override bool CanWrite(PropertyDescriptorBase descriptor)
        {
            // Only the name reports writable; the identifier and every sensor value stay
            // read-only, matching their PropertyAccess.Read descriptors.
            if (descriptor == NameProperty) return true;
            return false;
        }

        /// <inheritdoc/>
        public override void StartSaveConfiguration()
        {
        }

        private void OnM_SensorDataTransmitted(object sender, ValueEventArgs<SymplTraceSensorData> e)
        {
            SymplTraceSensorData receivedData = e.Value;

            // Readings classified as NoData leave the property at its last value, which starts at
            // 0.
            if (receivedData.Classification != SensorDataClassification.NoData)
            {
                // Readings from sensors that have no registered property, such as ones added to
                // the box after construction, are dropped without notice.
                if (_sensorProperties.TryGetValue(receivedData.DeviceInfo, out PropertyDescriptor<double> descriptor))
                {
                    SetPropertyValueInternal(descriptor, receivedData.Value);
                }
            }
        }

        private void OnM_DeviceNameChanged(object sender, ValueChangedEventArgs<string> e)
        {
            SetPropertyValueInternal(NameProperty, e.NewValue);
        }
    }
}
