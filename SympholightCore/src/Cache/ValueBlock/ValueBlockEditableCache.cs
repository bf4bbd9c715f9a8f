using log4net;
using SympholightCore.Workflow.Model.Blocks;
using SympholightCore.Workflow.Model.Descriptors;
using System;
using System.Collections.Generic;

namespace SympholightCore.Cache.ValueBlock
{
    /// <summary>
    /// Holds one typed string value per value block Guid and writes the whole set to disk after
    /// every add, remove or clear.
    /// </summary>
    public class ValueBlockEditableCache : EditableCache
    {
        #region Fields

        /// <summary>
        /// Values are kept as strings with a type name and are only converted on read in
        /// GetDataCacheValue.
        /// </summary>
        private readonly Dictionary<Guid, CacheElement> _dataCacheElements =
            new Dictionary<Guid, CacheElement>();

        private readonly ILog _log = LogManager.GetLogger("Log", "Workflow Designer");

        #endregion Fields

        #region Constructors

        public ValueBlockEditableCache(CacheManager cacheManager, string cacheIdentifier)
            : base(cacheManager, cacheIdentifier)
        {
            // Written into both the persistent cache and its instance on save, and returned by
            // GetPersistentCacheVersion.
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
            return typeof(ValueBlockPersistentCacheInstance);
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
                // Instances of other types are skipped by the as cast, so a file holding foreign
                // instances still loads.
                ValueBlockPersistentCacheInstance cacheInstance =
                    persistentCache.CacheInstances[i] as ValueBlockPersistentCacheInstance;

                if (cacheInstance != null)
                {
                    for (int j = 0; j < cacheInstance.PersistentCacheDataCacheElements.Count; j++)
                    {
                        ValueBlockPersistentCacheElement persistentCacheElement = cacheInstance.PersistentCacheDataCacheElements[j];

                        CacheElement cacheElement = new CacheElement(persistentCacheElement.Value, persistentCacheElement.ValueType);
                        // The indexer rather than Add lets a key that appears in several instances
                        // or versions end with the last one read instead of throwing.
                        _dataCacheElements[persistentCacheElement.Key] = cacheElement;
                    }
                }
            }

            // Always reports success, even when no matching instance was found and nothing was
            // loaded.
            return true;
        }

        /// <summary>
        /// Saves the in memory cache <see cref="ValueBlockEditableCache"/> to the persistant cache.
        /// </summary>
        public override PersistentCache SaveToPersistentCache()
        {
            // Everything is written as a single instance of the current version, whatever versions
            // were loaded.
            PersistentCache persistentCache = new PersistentCache
            {
                Version = CacheVersion,
                CacheInstances = new List<PersistentCacheInstance>()
            };

            // Create the persistent cache instance
            ValueBlockPersistentCacheInstance persistentCacheInstance = new ValueBlockPersistentCacheInstance
            {
                Version = CacheVersion,
                PersistentCacheDataCacheElements = new List<ValueBlockPersistentCacheElement>()
            };

            persistentCache.CacheInstances.Add(persistentCacheInstance);

            foreach (KeyValuePair<Guid, CacheElement> item in _dataCacheElements)
            {
                ValueBlockPersistentCacheElement persistentCacheElement =
                    new ValueBlockPersistentCacheElement
                    {
                        Key = item.Key,
                        Value = item.Value.Value,
                        ValueType = item.Value.ValueType
                    };

                persistentCacheInstance.PersistentCacheDataCacheElements.Add(persistentCacheElement);
            }

            // Only the save resets IsDirty; every mutator in this class sets it again before
            // writing.
            IsDirty = false;

            return persistentCache;
        }

        /// <summary>
        /// Retrieves a cached value of the given type for the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="valueType">Output: Type of the value.</param>
        /// <returns>The value with the given key. Or <value>null</value> if there is no cached value for the given key or conversion fails.</returns>
        public object GetDataCacheValue(Guid key, out string valueType)
        {
            if (_dataCacheElements.TryGetValue(key, out CacheElement cacheElement))
            {
                valueType = cacheElement.ValueType;
                // The type name chosen on write decides the conversion here, so a name that
                // matches none of these branches falls through to the warning and yields null.
                if (valueType == BoolBlockProperty.Type.Name)
                {
                    // Convert throws FormatException for a stored string it cannot parse, for
                    // example "yes" stored as a bool.
                    return Convert.ToBoolean(cacheElement.Value);
                }
                else if (valueType == DoubleBlockProperty.Type.Name)
                {
                    return Convert.ToDouble(cacheElement.Value);
                }
                else if (valueType == Int64BlockProperty.Type.Name)
                {
                    return Convert.ToInt64(cacheElement.Value);
                }
                else if (valueType == StringBlockProperty.Type.Name)
                {
                    // Strings are returned as stored, with no conversion.
                    return cacheElement.Value;
                }
                else if (valueType == DateTimeBlockProperty.Type.Name)
                {
                    return Convert.ToDateTime(cacheElement.Value);
                }
            }

            // Reached both for a missing key and for an unknown type name, so the message can also
            // appear when a value is present.
            _log.Warn("The Value Block tried to retrieve a cached value, but there were no values stored. Please make sure to store values first.");
            valueType = null;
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
                ForceWriteToDisk();
            }
        }

        /// <summary>
        /// Adds the data cache element.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <param name="valueType">The type of the value.</param>
        public void AddDataCacheElement(Guid key, string value, string valueType)
        {
            CacheElement newValue = new CacheElement(value, valueType);

            // Make sure that caches on disk don't get rewritten just because the workflow is saved again
            if (_dataCacheElements.TryGetValue(key, out CacheElement oldValue) && oldValue.Equals(newValue))
            {
                return;
            }

            // Replaces any earlier value for the key, including its type.
            _dataCacheElements[key] = newValue;
            ForceWriteToDisk();
        }

        protected override void OnClear()
        {
            _dataCacheElements.Clear();
            // The emptied cache is written at once, so the cleared state survives a restart.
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
