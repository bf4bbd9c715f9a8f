/*
 * Keeps a registry of editable caches keyed by their identifier and stores each one as an XML file
 * named after that identifier in a base directory. Registering a cache loads its saved state from
 * disk straight away, and unregistering writes it one last time. A background thread wakes every
 * 60 seconds to write every registered cache whose dirty flag is set. A manual-reset event lets
 * StopAutoSaveThread and Dispose wake that thread early. If the base directory cannot be created
 * or used, CacheBaseDirectory is set to null, and every later load, save and delete then does
 * nothing.
 */
using System;
using log4net;
using System.Collections.Generic;
using System.Threading;
using System.IO;

namespace SympholightCore.Cache
{
    public sealed class CacheManager : IDisposable
    {
        /// <summary>
        /// Only saved files whose Version equals this value are loaded back; a file with any other
        /// version is ignored and the cache keeps its in-memory state.
        /// </summary>
        private const int CacheVersion = 1;

        /// <summary>
        /// Handles the auto-save thread waits on; index 0 is the exit event, which the worker loop
        /// compares against.
        /// </summary>
        private readonly WaitHandle[] _eventWaitHandles;
        private readonly EventWaitHandle _exitTaskEvent;
        private bool _isDisposed;
        private Thread _autoSaveThread;
        /// <summary>
        /// Volatile so the worker loop sees a cancel request set from another thread.
        /// </summary>
        private volatile bool _cancelAutoSaveThread;
        /// <summary>
        /// Guards _editableCaches only; file I/O for a single cache locks on that cache object
        /// instead.
        /// </summary>
        private readonly object _editableCachesLock = new object();
        private readonly Dictionary<string, EditableCache> _editableCaches = new Dictionary<string, EditableCache>();
        private readonly ILog _log = LogManager.GetLogger("Log", "Cache");

        public CacheManager(string cacheBasePath)
        {
            CacheBaseDirectory = cacheBasePath;
            // Manual reset keeps the event signalled until Reset is called, so a Set made before
            // the worker reaches WaitAny still ends it.
            _exitTaskEvent = new ManualResetEvent(false);
            _eventWaitHandles = new WaitHandle[] { _exitTaskEvent };

            try
            {
                if (!Directory.Exists(cacheBasePath))
                {
                    Directory.CreateDirectory(cacheBasePath);
                }
                _log.Info("Using '" + cacheBasePath + "' as directory for cache data.");
                // The thread is only started once the directory exists; if directory creation
                // throws, no auto-save thread runs.
                StartAutoSaveThread();
            }
            catch (Exception)
            {
                // can't use the directory ...
                CacheBaseDirectory = null;
                _log.Warn("Cannot use '" + cacheBasePath + "' as directory for cache data.");
            }
        }

        #region IDisposable Implementation
        /// <summary>
        /// Guarded by _isDisposed, so a second call does nothing. Caches are written once more
        /// before the thread is signalled and the wait handles are closed.
        /// </summary>
        public void Dispose()
        {
            if (!_isDisposed)
            {
                _isDisposed = true;

                // save all caches and dispose the thread
                WriteAllCachesToDisk();
                StopAutoSaveThread();

                foreach (var waitHandle in _eventWaitHandles)
                {
                    waitHandle.Close();
                    waitHandle.Dispose();
                }
            }
        }

        #endregion

        public string CacheBaseDirectory { get; }

        #region Public Methods
        /// <summary>
        /// Stops any previous worker first, so this manager holds at most one auto-save thread
        /// reference at a time. It then clears the exit event and cancel flag that the stop left
        /// set; without the Reset, the new thread would see a signalled event and exit on its first
        /// wait.
        /// </summary>
        public void StartAutoSaveThread()
        {
            try
            {
                StopAutoSaveThread();
                _exitTaskEvent.Reset();
                _cancelAutoSaveThread = false;
                _autoSaveThread = new Thread(ScheduleAutoSaveThread) { Name = "CacheManager-AutoSave" };
                _autoSaveThread.Start();
            }
            catch (Exception ex)
            {
                _log.Debug("CacheManager StartThread(): exception:" + ex.Message);
            }
        }

        /// <summary>
        /// Signals the worker and waits at most 50 ms for it to finish. The thread reference is
        /// dropped in every case, so a worker still inside a save pass runs on until it next checks
        /// the cancel flag.
        /// </summary>
        public void StopAutoSaveThread()
        {
            try
            {
                if (_autoSaveThread != null)
                {
                    _exitTaskEvent.Set();
                    _cancelAutoSaveThread = true;

                    _autoSaveThread.Join(50);
                }
            }
            catch (Exception ex)
            {
                _log.Debug("CacheManager StopThread(): exception:" + ex.Message);
                // Only reached if Set or Join throws.
                _autoSaveThread?.Abort();
            }
            finally
            {
                _autoSaveThread = null;
            }
        }

        /// <summary>
        /// Rejects a second cache with the same identifier, since each identifier maps to one file.
        /// The file is read outside the registry lock, under the cache's own lock.
        /// </summary>
        public void RegisterCache(EditableCache cache)
        {
            if (cache == null)
            {
                throw new ArgumentNullException("cache");
            }

            lock (_editableCachesLock)
            {
                if (_editableCaches.ContainsKey(cache.CacheIdentifier))
                {
                    throw new ArgumentException("Given cache is already registered.");
                }

                _editableCaches.Add(cache.CacheIdentifier, cache);
            }

            LoadFromDisk(cache);
        }

        /// <summary>
        /// Writes before removing so a dirty cache's last state reaches disk; an identifier that
        /// was never registered is tolerated.
        /// </summary>
        public void UnRegisterCache(EditableCache cache)
        {
            if (cache == null)
            {
                throw new ArgumentNullException("cache");
            }

            // save last state to disk
            WriteToDisk(cache);

            lock (_editableCachesLock)
            {
                // remove from manager list
                if (_editableCaches.ContainsKey(cache.CacheIdentifier))
                {
                    _editableCaches.Remove(cache.CacheIdentifier);
                }
            }
        }

        /// <summary>
        /// Does nothing for a null cache, a clean cache or a missing base directory. It locks the
        /// cache so that Clear and LoadFromDisk on the same cache cannot interleave with the write.
        /// FileMode.Create replaces an existing file completely: for example, a cache with
        /// identifier Values is rewritten as Values.xml in the base directory. Failures are logged
        /// and swallowed, and this method only reads IsDirty.
        /// </summary>
        public void WriteToDisk(EditableCache cache)
        {
            if (cache != null)
            {
                lock (cache)
                {
                    if (cache.IsDirty && !string.IsNullOrEmpty(this.CacheBaseDirectory))
                    {
                        try
                        {
                            string fileName = Path.Combine(this.CacheBaseDirectory, cache.CacheIdentifier + ".xml");
                            PersistentCache persistentCache = cache.SaveToPersistentCache();

                            using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
                            {
                                persistentCache.SaveToXml(stream);
                            }
                        }
                        catch (Exception ex)
                        {
                            _log.Error("Unable to save the cache \"" + cache.CacheIdentifier + "\". Changes will be lost.", ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Holds the registry lock for the whole pass, so registering or unregistering from another
        /// thread waits until every cache has been written.
        /// </summary>
        public void WriteAllCachesToDisk()
        {
            lock (_editableCachesLock)
            {
                foreach (var cache in _editableCaches.Values)
                {
                    WriteToDisk(cache);
                }
            }
        }

        /// <summary>
        /// Deletes only the backing file; clearing the in-memory content and the dirty flag is done
        /// by EditableCache.Clear. File.Delete does not throw when the file is absent.
        /// </summary>
        public void Clear(EditableCache cache)
        {
            if ((cache != null) && !string.IsNullOrEmpty(this.CacheBaseDirectory))
            {
                try
                {
                    lock (cache)
                    {
                        // delete from file system ...
                        string fileName = Path.Combine(this.CacheBaseDirectory, cache.CacheIdentifier + ".xml");
                        File.Delete(fileName);
                    }
                }
                catch (Exception ex)
                {
                    _log.Error("Unable to delete the cache \"" + cache.CacheIdentifier + "\". Changes will be lost.", ex);
                }
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// WaitAny returns 0 when the exit event is signalled and WaitTimeout after 60000 ms, so
        /// each quiet minute leads to one save pass. Exceptions are logged so that one failed pass
        /// does not end the thread.
        /// </summary>
        private void ScheduleAutoSaveThread()
        {
            while (!_cancelAutoSaveThread)
            {
                try
                {
                    // each minute control the folder (but also listen to exit-event)
                    int index = WaitHandle.WaitAny(_eventWaitHandles, 60000);
                    if ((index == 0) && (_eventWaitHandles[index] == _exitTaskEvent))
                    {
                        _cancelAutoSaveThread = true;
                        break;
                    }

                    // write all caches to disk...
                    WriteAllCachesToDisk();
                }
                catch (Exception ex)
                {
                    _log.Debug("CacheManager: ScheduleAutoSaveThread() exception:" + ex.Message);
                }
            }
        }

        /// <summary>
        /// A missing file, a null result or a version other than CacheVersion leaves the cache
        /// untouched. A deserialization error is logged in the same way as a missing saved cache.
        /// </summary>
        private void LoadFromDisk(EditableCache cache)
        {
            if (!string.IsNullOrEmpty(CacheBaseDirectory))
            {
                try
                {
                    lock (cache)
                    {
                        string fileName = Path.Combine(CacheBaseDirectory, cache.CacheIdentifier + ".xml");
                        if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
                        {
                            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                            {
                                PersistentCache persistentCache = PersistentCache.FromXml(stream);
                                if ((persistentCache != null) && (persistentCache.Version == CacheVersion))
                                {
                                    cache.LoadFromPersistentCache(persistentCache);
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    _log.Info("There is no " + cache.CacheIdentifier + " available.");
                }
            }
        }
        #endregion
    }
}
