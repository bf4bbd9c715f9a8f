/*
 * Ordered list of scheduler tasks that is also its own forward cursor: MoveNext steps through the
 * list, Current reads the task at the cursor, and Reset rewinds it. The scheduler walks each queue
 * one task per call across many ProcessTask calls and relies on the cursor staying put in between.
 * Remove shifts the cursor back when needed, so the task after the removed one is not skipped.
 * Every member locks on one private object.
 */
using Torverex.Devices.Rdm.Logic.Scheduler.Tasks;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Torverex.Devices.Rdm.Logic.Scheduler
{
    internal sealed class RdmSchedulerQueue : ICollection<RdmSchedulerTaskBase>, IEnumerator<RdmSchedulerTaskBase>
    {
        /// <summary>
        /// Initial list capacity only; Add places no limit on the count.
        /// </summary>
        private const int Capacity = 256;

        /// <summary>
        /// Index of Current: -1 before the first MoveNext, and left on the last index once the list
        /// is exhausted.
        /// </summary>
        private int _currentPosition;
        private readonly List<RdmSchedulerTaskBase> _tasks = new List<RdmSchedulerTaskBase>(Capacity);
        private readonly object _tasksLock = new object();

        public RdmSchedulerQueue()
        {
            Reset();
        }

        #region Interface IEnumerator<RdmSchedulerTaskBase>

        /// <summary>
        /// Does nothing, so a foreach that disposes the enumerator does not rewind the cursor.
        /// </summary>
        public void Dispose()
        {
        }

        public RdmSchedulerTaskBase Current
        {
            get
            {
                try
                {
                    lock (_tasksLock)
                    {
                        // Throws InvalidOperationException when the cursor is -1 or the list has
                        // shrunk below it.
                        return _tasks[_currentPosition];
                    }
                }
                catch (ArgumentOutOfRangeException)
                {
                    throw new InvalidOperationException("The requested operation cannot be performed.");
                }
            }
        }

        #endregion Interface IEnumerator<RdmSchedulerTaskBase>

        #region Interface ICollection<RdmSchedulerTaskBase>

        public int Count
        {
            get
            {
                lock (_tasksLock)
                {
                    return _tasks.Count;
                }
            }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool IsEmpty
        {
            get { return Count == 0; }
        }

        object IEnumerator.Current
        {
            get { return Current; }
        }

        public bool MoveNext()
        {
            lock (_tasksLock)
            {
                // Advances only when a next element exists, so a failed MoveNext leaves the cursor
                // on the last task.
                var pos = _currentPosition + 1;

                if (pos < _tasks.Count)
                {
                    _currentPosition = pos;
                    return true;
                }
            }

            return false;
        }

        public void Reset()
        {
            lock (_tasksLock)
            {
                _currentPosition = -1;
            }
        }

        #endregion Interface ICollection<RdmSchedulerTaskBase>

        #region Interface IEnumerable<RdmSchedulerTaskBase>

        public IEnumerator<RdmSchedulerTaskBase> GetEnumerator()
        {
            // Returns this queue itself, so a foreach over it moves the same cursor the scheduler
            // uses, and does not start at the top unless Reset was called first.
            return this;
        }

        #endregion Interface IEnumerable<RdmSchedulerTaskBase>

        #region Interface ICollection<RdmSchedulerTaskBase>

        public void Add(RdmSchedulerTaskBase task)
        {
            if (task == null)
            {
                throw new ArgumentNullException("task");
            }

            lock (_tasksLock)
            {
                _tasks.Add(task);
            }
        }

        public void AddRange(IEnumerable<RdmSchedulerTaskBase> tasks)
        {
            if (tasks == null)
            {
                throw new ArgumentNullException("tasks");
            }

            lock (_tasksLock)
            {
                foreach (RdmSchedulerTaskBase t in tasks)
                {
                    // Add takes the same lock again on this thread; a null element throws partway
                    // through and keeps the tasks added before it.
                    Add(t);
                }
            }
        }

        public void Clear()
        {
            lock (_tasksLock)
            {
                Reset();
                _tasks.Clear();
            }
        }

        public bool Contains(RdmSchedulerTaskBase item)
        {
            lock (_tasksLock)
            {
                return _tasks.Contains(item);
            }
        }

        public void CopyTo(RdmSchedulerTaskBase[] array, int arrayIndex)
        {
            lock (_tasksLock)
            {
                _tasks.CopyTo(array, arrayIndex);
            }
        }

        public bool Remove(RdmSchedulerTaskBase item)
        {
            lock (_tasksLock)
            {
                var index = _tasks.IndexOf(item);

                if (index < 0)
                {
                    return false;
                }

                // Moves the cursor back when the removed task is at or before it: with [A, B, C]
                // and the cursor on B, removing B sets the cursor to A's index, so the next
                // MoveNext yields C.
                if (index <= _currentPosition)
                {
                    _currentPosition--;
                }

                _tasks.RemoveAt(index);
                return true;
            }
        }

        #endregion Interface ICollection<RdmSchedulerTaskBase>

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
