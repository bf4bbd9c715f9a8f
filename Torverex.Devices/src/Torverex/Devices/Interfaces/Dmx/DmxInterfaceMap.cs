/*
 * Maps each system device to its DMX interface and re-raises the offline-data event of RDM-capable
 * interfaces with the owning device as sender. Writes to the dictionary happen under a lock and
 * clear a cached read-only snapshot. GetCurrentMapping rebuilds that snapshot lazily from a copy,
 * so a caller's view stays stable while later writes change only the live dictionary. Add
 * subscribes to the interface event, and both Remove overloads unsubscribe outside the lock.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Interfaces.Dmx;

namespace Torverex.Devices.Interfaces.Dmx
{
    public sealed class DmxInterfaceMap
    {
        private readonly object syncRoot = new object();
        private readonly Dictionary<ISystemDevice, IDmxInterface> mapping = new Dictionary<ISystemDevice, IDmxInterface>();
        private ReadOnlyDictionary<ISystemDevice, IDmxInterface> mappingSnapshot;

        public event EventHandler<DmxOfflineDataPreparedEventArgs> DmxOfflineDataPrepared;

        internal void Add(ISystemDevice device, IDmxInterface dmxInterface)
        {
            lock (syncRoot)
            {
                // The indexer replaces an earlier interface for the same device instead of
                // throwing.
                mapping[device] = dmxInterface;
                ITorverexDmxRdmInterface rdmInterface = dmxInterface as ITorverexDmxRdmInterface;
                if (rdmInterface != null)
                {
                    rdmInterface.DmxOfflineDataPrepared += OnDmxOfflineDataPrepared;
                }
                mappingSnapshot = null;
            }
        }

        internal void Remove(IDmxInterface dmxInterface)
        {
            lock (syncRoot)
            {
                // The snapshot is cleared only when an entry was actually removed, so removing an
                // unknown device keeps the cached copy.
                if (mapping.Remove(dmxInterface.Device))
                {
                    mappingSnapshot = null;
                }
            }
            ITorverexDmxRdmInterface rdmInterface = dmxInterface as ITorverexDmxRdmInterface;
            if (rdmInterface != null)
            {
                rdmInterface.DmxOfflineDataPrepared -= OnDmxOfflineDataPrepared;
            }
        }

        /// <summary>
        /// Devices and interfaces are given as separate lists, so every listed interface is
        /// unsubscribed whether or not its device was in the map.
        /// </summary>
        internal void Remove(IEnumerable<Configuration.SystemDevice> devices, IEnumerable<IDmxInterface> interfaces)
        {
            lock (syncRoot)
            {
                foreach (Configuration.SystemDevice device in devices)
                {
                    if (mapping.Remove(device))
                    {
                        mappingSnapshot = null;
                    }
                }
            }
            foreach (IDmxInterface dmxInterface in interfaces)
            {
                ITorverexDmxRdmInterface rdmInterface = dmxInterface as ITorverexDmxRdmInterface;
                if (rdmInterface != null)
                {
                    rdmInterface.DmxOfflineDataPrepared -= OnDmxOfflineDataPrepared;
                }
            }
        }

        public ReadOnlyDictionary<ISystemDevice, IDmxInterface> GetCurrentMapping()
        {
            lock (syncRoot)
            {
                if (mappingSnapshot == null)
                {
                    // The dictionary is copied so later writes do not show through the returned
                    // wrapper, and the same instance is returned until the next change.
                    mappingSnapshot = new ReadOnlyDictionary<ISystemDevice, IDmxInterface>(new Dictionary<ISystemDevice, IDmxInterface>(mapping));
                }
                return mappingSnapshot;
            }
        }

        private void OnDmxOfflineDataPrepared(object sender, DmxOfflineDataPreparedEventArgs e)
        {
            // The sender is found by reference in the snapshot; an interface that is no longer
            // mapped has its event dropped.
            foreach (KeyValuePair<ISystemDevice, IDmxInterface> pair in GetCurrentMapping())
            {
                if (ReferenceEquals(pair.Value, sender))
                {
                    DmxOfflineDataPrepared?.Invoke(pair.Key, e);
                    return;
                }
            }
        }
    }
}
