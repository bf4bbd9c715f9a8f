/*
 * Presents a Redis-backed store as a string dictionary and collection by validating arguments and
 * forwarding each call to an IDataStore. Keys must be non-null and non-empty for most operations,
 * and hash and set names, fields and set members get the same checks. Writes go through SetAsync,
 * whose task is not awaited, so Add and the indexer setter return before the server confirms.
 * Enumeration, CopyTo and Count work against the whole database. Each enumeration starts a new
 * SCAN-based RedisDataStoreEnumerator, and Count asks the server for its key count.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Torverex.Contracts.Internal.KeyValueStore;


namespace Torverex.Sympholight.RedisKeyValueStore
{
    internal sealed class RedisKeyValueStore : IKeyValueStoreAccessor<string>
    {
        #region fields

        private readonly IDataStore _dataStore;
        
        #endregion fields

        #region constructor

        public RedisKeyValueStore(IDataStore dataStore)
        {
            if (dataStore == null)
            {
                throw new ArgumentNullException("dataStore");
            }

            _dataStore = dataStore;
        }

        IEnumerator<IKeyValueStoreEntry<string>> IEnumerable<IKeyValueStoreEntry<string>>.GetEnumerator()
        {
            // Each call returns a new enumerator with its own cursor and seen-key set, so separate
            // enumerations share no state.
            return new RedisDataStoreEnumerator(_dataStore);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new RedisDataStoreEnumerator(_dataStore);
        }

        public void Add(KeyValuePair<string, string> item)
        {
            // Routed through Add(string, string) so the pair's key gets the same null and empty
            // checks.
            Add(item.Key, item.Value);
        }

        public void AddRange(KeyValuePair<string, string>[] pairs)
        {
            // The pairs' keys are not checked here; they go straight to SetRange's batched write.
            _dataStore.SetRange(pairs);
        }

        public void Clear()
        {
            // Forwards to FLUSHDB, so every key in the selected database is removed.
            _dataStore.Clear();
        }

        public bool Contains(KeyValuePair<string, string> item)
        {
            if (item.Key == null)
            {
                throw new ArgumentNullException("item.Key");
            }
            if (item.Key == string.Empty)
            {
                throw new ArgumentException(ExceptionStrings.ArgumentExceptionEmptyKey, "item.Key");
            }

            // A null value is compared as "" because SetAsync stores null as an empty string:
            // after Add("a", null), Contains(("a", null)) reads "" and returns true.
            string value = item.Value ?? string.Empty;
            string persistedValue = _dataStore.Get(item.Key);
            // Get returns null only for a missing key, so absence yields false; otherwise
            // string.Equals compares ordinally and case-sensitively.
            if (persistedValue == null)
            {
                return false;
            }
            if (persistedValue.Equals(value))
            {
                return true;
            }
            return false;
        }

        public void CopyTo(KeyValuePair<string, string>[] array, int arrayIndex)
        {
            // The cast selects the Array overload, which writes KeyValuePair<string, string>
            // values when given this array type.
            CopyTo((Array)array, arrayIndex);
        }

        public bool Remove(KeyValuePair<string, string> item)
        {
            // Deletes only when the stored value equals the pair's value; the check and the delete
            // are two separate server calls.
            if (Contains(item))
            {
                return _dataStore.Delete(item.Key);
            }

            return false;
        }

        /// <inheritdoc/>
        public void CopyTo(Array array, int index)
        {
            if (array == null)
            {
                throw new ArgumentNullException("array");
            }

            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("index", ExceptionStrings.ArgumentOutOfRangeExceptionIndexLessThanZero);
            }

            if (index >= array.Length)
            {
                throw new ArgumentOutOfRangeException("index", ExceptionStrings.ArgumentOutOfRangeExceptionIndexGreaterOrEqualArrayLength);
            }

            // Count comes from DBSIZE. Example: a 10-element array with index 7 has room for 3
            // entries, so a store holding 4 keys throws here.
            if (array.Length - index < this.Count)
            {
                throw new ArgumentException(ExceptionStrings.ArgumentExceptionDestArrayLengthTooShort,
                    "array");
            }

            // Iterates via SCAN, so each entry is a key-value store entry whose value is loaded
            // lazily; a key-value pair array gets the entry as a pair with its value read now.
            foreach (var pair in this)
            {
                array.SetValue(array is KeyValuePair<string, string>[] ? (object)new KeyValuePair<string, string>(pair.Key, pair.Value.Value) : pair, index);
                index++;
            }
        }

        public int Count
        {
            get
            {
                // Covers every key in the database, not only keys added through this class, and is
                // -1 when DBSIZE gives no integer reply.
                return _dataStore.GetNumberOfKeys();
            }
        }

        #endregion constructor

        #region public methods

        /// <inheritdoc />
        public void Add(string key, string value)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            if (key == string.Empty)
            {
                throw new ArgumentException(ExceptionStrings.ArgumentExceptionEmptyKey, "key");
            }
            
            // The returned task is dropped, so the write may not have reached the server when Add
            // returns; a null value is stored as "".
            _dataStore.SetAsync(key, value);
        }

        /// <inheritdoc />
        public bool ContainsKey(string key)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            if (key == string.Empty)
            {
                throw new ArgumentException(ExceptionStrings.ArgumentExceptionEmptyKey, "key");
            }

            return _dataStore.ContainsKey(key);
        }

        /// <inheritdoc />
        public bool TryGetValue(string key, out string value)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            if (key == string.Empty)
            {
                throw new ArgumentException(ExceptionStrings.ArgumentExceptionEmptyKey, "key");
            }

            // A missing key leaves value as "" rather than null; the key is checked and then read
            // in two server calls.
            value = string.Empty;

            if (_dataStore.ContainsKey(key))
            {
                value = _dataStore.Get(key);

                return true;
            }

            return false;
        }

        /// <inheritdoc />
        public byte[] GetFieldValueFromHashSet(string hashSet, string field)
        {
            if (hashSet == null)
            {
                throw new ArgumentNullException("hashSet");
            }

            if (hashSet == string.Empty)
            {
                throw new ArgumentException(ExceptionStrings.ArgumentExceptionEmptyKey, "hashSet");
            }

            if (field == null)
            {
                throw new ArgumentNullException("field");
            }

            if (field == string.Empty)
            {
                throw new ArgumentException(ExceptionStrings.ArgumentExceptionEmptyKey, "field");
            }

            // Arguments are validated here; the data store forwards the hash name and field
            // without checks of its own.
            return _dataStore.GetFieldValueFromHashSet(hashSet, field);
        }

        /// <inheritdoc />
        public IEnumerable<KeyValuePair<string, byte[]>> GetAllFromHashSet(string hashSet)
        {
            if (hashSet == null)
            {
                throw new ArgumentNullException("hashSet");
            }

            if (hashSet == string.Empty)
            {
                throw new ArgumentException(ExceptionStrings.ArgumentExceptionEmptyKey, "hashSet");
            }

            return _dataStore.GetAllFromHashSet(hashSet);
        }

        /// <inheritdoc />
        public bool HashFieldExists(string hashSetIdentifier, string hashFieldIdentifier)
        {
            if (hashSetIdentifier == null)
            {
                throw new ArgumentNullException("hashSetIdentifier");
            }

            if (hashSetIdentifier == string.Empty)
            {
                throw new ArgumentException(ExceptionStrings.ArgumentExceptionEmptyKey, "hashSetIdentifier");
            }

            if (hashFieldIdentifier == null)
            {
                throw new ArgumentNullException("hashField");
            }

            if (hashFieldIdentifier == string.Empty)
            {
                throw new ArgumentException(ExceptionStrings.ArgumentExceptionEmptyKey, "hashField");
            }

            return _dataStore.HashFieldExists(hashSetIdentifier, hashFieldIdentifier);
        }

        /// <inheritdoc />
        public bool SetContains(string setIdentifier, string value)
        {
            if (setIdentifier == null)
            {
                throw new ArgumentNullException("set");
            }

            if (setIdentifier == string.Empty)
            {
                throw new ArgumentException(ExceptionStrings.ArgumentExceptionEmptyKey, "set");
            }

            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            if (value == string.Empty)
            {
                throw new ArgumentException(ExceptionStrings.ArgumentExceptionEmptyKey, "value");
            }
            
            // A null or empty member is rejected here, although the data store's SetContains would
            // pass it straight to the server.
            return _dataStore.SetContains(setIdentifier, value);
        }

        /// <inheritdoc />
        public void Save()
        {
            _dataStore.Save();
        }

        /// <inheritdoc />
        public bool Remove(string key)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            if (key == string.Empty)
            {
                throw new ArgumentException(ExceptionStrings.ArgumentExceptionEmptyKey, "key");
            }

            // Unlike Remove(pair), this deletes the key whatever its value and returns whether it
            // existed.
            return _dataStore.Delete(key);
        }

        public string this[string key]
        {
            // The getter takes its key validation from Get, which throws for a null or empty key
            // and returns null for a missing one.
            get { return _dataStore.Get(key); }
            // The setter has no checks of its own: SetAsync skips a null or empty key without
            // writing and stores a null value as "".
            set { _dataStore.SetAsync(key, value); }
        }

        #endregion public methods
    }
}
