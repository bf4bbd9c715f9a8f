using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SympholightCore.Cache.DeviceAccessBlock
{
    /// <summary>
    /// Holds a set of named string values per device access block Guid; updates only mark the cache
    /// dirty, while remove and clear write to disk at once.
    /// </summary>
    public class DeviceAccessBlockEditableCache : EditableCache
    {
        #region Fields

        /// <summary>
        /// The outer dictionary is a plain Dictionary, so only the inner name/value maps are
        /// concurrent.
        /// </summary>
        private readonly Dictionary<Guid, ConcurrentDictionary<string, string>> _dataCacheElements =
            new Dictionary<Guid, ConcurrentDictionary<string, string>>();

        #endregion Fields

        #region Constructors

        public DeviceAccessBlockEditableCache(CacheManager cacheManager, string cacheIdentifier)
            : base(cacheManager, cacheIdentifier)
        {
            CacheVersion = 1;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Retrives the type of the <see cref="PersistentCacheInstance"/>
        /// that should be serialized.
        /// </summary>
        /// <remarks>
        /// This method will not be executed if <see cref="EditableCache.SaveToPersistentCache"/> is overriden.
        /// </remarks>
        public override Type GetPersistentCacheType()
        {
            return typeof(DeviceAccessBlockPersistentCacheInstance);
        }

        /// <summary>
        /// Retrives the version of the <see cref="PersistentCacheInstance"/>.
        /// </summary>
        /// <returns>The version of the cache.</returns>
        public override int GetPersistentCacheVersion()
        {
            return CacheVersion;
        }

        /// <summary>
        /// Loads the persistent cache into memory.
        /// </summary>
        /// <param name="persistentCache">The persistent cache to be read into memory.</param>
        public override bool LoadFromPersistentCache(PersistentCache persistentCache)
        {
            // Iterate through all caches instances of all versions
            for (int i = 0; i < persistentCache.CacheInstances.Count; i++)
            {
                DeviceAccessBlockPersistentCacheInstance cacheInstance =
                    persistentCache.CacheInstances[i] as DeviceAccessBlockPersistentCacheInstance;

                if (cacheInstance != null)
                {
                    for (int j = 0; j < cacheInstance.PersistentCacheDataCacheElements.Count; j++)
                    {
                        DeviceAccessBlockPersistentCacheElement persistentCacheElement = cacheInstance.PersistentCacheDataCacheElements[j];
                        // An entry without names or values, or with lists of different lengths, is
                        // dropped, because names and values are paired by index.
                        if (persistentCacheElement.ValueNames != null && persistentCacheElement.Values != null && persistentCacheElement.ValueNames.Count == persistentCacheElement.Values.Count)
                        {
                            // Just initialize the concurrent dictionary, as there are just reads for this data
                            ConcurrentDictionary<string, string> cacheContent = new ConcurrentDictionary<string, string>();
                            for (int k = 0; k < persistentCacheElement.Values.Count; k++)
                            {
                                // A repeated name keeps the value at its last index.
                                cacheContent[persistentCacheElement.ValueNames[k]] = persistentCacheElement.Values[k];
                            }

                            // A key loaded again from a later instance replaces the whole earlier
                            // map.
                            _dataCacheElements[persistentCacheElement.Key] = cacheContent;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Saves the in memory cache <see cref="DeviceAccessBlockEditableCache"/> to the persistant cache.
        /// </summary>
        public override PersistentCache SaveToPersistentCache()
        {
            PersistentCache persistentCache = new PersistentCache
            {
                Version = CacheVersion,
                CacheInstances = new List<PersistentCacheInstance>()
            };

            // Create the persistent cache instance
            DeviceAccessBlockPersistentCacheInstance persistentCacheInstance = new DeviceAccessBlockPersistentCacheInstance
            {
                Version = CacheVersion,
                PersistentCacheDataCacheElements = new List<DeviceAccessBlockPersistentCacheElement>()
            };

            persistentCache.CacheInstances.Add(persistentCacheInstance);

            foreach (KeyValuePair<Guid, ConcurrentDictionary<string, string>> item in _dataCacheElements)
            {
                // The two lists are built in the same pass so that index k of each describes the
                // same pair, as the loader expects.
                List<string> valueNames = new List<string>();
                List<string> values = new List<string>();
                foreach (KeyValuePair<string, string> cacheContent in item.Value)
                {
                    valueNames.Add(cacheContent.Key);
                    values.Add(cacheContent.Value);
                }

                DeviceAccessBlockPersistentCacheElement persistentCacheElement =
                    new DeviceAccessBlockPersistentCacheElement
                    {
                        Key = item.Key,
                        ValueNames = valueNames,
                        Values = values
                    };

                persistentCacheInstance.PersistentCacheDataCacheElements.Add(persistentCacheElement);
            }

            // The dirty flag set by UpdateDataCacheElement is cleared only here.
            IsDirty = false;

            return persistentCache;
        }

        /// <summary>
        /// Retrieves a <see cref="IReadOnlyDictionary{TKey,TValue}"/> containing the cached (valueName, value) pairs for the given key.
        /// Use <see cref="UpdateDataCacheElement(Guid, string, string)"/> to set the cache value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>The cached values for the given key. Or <value>null</value> if there is no cached value for the given key.</returns>
        public IReadOnlyDictionary<string, string> GetDataCacheContent(Guid key)
        {
            if (_dataCacheElements.TryGetValue(key, out ConcurrentDictionary<string, string> cachedReaderValues))
            {
                if (cachedReaderValues != null)
                {
                    // The wrapper is a live view of the cached map, so later updates for the key
                    // show through it.
                    return new ReadOnlyDictionary<string, string>(cachedReaderValues);
                }
            }

            // Null means the key has no entry; a key with an empty map still returns a dictionary.
            return null;
        }

        /// <summary>
        /// Removes the data cache element.
        /// </summary>
        /// <param name="key">The key.</param>
        public void RemoveDataCacheElement(Guid key)
        {
            if (_dataCacheElements.Remove(key))
            {
                // ForceWriteToDisk sets IsDirty as well.
                IsDirty = true;
                ForceWriteToDisk();
            }
        }

        /// <summary>
        /// Update the cached (valueName, value) pair for a given key. <see cref="GetDataCacheContent(Guid)"/> to retrieve the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="valueName">The name of the cached value</param>
        /// <param name="value">The cached value</param>
        public void UpdateDataCacheElement(Guid key, string valueName, string value)
        {
            if (!_dataCacheElements.TryGetValue(key, out ConcurrentDictionary<string, string> cachedReaderValues))
            {
                cachedReaderValues = new ConcurrentDictionary<string, string>();
                // Add cannot throw here because TryGetValue has just shown that the key is absent.
                _dataCacheElements.Add(key, cachedReaderValues);
            }

            cachedReaderValues[valueName] = value;
            // Nothing is written here; the value reaches disk only on a later write, or when a
            // remove or clear forces one.
            IsDirty = true;
        }

        protected override void OnClear()
        {
            _dataCacheElements.Clear();
            ForceWriteToDisk();
        }

        private void ForceWriteToDisk()
        {
            // Even if IsDirty is false, we force writing the element to disk to make sure that storage is persistent
            IsDirty = true;
            WriteToDisk();
        }

        #endregion Methods
    }
}
