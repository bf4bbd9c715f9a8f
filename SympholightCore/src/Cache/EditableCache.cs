/*
 * Base class for caches that a CacheManager persists. Constructing an instance registers it, so
 * the manager loads any saved state through LoadFromPersistentCache at once. Derived classes
 * convert their contents to and from a PersistentCache and report changes through IsDirty.
 */
using System;
using SympholightCore.Cache;

namespace SympholightCore.Cache
{
    public abstract class EditableCache
    {
        private readonly CacheManager _cacheManager;

        /// <summary>
        /// Registration happens inside this base constructor, so the manager's load runs before any
        /// derived constructor body. The identifier is assigned first because registration is keyed
        /// on it.
        /// </summary>
        protected EditableCache(CacheManager cacheManager, string cacheIdentifier)
        {
            if (cacheManager == null)
            {
                throw new ArgumentNullException("cacheManager");
            }

            _cacheManager = cacheManager;
            CacheIdentifier = cacheIdentifier;

            // register to be saved automatically
            _cacheManager.RegisterCache(this);
        }

        #region Cache Versioning Features
        public int CacheVersion { get; protected set; }
        public abstract Type GetPersistentCacheType();
        public abstract int GetPersistentCacheVersion();
        public abstract bool LoadFromPersistentCache(PersistentCache persistentCache);
        public abstract PersistentCache SaveToPersistentCache();
        #endregion

        public string CacheIdentifier { get; }

        public bool IsDirty { get; protected set; }

        /// <summary>
        /// OnClear empties the derived contents before the manager deletes the backing file.
        /// </summary>
        public void Clear()
        {
            OnClear();
            _cacheManager.Clear(this);
            IsDirty = false;
        }
        
        /// <summary>
        /// Writes the cache onto the disk. 
        /// </summary>
        public void WriteToDisk()
        {
            // The manager only writes when IsDirty is set; the flag is cleared here rather than by
            // the manager.
            _cacheManager.WriteToDisk(this);
            IsDirty = false;
        }

        protected abstract void OnClear();
    }
}
