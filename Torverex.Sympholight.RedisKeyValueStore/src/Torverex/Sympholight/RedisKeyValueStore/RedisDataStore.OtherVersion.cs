using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using Torverex.Sympholight.RedisKeyValueStore;
using StackExchange.Redis;
using Torverex.Contracts.Internal.KeyValueStore;
using Torverex.Contracts.Internal;

namespace Torverex.Sympholight.RedisKeyValueStore
{
    /// <summary>
    /// Represents an implementation of a Redis Database client.
    /// </summary>
    internal class RedisDataStore : IDataStore, IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RedisDataStore"/> class.
        /// </summary>
        /// <param name="connector">A data store connector using the Redis key-value store.</param>
        public RedisDataStore(IDataStoreConnector connector)
        {
            // The store depends entirely on the connector to supply its database client.
            if (connector == null)
            {
                throw new ArgumentNullException(nameof(connector));
            }

            this._connector = connector;
            // _database is filled only when DataStoreConnected fires after this subscription. If
            // the connector connected earlier, no database is obtained and the data methods below
            // fail on a null _database.
            this._connector.DataStoreConnected += this.OnRedisLocalCacheConnected;
        }


        private readonly IDataStoreConnector _connector;

		/// <summary>
		/// Represents the database cache.
		/// </summary>
        private IDatabase _database;
        #region IDisposable
        private bool _isDisposed;
        #endregion


        /// <summary>
        /// Determines whether the specified key exists in redis.
        /// </summary>
        /// <param name="key">The key to check for existence.</param>
        /// <returns><c>true</c> if redis contains the specified key; otherwise, <c>false</c>.</returns>
        public bool ContainsKey(string key)
        {
            // Check to see if the key is null or empty,
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }

            // An empty key is treated as absent without contacting Redis.
            return this._database.KeyExists(key);
        }

        /// <summary>
        /// Sets the specified value into the local Redis cache at the specified key asynchronously, without blocking.
        /// </summary>
        /// <param name="key">The key at which the <paramref name="value" /> will be stored in Redis.</param>
        /// <param name="value">The <see cref="T:System.String" /> that will be added into Redis.</param>
        /// <returns>A <see cref="T:System.Threading.Tasks.Task{TResult}" /> representing an asynchronous operation that evaluates to <c>true</c> if the specified value was added into Redis successfully, otherwise <c>false</c>.</returns>
        public Task<bool> SetAsync(string key, string value)
        {
            // Check if the key is null or empty,
            if (string.IsNullOrEmpty(key))
            {
                // An empty key is rejected without a round trip. A null value is stored as an
                // empty string.
                return Task.FromResult(false);
            }

            // Check to see if the value is null,
            if (value == null)
            {
                // Replace it with an empty string instead.
                value = string.Empty;
            }
            // Add the specified key-value pair into Redis.
            return this._database.StringSetAsync(key, value, null, When.Always, CommandFlags.None);
        }

        public void SetRange(KeyValuePair<string, string>[] keyValuePairs)
        {
            // The conversion runs in parallel, but ToArray keeps the input order, so later
            // duplicates of a key still win.
            var pairs = keyValuePairs.AsParallel().Select(x => new KeyValuePair<RedisKey, RedisValue>(x.Key, x.Value)).ToArray();
            // Pairs are sent in chunks of at most 500000 per multi-key set. For example, 1200000
            // pairs become three commands. Every chunk is fire-and-forget, so its result is
            // discarded.
            foreach (var pair in pairs.Partition(500000))
            {
                bool completed = this._database.StringSet(pair, When.Always, CommandFlags.FireAndForget);
            }
        }

        /// <summary>
        /// Gets the number of keys in the redis (for telemetry purposes).
        /// </summary>
        /// <returns>The number of keys in the redis.</returns>
        public int GetNumberOfKeys()
        {
            var result = this._database.Execute("dbsize");
            if (result != null && !result.IsNull && result.Type == ResultType.Integer)
            {
                // DBSIZE returns an integer reply, which is narrowed to int here.
                return (int)result;
            }

            // -1 marks a reply that was not a usable integer. It is not a key count.
            return -1;
        }

        public string Get(string key)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            if (string.Empty == key)
            {
                throw new ArgumentException(Resource.ArgumentExceptionEmptyKey, nameof(key));
            }
            // A missing key yields a null RedisValue, which converts to a null string.
            var value = this._database.StringGet(key);
            return value;
        }

        public string GetSet(string key, string value)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            if (string.Empty == key)
            {
                throw new ArgumentException(Resource.ArgumentExceptionEmptyKey, nameof(key));
            }

            // Check to see if the value is null,
            if (value == null)
            {
                // Replace it with an empty string instead.
                value = string.Empty;
            }
            // This returns the previous value, or null if the key did not exist.
            var valueResult = this._database.StringGetSet(key, value);
            return valueResult;
        }

        /// <summary>
        /// Start with cursor 0 and keep passing the returned cursor back in. A returned cursor of 0
        /// means the scan is complete. Count is only a hint to Redis, so a call may return more or
        /// fewer keys, including none.
        /// </summary>
        public ulong GetRange(ulong cursor, int count, out IEnumerable<IKeyValueStoreEntry<string>> results)
        {
            results = null;
            if (count <= 0)
            {
                throw new ArgumentException("Count must be greater than zero");
            }
            var scanResult = (RedisResult[])this._database.Execute("SCAN", cursor.ToString(), "COUNT", count.ToString());
            // The sequence is deferred, and each value is fetched through this store only when it
            // is read. Values can therefore change or vanish between the scan and the read.
            results = ((RedisResult[])scanResult[1]).Select(x => new LazySymphonyValueHashEntries((string)x, new Lazy<ILazyValue<string>>(() => new RedisLazyValue(this, (string)x))));
            return (ulong)(double)scanResult[0];
        }

        public void Clear()
        {
            // FLUSHDB removes every key in the selected database, not only this program's keys.
            var result = this._database.Execute("FLUSHDB");
        }

        /// <summary>
        /// Executes the specified Lua script asynchronously.
        /// </summary>
        /// <param name="script">The script.</param>
        /// <param name="parameters">The parameters.</param>
        public void ExecuteScript(string script, object parameters)
        {
            LuaScript prepared = LuaScript.Prepare(script);
            // The call returns without waiting. A script error is raised inside the continuation
            // task, which is not returned, so the caller never observes it.
            this._database.ScriptEvaluateAsync(prepared, parameters)
                .ContinueWith(r =>
                {
                    if (r.Result.Type == ResultType.Error)
                    {
                        throw new RedisCommandException((string)r.Result);
                    }
                });
        }

        /// <summary>
        /// Attempts to retrieves the value of a given field by a key from a redis hash set.
        /// </summary>
        /// <param name="hashSet">The key value in the redis store of the set.</param>
        /// <param name="field">The field within the given hash set.</param>
        /// <returns>The field's value.</returns>
        public byte[] GetFieldValueFromHashSet(string hashSet, string field)
        {
            var value = this._database.HashGet(hashSet, field);

            // A missing hash or field gives a null array.
            return (byte[])value;
        }

        /// <summary>
        /// Attempts to retrieve all fields from a hash set by key, including their field values.
        /// </summary>
        /// <param name="hashSet">The key value in Redis for the hash set.</param>
        /// <returns>An enumerable set of field, value pairs.</returns>
        public IEnumerable<KeyValuePair<string, byte[]>> GetAllFromHashSet(string hashSet)
        {
            var hashValues = this._database.HashGetAll(hashSet);

            IDictionary<string, byte[]> result = new Dictionary<string, byte[]>();
            // Redis hash field names are unique, so Add does not meet a duplicate key here. A
            // missing hash gives an empty result.
            foreach (var pair in hashValues)
            {
                result.Add(pair.Name, (byte[])pair.Value);
            }

            return result;
        }

        public bool HashFieldExists(string hashSetIdentifier, string hashFieldIdentifier)
        {
            return this._database.HashExists(hashSetIdentifier, hashFieldIdentifier);
        }

        /// <summary>
        /// Returns true if the target set contains the specified value.
        /// </summary>
        /// <param name="setIdentifier">The set's key.</param>
        /// <param name="value">The value.</param>
        /// <returns>true if the value is in the set.</returns>
        public bool SetContains(string setIdentifier, string value)
        {
            return this._database.SetContains(setIdentifier, value);
        }

        /// <summary>
        /// Saves the database.
        /// </summary>
        public void Save()
        {
            // SAVE is synchronous on the server and blocks other clients until the snapshot is
            // written.
            var result = this._database.Execute("SAVE");
        }

        /// <summary>
        /// Removes the specified key from the key-value store.
        /// </summary>
        /// <param name="key">The key whos values should be removed</param>
        /// <returns>True if success, otherwise false</returns>
        public bool Delete(string key)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            if (string.Empty == key)
            {
                throw new ArgumentException(Resource.ArgumentExceptionEmptyKey, nameof(key));
            }

            // This returns false when the key did not exist.
            return this._database.KeyDelete(key);
        }
        #region Idisposable

        /// <summary>
        /// Disposes the database cache.
        /// </summary>
        /// <param name="disposing">If true, the database cache is being disposed from calling code; otherwise, if false, the database cache is being disposed from the GC.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if the database cache has already been disposed.
            if (!this._isDisposed)
            {
                // The connector is not owned by this store, so it is only unsubscribed from, never
                // disposed.
                if (disposing)
                {
                    // Unsubscribe from important events.
                    this._connector.DataStoreConnected -= this.OnRedisLocalCacheConnected;
                }

                // Note disposing has been done.
                this._isDisposed = true;
            }
        }

        /// <summary>
        /// Releases managed and unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Dispose resources.
            this.Dispose(true);
        }
        #endregion

        #region Events
        /// <summary>
        /// Invoked when a connection to Redis is established.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="eventArgs">A <see cref="ConnectionEventArgs" /> that contains the event data.</param>
        private void OnRedisLocalCacheConnected(object sender, ConnectionEventArgs eventArgs)
        {
            // Check to see if the database client is missing or belongs to a closed connection,
            if (this._database == null || !this._database.Multiplexer.IsConnected)
            {
                // Check to see if the data store connector is proper,
                if (this._connector is RedisDataStoreConnector)
                {
                    // Check to see if the client is connected,
                    if (((RedisDataStoreConnector)this._connector).IsDataStoreClientConnected)
                    {
                        // Retrieve a client for the Redis data store.
                        this._database = ((RedisDataStoreConnector)this._connector).Database;
                    }
                }
            }
        }
        #endregion
    }
}
