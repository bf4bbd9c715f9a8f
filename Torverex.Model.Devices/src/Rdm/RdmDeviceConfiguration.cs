/*
 * Attaches per-device settings to a configured device: an alias, a location name, an X/Y position
 * and optional alarm limits. The constructor registers each setting as a configuration property on
 * the device passed in. The getters hand out those property objects themselves, so callers read
 * and write them directly.
 */
using Torverex.DistributedData;

namespace Torverex.Model.Devices.Rdm
{
    public sealed class RdmDeviceConfiguration : IDeviceConfiguration
    {
        private readonly IDistributedObjectProperty<string> aliasNameProperty;
        private readonly IDistributedObjectProperty<string> locationNameProperty;
        private readonly IDistributedObjectProperty<double> positionXProperty;
        private readonly IDistributedObjectProperty<double> positionYProperty;
        private readonly IDistributedObjectProperty<double?> alarmMinProperty;
        private readonly IDistributedObjectProperty<double?> alarmMaxProperty;
        private readonly ConfiguredDevice device;

        /// <summary>
        /// Each setting is registered under its private field name, and these names become the
        /// stored keys. RdmDeviceRepository's static constructor installs a factory that builds one
        /// of these for each RDM configured device.
        /// </summary>
        public RdmDeviceConfiguration(ConfiguredDevice device)
        {
            this.device = device;

            aliasNameProperty = device.RegisterConfigurationProperty(nameof(aliasNameProperty), @"");
            locationNameProperty = device.RegisterConfigurationProperty(nameof(locationNameProperty), @"");

            positionXProperty = device.RegisterConfigurationProperty(nameof(positionXProperty), 0.0);
            positionYProperty = device.RegisterConfigurationProperty(nameof(positionYProperty), 0.0);

            // The alarm limits start null, so each limit can be absent rather than zero.
            alarmMinProperty = device.RegisterConfigurationProperty(nameof(alarmMinProperty), (double?)null);
            alarmMaxProperty = device.RegisterConfigurationProperty(nameof(alarmMaxProperty), (double?)null);
        }

        public IDistributedObjectProperty<string> AliasNameProperty => aliasNameProperty;

        public IDistributedObjectProperty<string> LocationNameProperty => locationNameProperty;

        public IDistributedObjectProperty<double> PositionXProperty => positionXProperty;

        public IDistributedObjectProperty<double> PositionYProperty => positionYProperty;

        public IDistributedObjectProperty<double?> AlarmMinProperty => alarmMinProperty;

        public IDistributedObjectProperty<double?> AlarmMaxProperty => alarmMaxProperty;

        public ConfiguredDevice Device => device;
    }
}
