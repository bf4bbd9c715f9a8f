/*
 * Mirrors the configuration properties of a bound live device onto typed data ports and keeps
 * their last values in a per-block cache. The ports are named "Property_" plus the property
 * identifier with its spaces removed. Whenever the live device changes, the block rebinds to that
 * device's configuration, pushes every current value and subscribes to its Changed event. On
 * initialization it first restores values from the cache, then overwrites them with live values if
 * a configuration is bound. Each property update goes both to the port and to the cache, and every
 * full refresh writes the cache to disk.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using SympholightCore.Cache.DeviceAccessBlock;
using SympholightCore.Workflow.Blocks.Interfaces.Model;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Interfaces.Engine
{
    /// <summary>
    /// A <see cref="RuntimeBlock"/> that is used to access the interface of a device
    /// </summary>
    internal sealed class DeviceAccessRuntimeBlock : DeviceBasedRuntimeBlock
    {
        /// <summary>
        /// May be null, so every use is null-conditional. Entries are keyed by this block's Id; the
        /// factory passes the same cache instance to every block it creates.
        /// </summary>
        private readonly DeviceAccessBlockEditableCache _cache;
        /// <summary>
        /// This is the configuration whose Changed event is currently subscribed. It is reassigned
        /// only in UpdateDeviceConfiguration, so every unsubscribe targets the instance that was
        /// subscribed.
        /// </summary>
        private IDeviceConfiguration _deviceConfiguration;

        public DeviceAccessRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, IDevicesManager devicesManager, Guid blockId, object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode, Guid scheduleInstance, Guid targetId, DeviceAccessBlockEditableCache cache)
            : base(owner, notifyInitialized, DeviceAccessBlock.Type, devicesManager, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, targetId)
        {
            _cache = cache;
            // Runs after the base constructor has resolved Device, so ports fill at once when a
            // configuration already exists. Nothing is written while the block is disabled.
            UpdateDeviceConfiguration();
        }

        /// <summary>
        /// Called when the workflow should be interpreted
        /// </summary>
        /// <returns><c>true</c> if the interpretation of the workflow should continue, <c>false</c> if the interpretation should get paused.</returns>
        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
        {
            // Returns true for any event-input initiator and for the Enable and IsEnabled
            // descriptors; every other initiator returns false, which pauses interpretation.
            // waitingForBlocks is always null here.
            var running = false;
            waitingForBlocks = null;

            var portIn = initiator as RuntimeEventInPort;
            if (portIn != null)
            {
                if (ReferenceEquals(portIn.PortDescriptor, DeviceAccessBlock.ResetDevice))
                {
                    // With no device, no live device, or a live device that is not a managed ENet
                    // interface, the reset is skipped silently. The block still reports running.
                    var mif = Device?.LiveDevice as IManagedENetInterface;
                    if (mif != null)
                    {
                        mif.ResetDevice();
                    }
                }

                // Any event input, not only ResetDevice, continues interpretation.
                running = true;
            }
            else if (ReferenceEquals(initiatorDescriptor, Misc.Model.DeactivatableBlock.Enable) ||
                    ReferenceEquals(initiatorDescriptor, Misc.Model.DeactivatableBlock.IsEnabled))
            {
                running = true;
            }

            return running;
        }

        protected override void OnLiveDeviceChanged(ILiveDevice oldDevice, ILiveDevice newDevice)
        {
            base.OnLiveDeviceChanged(oldDevice, newDevice);

            // Don't remove the cache entry when we are initially binding a LiveDevice.
            // We can never be sure that all data has been restored before the LiveDevice is connected
            if (oldDevice != null && newDevice != null && !ReferenceEquals(oldDevice, newDevice))
            {
                _cache?.RemoveDataCacheElement(Id);
            }

            // After the cache entry is cleared, the full refresh repopulates it from the new
            // device and writes it to disk.
            UpdateDeviceConfiguration();
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // Cache values are applied first so that ports show last-known values; live values
            // then overwrite them when a configuration is bound.
            UpdateAllFromCache();

            if (_deviceConfiguration != null)
            {
                UpdateAllDeviceProperties(_deviceConfiguration);
            }
        }

        protected override void OnEnabledChanged(bool newEnabledState)
        {
            base.OnEnabledChanged(newEnabledState);

            // Changes that arrived while the block was disabled were dropped by
            // UpdateFromDeviceProperty, so re-enabling resynchronises every property.
            if (newEnabledState)
            {
                // The field is read once, so the null check and the call use the same reference.
                var localDeviceConfiguration = _deviceConfiguration;
                if (localDeviceConfiguration != null)
                {
                    UpdateAllDeviceProperties(localDeviceConfiguration);
                }
            }
        }

        private void UpdateDeviceConfiguration()
        {
            if (_deviceConfiguration != null)
            {
                // Unsubscribes before replacing the field, so the previous configuration's changes
                // stop reaching this block.
                _deviceConfiguration.Changed -= HandleDevicePropertyChanged;
            }

            // Null when there is no device, no live device, or no configuration. In that case the
            // ports keep whatever values they already hold.
            _deviceConfiguration = Device?.LiveDevice?.DeviceConfiguration;

            if (_deviceConfiguration != null)
            {
                UpdateAllDeviceProperties(_deviceConfiguration);
                // Subscribes only after the full update, so the initial pass is not mixed with
                // change notifications.
                _deviceConfiguration.Changed += HandleDevicePropertyChanged;
            }
        }

        private void UpdateAllDeviceProperties(IDeviceConfiguration deviceConfiguration)
        {
            foreach (var descriptor in deviceConfiguration.GetProperties())
            {
                UpdateFromDeviceProperty(deviceConfiguration, descriptor);
            }

            // The cache is flushed once per full refresh. The single-property path in
            // HandleDevicePropertyChanged does not call WriteToDisk.
            _cache?.WriteToDisk();
        }

        private void HandleDevicePropertyChanged(object sender, ValueEventArgs<PropertyDescriptorBase> e)
        {
            // The sender is cast to IDeviceConfiguration, so this handler relies on being attached
            // only to a configuration's Changed event.
            UpdateFromDeviceProperty((IDeviceConfiguration)sender, e.Value);
        }

        private void UpdateFromDeviceProperty(IDeviceConfiguration deviceConfiguration, PropertyDescriptorBase propertyDescriptor)
        {
            // While disabled, neither the port nor the cache is updated.
            if (!Enabled)
            {
                return;
            }

            // For example, identifier "Max Temp" maps to port "Property_MaxTemp". If no port
            // matches any of the four types below, the property is not mirrored.
            var port = GetPort("Property_" + propertyDescriptor.Identifier.Replace(" ", string.Empty));
            var prop = deviceConfiguration.GetProperty(propertyDescriptor);

            // The port's value type decides how the property is converted. The first matching type
            // wins.
            var propLong = port as RuntimeDataPort<long>;
            if (propLong != null)
            {
                propLong.SetValueFromOwner(this, prop.ToInt64());
                // Values are stored as invariant-culture strings under the unstripped identifier,
                // so UpdateAllFromCache can strip the spaces again and parse them with the same
                // culture.
                _cache?.UpdateDataCacheElement(Id, propertyDescriptor.Identifier, prop.ToInt64().ToString(CultureInfo.InvariantCulture));
                return;
            }

            var propDouble = port as RuntimeDataPort<double>;
            if (propDouble != null)
            {
                var value = prop.GetValue();

                var val = (value as ENetTemperature)?.ToDouble() ??
                    (value as ENetECubeSensorValue)?.ToDouble() ??
                    prop.ToDouble();

                propDouble.SetValueFromOwner(this, val);
                _cache?.UpdateDataCacheElement(Id, propertyDescriptor.Identifier, val.ToString(CultureInfo.InvariantCulture));
                return;
            }

            var propBool = port as RuntimeDataPort<bool>;
            if (propBool != null)
            {
                propBool.SetValueFromOwner(this, prop.ToBool());
                // Stores "True" or "False", which bool.TryParse reads back when the cache is
                // restored.
                _cache?.UpdateDataCacheElement(Id, propertyDescriptor.Identifier, prop.ToBool().ToString(CultureInfo.InvariantCulture));
                return;
            }

            var propString = port as RuntimeDataPort<string>;
            if (propString != null)
            {
                propString.SetValueFromOwner(this, prop.ToString());
                _cache?.UpdateDataCacheElement(Id, propertyDescriptor.Identifier, prop.ToString());
            }
        }

        /// <summary>
        /// Restores ports from cached strings. Entries that fail to parse are skipped, so those
        /// ports keep their current value. Nothing happens if the block is disabled or has no cache
        /// entry.
        /// </summary>
        private void UpdateAllFromCache()
        {
            if (!Enabled)
            {
                return;
            }

            var cachedData = _cache?.GetDataCacheContent(Id);
            if (cachedData == null)
            {
                return;
            }

            foreach (var kvp in cachedData)
            {
                // Uses the same naming rule as UpdateFromDeviceProperty, so each cached key
                // reaches the port it was written from.
                var port = GetPort("Property_" + kvp.Key.Replace(" ", string.Empty));

                var propLong = port as RuntimeDataPort<long>;
                if (propLong != null)
                {
                    long value;
                    if (long.TryParse(kvp.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                    {
                        propLong.SetValueFromOwner(this, value);
                    }

                    continue;
                }

                var propDouble = port as RuntimeDataPort<double>;
                if (propDouble != null)
                {
                    double value;
                    // AllowThousands also accepts grouped input such as "1,234.5" under the
                    // invariant culture.
                    if (double.TryParse(kvp.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value))
                    {
                        propDouble.SetValueFromOwner(this, value);
                    }

                    continue;
                }

                var propBool = port as RuntimeDataPort<bool>;
                if (propBool != null)
                {
                    bool value;
                    if (bool.TryParse(kvp.Value, out value))
                    {
                        propBool.SetValueFromOwner(this, value);
                    }

                    continue;
                }

                var propString = port as RuntimeDataPort<string>;
                if (propString != null)
                {
                    // String ports receive the cached text unchanged, without parsing.
                    propString.SetValueFromOwner(this, kvp.Value);
                }
            }
        }
    }
}
