/*
 * Keeps RDM scheduler tasks in one queue per priority and hands them out one at a time through
 * ProcessTask, which a caller invokes repeatedly. Instant tasks are served first and are removed
 * once taken. After them, each priority queue is walked in turn, but only in rounds whose number
 * is a multiple of that priority's numeric value. Periodic tasks stay queued and come back in
 * later rounds. When the last priority queue has been walked, the round counter advances,
 * SchedulerRoundCompleted is raised and ProcessTask returns false. Scheduling, removal and
 * priority changes all share one lock with ProcessTask and keep a task-to-queue lookup in step
 * with the queues.
 */
using Torverex.Devices.Rdm.Logic.Scheduler.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Torverex.Devices.Rdm.Logic.Scheduler
{
    internal sealed class RdmScheduler
    {
        /// <summary>
        /// Guards the round and priority cursor, CurrentTask and the lookup dictionary; the
        /// scheduler calls the queue methods, which take their own locks, while holding this one.
        /// </summary>
        private readonly object _queueLock = new object();

        /// <summary>
        /// Round number, kept between 1 and _maxRounds and used as the dividend in the due-priority
        /// test.
        /// </summary>
        private ushort _currentRound;
        /// <summary>
        /// Priority queue currently being walked; advanced by DecrementPriority, which raises its
        /// numeric value.
        /// </summary>
        private RdmSchedulerPriority _currentPriority;

        /// <summary>
        /// Maps each scheduled task to the queue that holds it, so duplicates are refused and
        /// removal needs no scan; keys match through the tasks' Id-based Equals and GetHashCode.
        /// </summary>
        private readonly Dictionary<RdmSchedulerTaskBase, RdmSchedulerQueue> _tasksLookupDictionary =
            new Dictionary<RdmSchedulerTaskBase, RdmSchedulerQueue>();

        private readonly Dictionary<RdmSchedulerPriority, RdmSchedulerQueue> _schedulerQueuesDictionary =
            new Dictionary<RdmSchedulerPriority, RdmSchedulerQueue>();

        /// <summary>
        /// Number of priority values minus one; with N values the rounds run 1 to N-1 and then wrap
        /// back to 1.
        /// </summary>
        private readonly int _maxRounds = System.Enum.GetValues(typeof (RdmSchedulerPriority)).Length - 1;

        public RdmScheduler()
        {
            // One queue for every priority value, so the dictionary indexer below can never miss.
            foreach (RdmSchedulerPriority priority in System.Enum.GetValues(typeof (RdmSchedulerPriority)))
            {
                _schedulerQueuesDictionary[priority] = new RdmSchedulerQueue();
            }

            Reset();
        }

        public RdmSchedulerTaskBase CurrentTask { get; private set; }

        public int TaskCount
        {
            // Sums the per-queue counts without the scheduler lock; each Count takes only its own
            // queue's lock, so the total can be stale while other threads schedule.
            get { return _schedulerQueuesDictionary.Values.Sum(x => x.Count); }
        }

        public bool IsEmpty
        {
            get { return TaskCount == 0; }
        }

        public bool HasInstantTasks
        {
            get { return !_schedulerQueuesDictionary[RdmSchedulerPriority.InstantOnce].IsEmpty; }
        }

        /// <summary>
        /// Raised from ProcessTask while the scheduler lock is still held, carrying the number of
        /// the round that just finished.
        /// </summary>
        public event EventHandler<ushort> SchedulerRoundCompleted;

        public void Clear()
        {
            lock (_queueLock)
            {
                // Restarts at round 1 and the first priority; the queues' own cursors are reset by
                // their Clear calls below.
                Reset();

                _tasksLookupDictionary.Clear();

                foreach (RdmSchedulerQueue queue in _schedulerQueuesDictionary.Values)
                {
                    queue.Clear();
                }
            }
        }

        /// <summary>
        ///     Determines wether a task has been processed.
        /// </summary>
        /// <returns>
        ///     Returns <c>true</c> if a task has been processed. Otherwise it returns <c>false</c>.
        /// </returns>
        /// <remarks>
        ///     <para>
        ///         This method returns <c>false</c> if a scheduling round is complete. Hence it is useful see when all
        ///         tasks are processed to there.
        ///     </para>
        /// </remarks>
        public bool ProcessTask()
        {
            // Read before taking the lock, so an empty scheduler returns false without raising the
            // round event.
            if (IsEmpty)
            {
                return false;
            }

            // Monitor is used by hand instead of lock so the lock can be released before each
            // recursive retry and before the chosen task runs.
            Monitor.Enter(_queueLock);
            try
            {
            CurrentTask = null;

            // Instant tasks come first on every call, ahead of any periodic queue.
            RdmSchedulerQueue instantQueue = _schedulerQueuesDictionary[RdmSchedulerPriority.InstantOnce];
            if (instantQueue.MoveNext())
            {
                CurrentTask = instantQueue.Current;

                // The task leaves the queues before it runs, so a failing Run is never repeated;
                // RemoveTask re-enters the same lock, which Monitor allows on one thread.
                if (CurrentTask != null && CurrentTask.CanExecute)
                {
                    //Current task is removed from scheduling queues regardless of run result.
                    RemoveTask(CurrentTask);
                }
                else
                {
                    // A null or not-yet-executable instant task stays queued, and the cursor has
                    // already moved past it, so the retry looks at the next one; it is
                    // reconsidered after the queue is reset.
                    Monitor.Exit(_queueLock);
                    return ProcessTask();
                }
            }
            else
            {
                // Rewinds the instant queue so the next call scans it again from the start and
                // picks up instant tasks that were skipped or added since.
                instantQueue.Reset();

                RdmSchedulerQueue queue;

                // A priority is due only in rounds divisible by its numeric value; a value of 3
                // would be served in rounds 3, 6 and so on, up to _maxRounds.
                if (_currentRound%(ushort) _currentPriority == 0)
                {
                    queue = _schedulerQueuesDictionary[_currentPriority];

                    if (queue.MoveNext())
                    {
                        CurrentTask = queue.Current;

                        // Periodic tasks are not removed; one that cannot execute is passed over
                        // this round, since the cursor has already moved past it.
                        if (CurrentTask != null && !CurrentTask.CanExecute)
                        {
                            Monitor.Exit(_queueLock);
                            return ProcessTask();
                        }
                    }
                    else
                    {
                        // This queue is done for the round; its cursor is rewound and the walk
                        // moves on to the next priority.
                        queue.Reset();
                        if (DecrementPriority(ref _currentPriority))
                        {
                            OnSchedulerRoundCompleted(_currentRound);

                            // Advances the round and wraps it: with _maxRounds 5, round 5 becomes
                            // 6, which is over the limit, so it restarts at 1.
                            var round = (ushort) (_currentRound + 1);
                            _currentRound = round;
                            if (round > _maxRounds)
                            {
                                _currentRound = 1;
                            }

                            Monitor.Exit(_queueLock);
                            // False marks the end of a round, as the remarks on ProcessTask
                            // describe.
                            return false;
                        }

                        Monitor.Exit(_queueLock);
                        return ProcessTask();
                    }
                }
                else
                {
                    // The priority is not due this round, so its whole queue is skipped without
                    // touching its cursor.
                    if (DecrementPriority(ref _currentPriority))
                    {
                        OnSchedulerRoundCompleted(_currentRound);

                        var round = (ushort) (_currentRound + 1);
                        _currentRound = round;
                        if (round > _maxRounds)
                        {
                            _currentRound = 1;
                        }

                        Monitor.Exit(_queueLock);
                        return false;
                    }

                    Monitor.Exit(_queueLock);
                    return ProcessTask();
                }
            }
            }
            catch
            {
                // The lock may already have been released before a recursive call threw, and Exit
                // would fail on a lock this thread no longer holds.
                if (Monitor.IsEntered(_queueLock))
                {
                    Monitor.Exit(_queueLock);
                }

                throw;
            }

            // CurrentTask is copied before the lock is released, so a concurrent call cannot
            // change which task runs; Run happens outside the lock, so a slow send does not block
            // scheduling.
            RdmSchedulerTaskBase task = CurrentTask;
            Monitor.Exit(_queueLock);
            return task != null && task.Run();
        }

        /// <summary>
        /// Returns true only when the task was both in the lookup and in its queue; the queue keeps
        /// its cursor in line with the removal.
        /// </summary>
        public bool RemoveTask(RdmSchedulerTaskBase task)
        {
            if (task == null)
            {
                throw new ArgumentNullException("task");
            }

            lock (_queueLock)
            {
                RdmSchedulerQueue queue;
                if (_tasksLookupDictionary.TryGetValue(task, out queue))
                {
                    if (_tasksLookupDictionary.Remove(task))
                    {
                        return queue.Remove(task);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Each task is removed under its own lock, so the batch is not atomic.
        /// </summary>
        public void RemoveTasks(IEnumerable<RdmSchedulerTaskBase> tasks)
        {
            foreach (RdmSchedulerTaskBase t in tasks)
            {
                RemoveTask(t);
            }
        }

        /// <summary>
        /// The task is appended to the end of its queue, so one added to a queue that is mid-walk
        /// is still reached in the same pass.
        /// </summary>
        public void ScheduleTask(RdmSchedulerTaskBase task, RdmSchedulerPriority priority)
        {
            if (task == null)
            {
                throw new ArgumentNullException("task");
            }

            lock (_queueLock)
            {
                if (_tasksLookupDictionary.ContainsKey(task))
                {
                    throw new ArgumentException("The task is already scheduled.", "task");
                }

                RdmSchedulerQueue queue = _schedulerQueuesDictionary[priority];

                _tasksLookupDictionary.Add(task, queue);
                queue.Add(task);
            }
        }

        /// <summary>
        /// A duplicate stops the loop with an exception and leaves the tasks before it scheduled.
        /// </summary>
        public void ScheduleTasks(IEnumerable<RdmSchedulerTaskBase> tasks, RdmSchedulerPriority priority)
        {
            foreach (RdmSchedulerTaskBase t in tasks)
            {
                ScheduleTask(t, priority);
            }
        }

        public void UpdatePriority(RdmSchedulerTaskBase task, RdmSchedulerPriority priority)
        {
            lock (_queueLock)
            {
                RdmSchedulerQueue oldQueue;
                if (_tasksLookupDictionary.TryGetValue(task, out oldQueue))
                {
                    // Reverse lookup of the old queue's priority; if it equals the requested one,
                    // nothing changes and the task keeps its place.
                    if (_schedulerQueuesDictionary.First(kvp => oldQueue.Equals(kvp.Value)).Key != priority)
                    {
                        // A moved task goes to the end of its new queue.
                        if (_tasksLookupDictionary.Remove(task) && oldQueue.Remove(task))
                        {
                            RdmSchedulerQueue newQueue = _schedulerQueuesDictionary[priority];

                            _tasksLookupDictionary.Add(task, newQueue);
                            newQueue.Add(task);
                        }
                        else
                        {
                            throw new InvalidOperationException(
                                "The priority update operation cannot be performed.");
                        }
                    }
                }
                else
                {
                    throw new ArgumentException(
                        "Could not change task priority. The task is currently not scheduled.");
                }
            }
        }

        public bool Contains(RdmSchedulerTaskBase task)
        {
            lock (_queueLock)
            {
                return _tasksLookupDictionary.ContainsKey(task);
            }
        }

        /// <summary>
        /// Raises the priority's numeric value by one; past 5 it wraps to EveryRound and returns
        /// true to mark that every queue has been walked.
        /// </summary>
        private static bool DecrementPriority(ref RdmSchedulerPriority prio)
        {
            if ((int) ++prio > 5)
            {
                prio = RdmSchedulerPriority.EveryRound;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Leaves the queue contents and the queues' cursors untouched.
        /// </summary>
        private void Reset()
        {
            CurrentTask = null;
            _currentRound = 1;
            _currentPriority = RdmSchedulerPriority.EveryRound;
        }

        private void OnSchedulerRoundCompleted(ushort round)
        {
            // Copied to a local so a handler removed on another thread between the check and the
            // call does not cause a null call.
            EventHandler<ushort> handler = SchedulerRoundCompleted;
            if (handler != null)
            {
                handler(this, round);
            }
        }
    }
}
