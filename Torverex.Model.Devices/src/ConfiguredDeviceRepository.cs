/*
 * Keeps the configured devices of the "Devices" repository and an index of every live device by
 * (type, identifier), and wires the two together. Live device repositories call AddLiveDevice and
 * RemoveLiveDevice as their objects come and go. Adding links each configured device whose
 * LiveDeviceIdentifier matches, retyping it if needed; removing clears both sides of the link. Two
 * counters, incremented atomically, let readers notice changes to either set.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Torverex.DistributedData;
using System.Threading;

namespace Torverex.Model.Devices
{
    public abstract class ConfiguredDeviceRepository : DistributedRepository<ConfiguredDevice>
    {
        public const int CurrentVersion = 1;


        /// <summary>
        /// Only ever incremented; a reader compares a saved value with the current one to see
        /// whether anything changed.
        /// </summary>
        private long _configuredDeviceChangeCounter;
        private long _liveDeviceChangeCounter;

        private readonly ConcurrentDictionary<(string type, string identifier), LiveDevice> _liveDevices
            = new ConcurrentDictionary<(string type, string identifier), LiveDevice>();


        protected ConfiguredDeviceRepository(InstanceRepositoryPool instanceRepositoryPool, IEnumerable<FunctionRepository> functionRepositories, bool enforceLocalObjectLifetime) : base(instanceRepositoryPool, "Devices", functionRepositories, enforceLocalObjectLifetime, CurrentVersion)
        {
        }


        /// <summary>
        /// ConcurrentDictionary.Values returns a snapshot taken at the time of the call.
        /// </summary>
        public ICollection<LiveDevice> CurrentLiveDevices => _liveDevices.Values;

        /// <summary>
        /// Interlocked.Read gives a whole 64-bit value even on 32-bit platforms.
        /// </summary>
        public long ConfiguredDeviceChangeCounter => Interlocked.Read(ref _configuredDeviceChangeCounter);
        public long LiveDeviceChangeCounter => Interlocked.Read(ref _liveDeviceChangeCounter);


        internal LiveDevice FindLiveDevice(string type, string liveDeviceIdentifier)
        {
            // Returns null when no live device has this exact (type, identifier) pair.
            _liveDevices.TryGetValue((type, liveDeviceIdentifier), out var result);
            return result;
        }


        /// <summary>
        /// Lazy: the filter runs again each time the result is enumerated.
        /// </summary>
        internal IEnumerable<LiveDevice> GetDevicesBySource(DistributedRepository source)
        {
            return _liveDevices.Values.Where(device => device.Owner == source);
        }


        internal void AddLiveDevice(LiveDevice liveDevice)
        {
            // A new device under an existing key replaces the old one, which is detached from its
            // configured device first.
            if (_liveDevices.TryGetValue((liveDevice.Type, liveDevice.Identifier), out var oldLiveDevice))
                oldLiveDevice.SetConfiguredDevice(null);

            // Stored before the loop, so the lookup inside RequestTypeChange already finds this
            // device.
            _liveDevices[(liveDevice.Type, liveDevice.Identifier)] = liveDevice;
            Interlocked.Increment(ref _liveDeviceChangeCounter);

            foreach (var configuredDevice in Objects)
            {
                // Ordinal, case-sensitive match on the identifier only; the type is handled below.
                if (string.CompareOrdinal(configuredDevice.LiveDeviceIdentifier.Value, liveDevice.Identifier) != 0)
                    continue;

                // RequestTypeChange runs only when the types differ; for example, configured type
                // A and live type B with the same identifier retypes the configured device to B.
                if (!(string.CompareOrdinal(configuredDevice.Type, liveDevice.Type) == 0 || configuredDevice.RequestTypeChange(liveDevice.Type)))
                    continue;

                configuredDevice.UpdateLiveConnection(liveDevice);
            }
        }


        internal void RemoveLiveDevice(LiveDevice liveDevice)
        {
            // Captured first, because SetConfiguredDevice(null) clears this property.
            var configuredDevice = liveDevice.ConfiguredDevice;
            liveDevice.SetConfiguredDevice(null);
            // Removes the entry only while it still maps to this device, so a newer device under the same key stays.
            _liveDevices.TryRemove(KeyValuePair.Create((liveDevice.Type, liveDevice.Identifier), liveDevice));
            Interlocked.Increment(ref _liveDeviceChangeCounter);

            if (configuredDevice == null)
                return;

            // Clears the configured side; the live side is already null, so the nested
            // SetConfiguredDevice call returns early.
            configuredDevice.UpdateLiveConnection(null);
        }


        protected override ConfiguredDevice Construct(string type, string identifier)
        {
            return new ConfiguredDevice(this, type, identifier);
        }


        protected override void OnObjectCreated(ConfiguredDevice newObject)
        {
            // Creation, deletion and reload all bump the same counter.
            Interlocked.Increment(ref _configuredDeviceChangeCounter);
        }


        protected override void OnObjectDeleted(ConfiguredDevice oldObject)
        {
            Interlocked.Increment(ref _configuredDeviceChangeCounter);
        }


        protected override void OnReload()
        {
            Interlocked.Increment(ref _configuredDeviceChangeCounter);
        }
    }
}
