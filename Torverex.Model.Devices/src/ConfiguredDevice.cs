/*
 * Holds a device's project configuration and links it to at most one live device that has the same
 * type and an identifier equal to its LiveDeviceIdentifier value. Factories registered statically
 * per type build this device's configuration interfaces at construction and again on every type
 * change. UpdateLiveConnection keeps the link two-way: it sets this object's LiveDevice and calls
 * SetConfiguredDevice on the old and new live devices. Property, list and reload notifications
 * from the distributed base are passed on to the linked live device, if there is one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.DistributedData;

namespace Torverex.Model.Devices
{
    public class ConfiguredDevice : DistributedObject, IDisposable
    {
        /// <summary>
        /// Keyed by device type; each factory in a list builds one configuration interface. Every
        /// instance shares this table, so a registration reaches devices built or retyped after it,
        /// not ones that already exist.
        /// </summary>
        private static readonly Dictionary<string, List<Func<ConfiguredDevice, IDeviceConfiguration>>> _registeredConfigurationInterfaceFactories
            = new Dictionary<string, List<Func<ConfiguredDevice, IDeviceConfiguration>>>();
        /// <summary>
        /// Built from the factories for the current Type and rebuilt from scratch in
        /// RequestTypeChange.
        /// </summary>
        private readonly List<IDeviceConfiguration> _configurationInterfaces = new List<IDeviceConfiguration>();


        public ConfiguredDevice(DistributedRepository owner, string type, string identifier) : base(owner, type, identifier)
        {
            // Registered before the factories run, so the property already exists when they
            // receive this.
            LiveDeviceIdentifier = RegisterProperty("LiveDeviceIdentifier", string.Empty);
            // With no factories for the type, the list stays empty and GetConfiguration returns
            // default.
            if (_registeredConfigurationInterfaceFactories.TryGetValue(type, out var deviceConfigurationInterfaces))
                foreach (var deviceConfigurationInterface in deviceConfigurationInterfaces)
                    _configurationInterfaces.Add(deviceConfigurationInterface(this));
        }


        public IDistributedObjectProperty<string> LiveDeviceIdentifier { get; }
        public LiveDevice LiveDevice { get; private set; }


        public void Dispose()
        {
            // Clears the live device's back-reference, which fires its OnRemovedFromProject hook.
            LiveDevice?.SetConfiguredDevice(null);
        }


        public TConfiguration GetConfiguration<TConfiguration>() where TConfiguration : IDeviceConfiguration
        {
            // If two factories produce the same interface type, the one registered first wins;
            // with none, reference types come back null.
            return _configurationInterfaces.OfType<TConfiguration>().FirstOrDefault();
        }


        public void ReloadLiveDeviceConfiguration()
        {
            TriggerReload();
        }


        public IDistributedObjectProperty<TValueType> RegisterConfigurationProperty<TValueType>(string propertyName, TValueType initialValue)
        {
            return RegisterProperty(propertyName, initialValue);
        }


        public IDistributedObjectListProperty<TValueType> RegisterConfigurationListProperty<TValueType>(string propertyName)
        {
            return RegisterListProperty<TValueType>(propertyName);
        }


        /// <summary>
        /// Registering the same type twice adds a second factory, so each new device gets two
        /// interface instances.
        /// </summary>
        public static void RegisterDeviceConfigurationInterface(string deviceType, Func<ConfiguredDevice, IDeviceConfiguration> factory)
        {
            if (!_registeredConfigurationInterfaceFactories.TryGetValue(deviceType, out var localFactories))
                {
                    localFactories = new List<Func<ConfiguredDevice, IDeviceConfiguration>>();
                    _registeredConfigurationInterfaceFactories[deviceType] = localFactories;
                }

            localFactories.Add(factory);
        }

        public override bool RequestTypeChange(string newType)
        {
            // Set before the factories run and before the lookup below, because both read Type.
            Type = newType;

            _configurationInterfaces.Clear();
            if (_registeredConfigurationInterfaceFactories.TryGetValue(newType, out var deviceConfigurationInterfaces))
                foreach (var deviceConfigurationInterface in deviceConfigurationInterfaces)
                    _configurationInterfaces.Add(deviceConfigurationInterface(this));

            // Type is part of the lookup key: a device with identifier "X" moving from type A to B
            // drops its link to (A, "X") and connects to (B, "X") if that exists.
            UpdateLiveConnection();

            // Always accepts the change; AddLiveDevice relies on this to retype a matching
            // configured device.
            return true;
        }


        internal void UpdateLiveConnection()
        {
            // The cast throws InvalidCastException unless the owner is a
            // ConfiguredDeviceRepository, which is what Construct passes.
            var devices = (ConfiguredDeviceRepository)Owner;
            var newLiveDevice = devices.FindLiveDevice(Type, LiveDeviceIdentifier.Value);
            var oldLiveDevice = LiveDevice;
            // The old device is detached before the field changes and the new one is attached
            // after, so each side sees one remove and one add.
            if (newLiveDevice != oldLiveDevice)
                {
                    oldLiveDevice?.SetConfiguredDevice(null);
                    LiveDevice = newLiveDevice;
                    newLiveDevice?.SetConfiguredDevice(this);
                }
        }


        /// <summary>
        /// Same relinking as above but with the device given by the caller, skipping the lookup;
        /// RemoveLiveDevice passes null here.
        /// </summary>
        internal void UpdateLiveConnection(LiveDevice newLiveDevice)
        {
            var oldLiveDevice = LiveDevice;
            if (newLiveDevice != oldLiveDevice)
                {
                    oldLiveDevice?.SetConfiguredDevice(null);
                    LiveDevice = newLiveDevice;
                    newLiveDevice?.SetConfiguredDevice(this);
                }
        }


        protected override void OnPropertyUpdate<TValueType>(IDistributedObjectProperty<TValueType> property, TValueType oldValue, TValueType newValue)
        {
            // Relinks first, so the forward below already reaches the newly matched live device.
            if (property == LiveDeviceIdentifier)
                UpdateLiveConnection();

            LiveDevice?.OnConfigurationUpdate(property, oldValue, newValue);
        }


        protected override void OnPropertyListUpdate<TValueType>(IDistributedObjectListProperty<TValueType> property, IReadOnlyCollection<TValueType> oldList, IReadOnlyCollection<TValueType> newList)
        {
            LiveDevice?.OnConfigurationListUpdate(property, oldList, newList);
        }


        protected override void OnReload()
        {
            // Relinks before notifying, so the reload reaches the device that matches the reloaded
            // state.
            UpdateLiveConnection();
            LiveDevice?.OnConfigurationReload();
        }
    }
}
