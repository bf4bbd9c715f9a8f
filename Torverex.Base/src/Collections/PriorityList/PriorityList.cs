/*
 * Keeps values in a SortedList keyed by key-and-priority pairs, ordered by PriorityComparer, with
 * methods that touch the list taking a shared lock. Add stores a value only if no stored key has
 * the same Key hash. Lookups run through the comparer or by position, where position follows
 * ascending priority hash.
 */
using System.Collections.Generic;

namespace Torverex.Base.Collections.PriorityList
{
    public class PriorityComparer<TKey, TPriority> : IComparer<PriorityKey<TKey, TPriority>>
    {
        public PriorityComparer()
        {
        }

        /// <summary>
        /// Keys whose Key hash codes match compare as equal whatever their priorities, so
        /// SortedList sees them as one entry. Otherwise the order is by priority hash, ascending;
        /// int priorities 2 and 5 give -1, since an int hashes to its own value.
        /// </summary>
        public int Compare(PriorityKey<TKey, TPriority> x, PriorityKey<TKey, TPriority> y)
        {
            // Hash codes are compared directly.
            if (x.Key.GetHashCode() == y.Key.GetHashCode()) // Check Key
            {
                return 0;
            }

            var tempRes = x.Priority.GetHashCode().CompareTo(y.Priority.GetHashCode());

            if (tempRes == 0)
            {
                // The priority hashes are equal here and the Key hashes differ, so the two summed
                // hashes differ too, and different keys do not come out equal at this step.
                return x.GetHashCode().CompareTo(y.GetHashCode());
            }
            else
            {
                return tempRes;
            }
        }
    }

    public class PriorityList<TKey, TPriority, TValue>
    {
        /// <summary>
        /// Sorted by the comparer, so the index-based getters return entries in ascending priority
        /// hash order.
        /// </summary>
        private readonly SortedList<PriorityKey<TKey, TPriority>, TValue> _priorityList;
        /// <summary>
        /// Lock object taken by every method here except Count.
        /// </summary>
        private readonly object _syncAccess;

        public PriorityList()
        {
            _syncAccess = new object();
            _priorityList = new SortedList<PriorityKey<TKey, TPriority>, TValue>(
                new PriorityComparer<TKey, TPriority>()
                );
        }

        public int Count
        {
            get { return _priorityList.Count; }
        }

        /// <summary>
        /// Drops the add silently when a stored key has the same Key hash, even with another
        /// priority. The comparer treats such keys as equal, so SortedList.Add would otherwise
        /// throw ArgumentException.
        /// </summary>
        public void Add(TPriority priority, TKey key, TValue value)
        {
            lock (_syncAccess)
            {
                var tmpKey = new PriorityKey<TKey, TPriority>(key, priority);
                if (!HasKeyHash(key))
                {
                    _priorityList.Add(tmpKey, value);
                }
            }
        }

        /// <summary>
        /// Scans every key in turn, because the list is sorted by priority hash and a binary search
        /// cannot find a Key hash. Called only inside Add's lock.
        /// </summary>
        private bool HasKeyHash(TKey key)
        {
            int hash = key.GetHashCode();
            foreach (var existing in _priorityList.Keys)
            {
                if (existing.Key.GetHashCode() == hash)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The lookup goes through the comparer: the Key hash decides the match and the priority
        /// steers the binary search. ContainsKey finds keys the same way.
        /// </summary>
        public bool Remove(PriorityKey<TKey, TPriority> key)
        {
            lock (_syncAccess)
            {
                return _priorityList.Remove(key);
            }
        }

        public bool ContainsKey(PriorityKey<TKey, TPriority> key)
        {
            lock (_syncAccess)
            {
                return _priorityList.ContainsKey(key);
            }
        }

        public bool ContainsValue(TValue value)
        {
            lock (_syncAccess)
            {
                return _priorityList.ContainsValue(value);
            }
        }

        /// <summary>
        /// Returns default(TValue) for an index at or past Count rather than throwing; a negative
        /// index reaches Values and throws ArgumentOutOfRangeException.
        /// </summary>
        public TValue GetValueAt(int index)
        {
            lock (_syncAccess)
            {
                if (index < _priorityList.Count)
                {
                    return _priorityList.Values[index];
                }
                else
                {
                    return default(TValue);
                }
            }
        }

        /// <summary>
        /// Uses the same index rule as GetValueAt, returning null past the end.
        /// </summary>
        public PriorityKey<TKey, TPriority> GetKeyAt(int index)
        {
            lock (_syncAccess)
            {
                if (index < _priorityList.Count)
                {
                    return _priorityList.Keys[index];
                }
                else
                {
                    return null;
                }
            }
        }

        public void Clear()
        {
            lock (_syncAccess)
            {
                _priorityList.Clear();
            }
        }
    }

    /// <summary>
    /// Immutable pair with no Equals override; the comparer above hashes both parts.
    /// </summary>
    public class PriorityKey<TKey, TPriority>
    {
        private readonly TPriority _priority;
        private readonly TKey _key;

        public PriorityKey(TKey key, TPriority priority)
        {
            _key = key;
            _priority = priority;
        }

        public TPriority Priority
        {
            get { return _priority; }
        }

        public TKey Key
        {
            get { return _key; }
        }

        public override int GetHashCode()
        {
            // Adds the two hashes together; a key hash of 7 and a priority hash of 3 give 10,
            // which the comparer uses to break priority ties.
            return _key.GetHashCode() + _priority.GetHashCode();
        }
    }
}
