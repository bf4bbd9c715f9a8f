/*
 * Walks all keys of a data store with cursor-based SCAN calls, asking for 100 keys at a time, and
 * hands out each key once as an entry whose value is loaded lazily. MoveNext first drains the
 * batch it already holds. Only then does it ask GetRange for the next one, looping past empty
 * batches until the returned cursor comes back to 0. Keys already handed out are remembered in a
 * set, because a scan can report the same key more than once, and duplicates are skipped. Reset
 * clears the cursor, batch and seen keys so the walk starts over.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Torverex.Contracts.Internal.KeyValueStore;

namespace Torverex.Sympholight.RedisKeyValueStore
{
    internal sealed class RedisDataStoreEnumerator : IEnumerator<IKeyValueStoreEntry<string>>
    {
        #region constants

        /// <summary>
        /// Passed to GetRange as the SCAN COUNT hint, not as an exact batch size.
        /// </summary>
        private const int ScanChunkSize = 100;

        #endregion constants

        #region fields

        private readonly IDataStore _dataStore;

        /// <summary>
        /// Becomes true once the first SCAN has been sent; together with a cursor of 0 it marks a
        /// finished scan, since the first SCAN also starts at cursor 0.
        /// </summary>
        private bool _firstCall;
        private ulong _cursor;

        /// <summary>
        /// Grows by one string per distinct key returned, so memory use follows the number of keys
        /// scanned.
        /// </summary>
        private readonly HashSet<string> _enumeratedSet = new HashSet<string>();

        private IEnumerator<IKeyValueStoreEntry<string>> _currentResultIterator;
        private IEnumerable<IKeyValueStoreEntry<string>> _currentResultEnumerable;

        #endregion fields

        #region constructor

        public RedisDataStoreEnumerator(IDataStore dataStore)
        {
            if (dataStore == null)
            {
                throw new ArgumentNullException("dataStore");
            }

            _dataStore = dataStore;
        }

        /// <summary>
        /// Gets the current value of the iterator.
        /// </summary>
        public IKeyValueStoreEntry<string> Current
        {
            get
            {
                // With no active batch iterator, an entry with an empty key and a null value is
                // returned instead of null.
                return (_currentResultIterator != null ? _currentResultIterator.Current : null) ?? new RedisKeyValueStoreEntry<string>(string.Empty, null);
            }
        }

        object IEnumerator.Current
        {
            get
            {
                return Current;
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Intentionally left empty.
        }

        /// <inheritdoc />
        public bool MoveNext()
        {
            // The current batch is continued first; when it is used up, control falls through to
            // fetch a new one.
            if (_currentResultEnumerable != null)
            {
                bool hasNext = GetNextResultFromCurrentBatchEnumerator();

                if (hasNext == false)
                {
                    _currentResultEnumerable = null;
                }
                else
                {
                    return true;
                }
            }

            bool hasNextResult;

            // Trace: the first call sees _firstCall false and cursor 0, scans from 0 and gets,
            // say, cursor 17. When that batch runs out, a scan from 17 may return 0 with the last
            // keys. Once those run out, the check below sees _firstCall true and cursor 0 and ends
            // the walk.
            do
            {
                if (_firstCall == true && _cursor == 0)
                {
                    return false;
                }

                _firstCall = true;

                _cursor = _dataStore.GetRange(_cursor, ScanChunkSize, out _currentResultEnumerable);

                hasNextResult = GetNextResultFromCurrentBatchEnumerator();
            }
            while (hasNextResult == false && _cursor != 0);

            return hasNextResult;
        }

        private bool GetNextResultFromCurrentBatchEnumerator()
        {
            // Each new batch gets a fresh enumerator; it is set back to null when exhausted so the
            // next batch obtains its own.
            if (_currentResultIterator == null)
            {
                _currentResultIterator = _currentResultEnumerable.GetEnumerator();
            }

            if (!_currentResultIterator.MoveNext())
            {
                _currentResultIterator = null;
                return false;
            }

            // perform dupe check
            if (_enumeratedSet.Contains(_currentResultIterator.Current.Key))
            {
                // Recursing into MoveNext advances past the duplicate to the next unseen key,
                // possibly fetching further batches; each consecutive duplicate adds one level of
                // call depth.
                return MoveNext();
            }

            _enumeratedSet.Add(_currentResultIterator.Current.Key);

            return true;
        }

        /// <summary>
        /// Sets the iterator to its initial position, which is before the first element in the collection.
        /// </summary>
        public void Reset()
        {
            // Forgetting every seen key lets a new walk return all keys again.
            _enumeratedSet.Clear();
            _cursor = 0;
            _firstCall = false;
            _currentResultIterator = null;
            _currentResultEnumerable = null;
        }

        #endregion constructor
    }
}
