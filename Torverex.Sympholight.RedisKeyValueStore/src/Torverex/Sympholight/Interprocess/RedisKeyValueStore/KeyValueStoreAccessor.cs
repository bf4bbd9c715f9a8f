/*
 * Presents a string key-value store as a dictionary-like collection by forwarding each call to an
 * IDataStore. Methods that take a key or an identifier check it for null and empty before touching
 * the store; the indexer and AddRange pass their input on unchecked. Enumeration and CopyTo go
 * through KeyValueStoreEnumerator, which pages through the store. Count asks the store on every
 * read. Nothing is cached here, so each result reflects the store at the time of that call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Torverex.Contracts.Internal.KeyValueStore;

namespace Torverex.Sympholight.Interprocess.RedisKeyValueStore
{
    internal class KeyValueStoreAccessor : IKeyValueStoreAccessor<string>
    {
        /// <summary>
        /// The only state. Every member delegates to it, so several accessors over one store see
        /// the same data.
        /// </summary>
        private readonly IDataStore dataStore;

        public KeyValueStoreAccessor(IDataStore dataStore)
        {
            if (dataStore == null)
                throw new ArgumentNullException(StringTable.Get(8535));
            this.dataStore = dataStore;
        }

        /// <summary>
        /// Both enumerator forms create a fresh KeyValueStoreEnumerator, so each foreach starts a
        /// new scan of the store from cursor 0.
        /// </summary>
        IEnumerator<IKeyValueStoreEntry<string>> IEnumerable<IKeyValueStoreEntry<string>>.GetEnumerator()
        {
            return new KeyValueStoreEnumerator(this.dataStore);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new KeyValueStoreEnumerator(this.dataStore);
        }

        public void Add(KeyValuePair<string, string> item)
        {
            this.Add(item.Key, item.Value);
        }

        /// <summary>
        /// Passes the whole array to the store in one call, without the null and empty key checks
        /// that Add applies.
        /// </summary>
        public void AddRange(KeyValuePair<string, string>[] pairs)
        {
            this.dataStore.SetRange(pairs);
        }

        public void Clear()
        {
            this.dataStore.Clear();
        }

        /// <summary>
        /// A pair matches when the stored value for its key equals the pair's value under ordinal
        /// string equality. A null value in the pair is compared as the empty string, and a key for
        /// which the store returns null never matches. Example: with "a" stored as "",
        /// Contains(("a", null)) returns true; with nothing stored under "a" it returns false.
        /// </summary>
        public bool Contains(KeyValuePair<string, string> item)
        {
            if (item.Key == null)
                throw new ArgumentNullException(StringTable.Get(9333));
            if (item.Key == string.Empty)
                throw new ArgumentException(Resources.ArgumentExceptionEmptyKey, StringTable.Get(9333));
            string itemValue = item.Value;
            if (itemValue == null)
                itemValue = string.Empty;
            string expectedValue = itemValue;
            string storedValue = this.dataStore.Get(item.Key);
            if (storedValue == null)
                return false;
            if (storedValue.Equals(expectedValue))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Forwards to the Array overload, which writes KeyValuePair entries for this array type.
        /// </summary>
        public void CopyTo(KeyValuePair<string, string>[] array, int arrayIndex)
        {
            this.CopyTo((Array)array, arrayIndex);
        }

        /// <summary>
        /// Deletes only when the stored value matches the pair's value. Otherwise the &amp;&amp;
        /// stops before Delete, so a pair with a different value leaves the entry in place and
        /// returns false.
        /// </summary>
        public bool Remove(KeyValuePair<string, string> item)
        {
            return this.Contains(item) && this.dataStore.Delete(item.Key);
        }

        /// <summary>
        /// Bounds are checked before anything is written: index must lie inside the array, and the
        /// room from index to the end must hold Count entries. Example: array length 10, index 4
        /// and Count 6 passes, while Count 7 throws. Entries are then written one after another
        /// from index, in enumeration order.
        /// </summary>
        public void CopyTo(Array array, int index)
        {
            if (array == null)
                throw new ArgumentNullException(StringTable.Get(9340));
            if (index < 0)
                throw new ArgumentOutOfRangeException(StringTable.Get(9351), Resources.ArgumentOutOfRangeExceptionIndexLessThanZero);
            if (index >= array.Length)
                throw new ArgumentOutOfRangeException(StringTable.Get(9351), Resources.ArgumentOutOfRangeExceptionIndexGreaterOrEqualArrayLength);
            if (array.Length - index < this.Count)
                throw new ArgumentException(Resources.ArgumentExceptionDestArrayLengthTooShort, StringTable.Get(9340));
            using (IEnumerator<IKeyValueStoreEntry<string>> enumerator = ((IEnumerable<IKeyValueStoreEntry<string>>)this).GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    IKeyValueStoreEntry<string> current = enumerator.Current;
                    // A KeyValuePair array gets the entry as a pair with its value read from the
                    // store; for any other array Array.SetValue throws if the array's element type
                    // cannot hold an IKeyValueStoreEntry<string>.
                    array.SetValue(array is KeyValuePair<string, string>[] ? (object)new KeyValuePair<string, string>(current.Key, current.Value.Value) : current, index);
                    ++index;
                }
            }
        }

        /// <summary>
        /// Read from the store each time.
        /// </summary>
        public int Count
        {
            get
            {
                return this.dataStore.GetNumberOfKeys();
            }
        }

        /// <summary>
        /// The write goes through SetAsync, and its result is not observed here.
        /// </summary>
        public void Add(string key, string value)
        {
            if (key == null)
                throw new ArgumentNullException(StringTable.Get(9170));
            if (key == string.Empty)
                throw new ArgumentException(Resources.ArgumentExceptionEmptyKey, StringTable.Get(9170));
            this.dataStore.SetAsync(key, value);
        }

        public bool ContainsKey(string key)
        {
            if (key == null)
                throw new ArgumentNullException(StringTable.Get(9170));
            if (key == string.Empty)
                throw new ArgumentException(Resources.ArgumentExceptionEmptyKey, StringTable.Get(9170));
            return this.dataStore.ContainsKey(key);
        }

        /// <summary>
        /// value is set to the empty string before the lookup, so a missing key gives false and ""
        /// rather than null. A found key costs two store calls: ContainsKey, then Get.
        /// </summary>
        public bool TryGetValue(string key, out string value)
        {
            if (key == null)
                throw new ArgumentNullException(StringTable.Get(9170));
            if (key == string.Empty)
                throw new ArgumentException(Resources.ArgumentExceptionEmptyKey, StringTable.Get(9170));
            value = string.Empty;
            if (this.dataStore.ContainsKey(key))
            {
                value = this.dataStore.Get(key);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Both the hash name and the field are checked for null and empty before the store is
        /// asked. The stored bytes are returned as the store gives them.
        /// </summary>
        public byte[] GetFieldValueFromHashSet(string hashSet, string field)
        {
            if (hashSet == null)
                throw new ArgumentNullException(StringTable.Get(9362));
            if (hashSet == string.Empty)
                throw new ArgumentException(Resources.ArgumentExceptionEmptyKey, StringTable.Get(9362));
            if (field == null)
                throw new ArgumentNullException(StringTable.Get(9377));
            if (field == string.Empty)
                throw new ArgumentException(Resources.ArgumentExceptionEmptyKey, StringTable.Get(9377));
            return this.dataStore.GetFieldValueFromHashSet(hashSet, field);
        }

        /// <summary>
        /// Only the hash name is checked; the field and value pairs come straight from the store.
        /// </summary>
        public IEnumerable<KeyValuePair<string, byte[]>> GetAllFromHashSet(string hashSet)
        {
            if (hashSet == null)
                throw new ArgumentNullException(StringTable.Get(9362));
            if (hashSet == string.Empty)
                throw new ArgumentException(Resources.ArgumentExceptionEmptyKey, StringTable.Get(9362));
            return this.dataStore.GetAllFromHashSet(hashSet);
        }

        public bool HashFieldExists(string hashSetIdentifier, string hashFieldIdentifier)
        {
            if (hashSetIdentifier == null)
                throw new ArgumentNullException(StringTable.Get(9388));
            if (hashSetIdentifier == string.Empty)
                throw new ArgumentException(Resources.ArgumentExceptionEmptyKey, StringTable.Get(9388));
            if (hashFieldIdentifier == null)
                throw new ArgumentNullException(StringTable.Get(9423));
            if (hashFieldIdentifier == string.Empty)
                throw new ArgumentException(Resources.ArgumentExceptionEmptyKey, StringTable.Get(9423));
            return this.dataStore.HashFieldExists(hashSetIdentifier, hashFieldIdentifier);
        }

        /// <summary>
        /// The member value is checked like a key, so an empty string cannot be tested for
        /// membership through this method.
        /// </summary>
        public bool SetContains(string setIdentifier, string value)
        {
            if (setIdentifier == null)
                throw new ArgumentNullException(StringTable.Get(9462));
            if (setIdentifier == string.Empty)
                throw new ArgumentException(Resources.ArgumentExceptionEmptyKey, StringTable.Get(9462));
            if (value == null)
                throw new ArgumentNullException(StringTable.Get(9489));
            if (value == string.Empty)
                throw new ArgumentException(Resources.ArgumentExceptionEmptyKey, StringTable.Get(9489));
            return this.dataStore.SetContains(setIdentifier, value);
        }

        /// <summary>
        /// Forwards to the store's Save; this class holds nothing of its own to write.
        /// </summary>
        public void Save()
        {
            this.dataStore.Save();
        }

        /// <summary>
        /// Returns the store's delete result directly, unlike Remove(pair), which compares the
        /// value first.
        /// </summary>
        public bool Remove(string key)
        {
            if (key == null)
                throw new ArgumentNullException(StringTable.Get(9170));
            if (key == string.Empty)
                throw new ArgumentException(Resources.ArgumentExceptionEmptyKey, StringTable.Get(9170));
            return this.dataStore.Delete(key);
        }

        /// <summary>
        /// Forwards key and value without the null and empty checks that Add and TryGetValue make.
        /// The setter writes through SetAsync, like Add.
        /// </summary>
        public string this[string key]
        {
            get
            {
                return this.dataStore.Get(key);
            }
            set
            {
                this.dataStore.SetAsync(key, value);
            }
        }
    }
}
