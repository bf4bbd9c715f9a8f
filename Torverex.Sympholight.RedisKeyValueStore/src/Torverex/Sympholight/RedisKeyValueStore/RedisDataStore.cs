/*
 * Implements the key-value data store on a Redis database: string keys are read, written, scanned
 * and deleted, hash and set members are queried, and raw commands such as DBSIZE, SCAN, FLUSHDB
 * and SAVE are sent through Execute. The database handle is not passed in. It is taken from the
 * connector when the connector raises its connected event, so every operation needs that event to
 * have fired first. Writes are sent fire-and-forget, and scans return entries whose values are
 * fetched later through RedisLazyValue. Dispose detaches the connected handler from the connector.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using StackExchange.Redis;

using Torverex.Contracts.Internal.KeyValueStore;
using Torverex.Sympholight.RedisKeyValueStore;


namespace Torverex.Sympholight.RedisKeyValueStore
{
    internal sealed class RedisDataStore : IDataStore, IDisposable
    {
        #region constants

        /// <summary>
        /// Chunk size handed to Partition in SetRange; each chunk it yields becomes one multi-key
        /// StringSet call.
        /// </summary>
        private const int PartitionChunkSize = 500000;

        #endregion constants

        #region fields

        private readonly IDataStoreConnector _dataStoreConnector;
        /// <summary>
        /// Null until DataStoreConnected assigns it from a connected RedisDataStoreConnector; after
        /// that it is replaced only when its multiplexer reports it is no longer connected.
        /// </summary>
        private IDatabase _database;

        private bool _disposed;

        #endregion fields

        #region constructor

        public RedisDataStore(IDataStoreConnector dataStoreConnector)
        {
            if (dataStoreConnector == null)
            {
                throw new ArgumentNullException("dataStoreConnector");
            }

            _dataStoreConnector = dataStoreConnector;

            // This subscription is the only path by which _database gets assigned; Dispose removes
            // the handler again so the connector no longer references this instance.
            _dataStoreConnector.DataStoreConnected += DataStoreConnected;
        }

        /// <inheritdoc/>
        public bool ContainsKey(string key)
        {
            // A null or empty key answers false without contacting the server, unlike Get and
            // Delete, which throw for such keys.
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }

            return _database.KeyExists(key);
        }

        /// <inheritdoc/>
        public Task<bool> SetAsync(string key, string value)
        {
            if (string.IsNullOrEmpty(key))
            {
                return Task.FromResult(false);
            }

            // A null value is stored as an empty string, so a later Get returns "" rather than
            // null for this key.
            if (value == null)
            {
                value = string.Empty;
            }

            // FireAndForget sends the SET without waiting for the server's reply, so the returned
            // task does not report the server's outcome; no expiry is set and an existing value is
            // overwritten.
            return _database.StringSetAsync(key, value, null, When.Always, CommandFlags.FireAndForget);
        }

        /// <inheritdoc/>
        public void SetRange(KeyValuePair<string, string>[] keyValuePairs)
        {
            // The pairs are converted to Redis key and value types by a parallel query, copied
            // into an array and cut by Partition using PartitionChunkSize; each chunk is written
            // with one multi-key StringSet sent fire-and-forget.
            foreach (KeyValuePair<RedisKey, RedisValue>[] batch in keyValuePairs.AsParallel().Select(keyValuePair => new KeyValuePair<RedisKey, RedisValue>(keyValuePair.Key, keyValuePair.Value)).ToArray().Partition(PartitionChunkSize))
            {
                _database.StringSet(batch, When.Always, CommandFlags.FireAndForget);
            }
        }

        /// <inheritdoc/>
        public int GetNumberOfKeys()
        {
            RedisResult result;

            // DBSIZE counts the keys of the selected database only.
            result = _database.Execute("DBSIZE");

            // Any reply other than a non-null integer yields -1, which Count in the accessor
            // passes on unchanged.
            if ((result != null) && !result.IsNull && (result.Type == ResultType.Integer))
            {
                return (int)result;
            }

            return -1;
        }

        /// <inheritdoc/>
        public string Get(string key)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            if (string.Empty == key)
            {
                throw new ArgumentException(ExceptionStrings.ArgumentExceptionEmptyKey, "key");
            }

            // The RedisValue converts implicitly to string; a missing key gives null, which the
            // accessor's Contains relies on to detect absence.
            return _database.StringGet(key);
        }

        /// <inheritdoc />
        public string GetSet(string key, string value)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            if (string.Empty == key)
            {
                throw new ArgumentException(ExceptionStrings.ArgumentExceptionEmptyKey, "key");
            }

            if (value == null)
            {
                value = string.Empty;
            }

            // GETSET stores the new value and returns the previous one in a single server command;
            // the result is null when the key did not exist before.
            return _database.StringGetSet(key, value);
        }

        /// <inheritdoc/>
        public ulong GetRange(ulong cursor, int count, out IEnumerable<IKeyValueStoreEntry<string>> results)
        {
            results = null;

            // A count of zero or less is rejected before SCAN is sent.
            if (count <= 0)
            {
                throw new ArgumentException("count");
            }

            // SCAN replies with a two-element array: element 0 is the cursor for the next call and
            // element 1 is the batch of keys. COUNT is only a hint to the server, so a batch may
            // hold more or fewer keys, or none at all.
            var result = (RedisResult[])_database.Execute("SCAN", cursor.ToString(), "COUNT", count.ToString());

            // The query is deferred, so CreateEntry runs for each key only when the caller
            // enumerates results; no values are read here.
            results = from RedisResult entry in (RedisResult[])result[1]
                      select CreateEntry(entry);

            // A returned cursor of 0 means the server has completed the scan, which
            // RedisDataStoreEnumerator uses as its stop signal.
            return (ulong)(double)result[0]; //RedisResult does not cast to ulong, so we need to go via double here.
        }

        /// <inheritdoc/>
        public void Clear()
        {
            // FLUSHDB removes every key from the selected database, not only keys written through
            // this class.
            _database.Execute("FLUSHDB");
        }

        /// <inheritdoc/>
        public void ExecuteScript(string script, object parameters)
        {
            // LuaScript.Prepare lets the script refer to members of parameters by @name; their
            // values are supplied at evaluation.
            var luaScript = LuaScript.Prepare(script);

            // The method returns as soon as evaluation starts; the error check runs later in the
            // continuation, so a RedisCommandException is raised on the continuation's task rather
            // than in this call.
            _database.ScriptEvaluateAsync(luaScript, parameters).ContinueWith(t =>
            {
                if (t.Result.Type == ResultType.Error)
                {
                    throw new RedisCommandException((string)t.Result);
                }
            });
        }

        /// <inheritdoc/>
        public byte[] GetFieldValueFromHashSet(string hashSet, string field)
        {
            // HashGet's RedisValue converts to a byte array; a missing hash or field gives null.
            return _database.HashGet(hashSet, field);
        }

        /// <inheritdoc/>
        public IEnumerable<KeyValuePair<string, byte[]>> GetAllFromHashSet(string hashSet)
        {
            // HGETALL returns every field and value of the hash in one reply; for a hash that does
            // not exist, the dictionary comes back empty.
            var collection = _database.HashGetAll(hashSet);

            IDictionary<string, byte[]> entries = new Dictionary<string, byte[]>();

            foreach (var element in collection)
            {
                entries.Add(element.Name, element.Value);
            }

            return entries;
        }

        /// <inheritdoc/>
        public bool HashFieldExists(string hashSetIdentifier, string hashFieldIdentifier)
        {
            return _database.HashExists(hashSetIdentifier, hashFieldIdentifier);
        }
        
        /// <inheritdoc/>
        public bool SetContains(string setIdentifier, string value)
        {
            return _database.SetContains(setIdentifier, value);
        }

        /// <inheritdoc />
        public void Save()
        {
            // SAVE makes the server write its snapshot synchronously, so this call blocks until
            // the dump finishes.
            _database.Execute("SAVE");
        }

        /// <inheritdoc />
        public bool Delete(string key)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            if (string.Empty == key)
            {
                throw new ArgumentException(ExceptionStrings.ArgumentExceptionEmptyKey, "key");
            }

            // Returns true only when the key existed and was removed.
            return _database.KeyDelete(key);
        }

        #endregion constructor

        #region private methods

        /// <summary>
        /// Handler for the connector's connected event, and the only place _database is assigned.
        /// </summary>
        private void DataStoreConnected(object sender, ConnectionEventArgs e)
        {
            // A handle whose multiplexer is still connected is kept; one from a closed multiplexer is
            // replaced.
            if (_database == null || !_database.Multiplexer.IsConnected)
            {
                // Only a RedisDataStoreConnector exposes the database; with any other connector
                // type the handle stays as it was.
                var connector = _dataStoreConnector as RedisDataStoreConnector;

                if (connector != null)
                {
                    // If the client is not connected yet, _database is left unchanged until a
                    // later connected event.
                    if (connector.IsDataStoreClientConnected)
                    {
                        _database = connector.Database;
                    }
                }
            }
        }

        /// <summary>
        /// Turns one SCAN key into an entry whose value is created by RedisLazyValue, with this
        /// store and the key, the first time the Lazy is read; the scan itself reads no values.
        /// </summary>
        private RedisKeyValueStoreEntry<string> CreateEntry(RedisResult entry)
        {
            string key = (string)entry;

            return new RedisKeyValueStoreEntry<string>(key, new Lazy<ILazyValue<string>>(() => new RedisLazyValue(this, key)));
        }

        #endregion private methods

        #region IDisposable implementation

        /// <summary>
        /// Cleans up the managed resources and removes references to unmanaged resources.
        /// </summary>
        /// <param name="disposing">Indicates whether the resources are only managed resources (<c>true</c>)
        /// or also unmanaged resources (<c>false</c>).</param>
        protected void Dispose(bool disposing)
        {
            // A second Dispose finds _disposed set and does nothing.
            if (!_disposed)
            {
                if (disposing)
                {
                    // Detaching stops later connected events from updating _database through this
                    // instance.
                    _dataStoreConnector.DataStoreConnected -= DataStoreConnected;
                }

                _disposed = true; // We have successful done the cleanup.
            }
        }  

        /// <summary>
        /// Releases all references held by this instance and implements
        /// the standard <see cref="IDisposable.Dispose"/> pattern.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}
