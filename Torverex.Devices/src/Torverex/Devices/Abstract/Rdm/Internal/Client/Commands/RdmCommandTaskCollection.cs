/*
 * A lock-guarded list of command tasks that is also its own enumerator, so it has one shared
 * cursor, m_CurrentIndex, where -1 means before the first item. MoveNext advances that cursor, and
 * Reset, Clear and Dispose rewind it. GetEnumerator returns this instance, so every foreach and
 * every caller of MoveNext moves the same cursor. Remove shifts the cursor so that a walk already
 * in progress neither skips nor repeats the item that followed a deleted one.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Torverex.Devices.Abstract.Rdm.Internal.Client.Commands
{
    internal sealed class RdmCommandTaskCollection : IEnumerator<RdmCommandTask>, IDisposable, IEnumerator, ICollection<RdmCommandTask>, IEnumerable<RdmCommandTask>, IEnumerable
    {
        private readonly List<RdmCommandTask> m_List;

        /// <summary>
        /// Guards both m_List and m_CurrentIndex; each member that reads or changes either of them
        /// takes this lock for that access.
        /// </summary>
        private readonly object SyncRoot = new object();

        private int m_CurrentIndex;

        public bool IsEmpty => Count == 0;

        public int Count
        {
            get
            {
                lock (SyncRoot)
                {
                    return m_List.Count;
                }
            }
        }

        public IReadOnlyList<RdmCommandTask> Values
        {
            get
            {
                lock (SyncRoot)
                {
                    // Returns a snapshot copy, so callers can iterate it while tasks are added or
                    // removed.
                    return new List<RdmCommandTask>(m_List);
                }
            }
        }

        public bool IsReadOnly => false;

        public RdmCommandTaskCollection(int capacity = 256)
        {
            m_List = new List<RdmCommandTask>(capacity);
            // Starts the cursor at -1 so that the first MoveNext lands on index 0.
            Reset();
        }

        public IEnumerator<RdmCommandTask> GetEnumerator()
        {
            return this;
        }

        public void Add(RdmCommandTask task)
        {
            lock (SyncRoot)
            {
                m_List.Add(task);
            }
        }

        public void Clear()
        {
            lock (SyncRoot)
            {
                Reset();
                m_List.Clear();
            }
        }

        public bool Contains(RdmCommandTask item)
        {
            lock (SyncRoot)
            {
                return m_List.Contains(item);
            }
        }

        public void CopyTo(RdmCommandTask[] array, int arrayIndex)
        {
            lock (SyncRoot)
            {
                m_List.CopyTo(array, arrayIndex);
            }
        }

        public bool Remove(RdmCommandTask item)
        {
            lock (SyncRoot)
            {
                int num = m_List.IndexOf(item);
                if (num < 0)
                {
                    return false;
                }
                // Example: with the list A, B, C and the cursor on B (1), removing A (0) moves the
                // cursor to 0, which is B after the shift, so the next MoveNext yields C. Removing
                // B itself also moves it to 0 (A), and MoveNext again yields C.
                if (num <= m_CurrentIndex)
                {
                    m_CurrentIndex--;
                    if (m_CurrentIndex < 0)
                    {
                        m_CurrentIndex = -1;
                    }
                }
                m_List.RemoveAt(num);
                return true;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            // foreach calls Dispose when it finishes, so enumerating this collection with foreach
            // leaves the shared cursor rewound to -1.
            Reset();
        }

        public RdmCommandTask Current
        {
            get
            {
                lock (SyncRoot)
                {
                    // Valid only after MoveNext has returned true; at -1 the list indexer throws.
                    return m_List[m_CurrentIndex];
                }
            }
        }

        object IEnumerator.Current => Current;

        public bool MoveNext()
        {
            lock (SyncRoot)
            {
                int num = m_CurrentIndex + 1;
                if (num < m_List.Count)
                {
                    m_CurrentIndex = num;
                    return true;
                }
            }
            return false;
        }

        public void Reset()
        {
            lock (SyncRoot)
            {
                m_CurrentIndex = -1;
            }
        }

        public void Add(IEnumerable<RdmCommandTask> tasks)
        {
            lock (SyncRoot)
            {
                m_List.AddRange(tasks);
            }
        }

        public void Remove(IEnumerable<RdmCommandTask> tasks)
        {
            // Each item is removed under its own lock acquisition, so other threads can interleave
            // between removals; items not in the list are ignored.
            foreach (RdmCommandTask task in tasks)
            {
                Remove(task);
            }
        }
    }
}
