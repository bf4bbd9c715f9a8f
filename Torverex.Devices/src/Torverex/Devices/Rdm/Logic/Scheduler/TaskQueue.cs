using Torverex.Devices.Rdm.Logic.Scheduler;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torverex.Devices.Rdm.Logic.Scheduler
{
    /// <summary>
    /// Stellt eine Warteschlange zur Verfügung, um Tasks des <see cref="TaskScheduler"/> in unterschiedlichem Umfang zu speichern und bereitzustellen.
    /// </summary>
    internal sealed class TaskQueue
    {
        /// <summary>
        /// A single lock guards both dictionaries so that the task-to-list map and the per-priority
        /// lists always change together.
        /// </summary>
        private readonly object threadLock = new object();
        /// <summary>
        /// Maps each queued task to the priority list holding it. A task is in this map exactly
        /// when it sits in one list, so duplicate checks and lookups need no list scan.
        /// </summary>
        private readonly Dictionary<ITask, TaskPriorityQueue> queueCache = new Dictionary<ITask, TaskPriorityQueue>();
        /// <summary>
        /// Holds one list per defined priority, all created in the constructor, so indexing by any
        /// defined priority value always finds a list.
        /// </summary>
        private readonly Dictionary<RdmSchedulerPriority, TaskPriorityQueue> priorityQueues = new Dictionary<RdmSchedulerPriority, TaskPriorityQueue>();
        /// <summary>
        /// Highest position in the priority enum, for example 4 when five values are defined.
        /// </summary>
        private readonly int lastPriorityId = System.Enum.GetValues(typeof(RdmSchedulerPriority)).Length - 1;
    
        private ushort currentRdmIdentifierLimit;
        private RdmSchedulerPriority currentRdmMessageLimit;
        private ITask currentTask;

        /// <summary>
        /// Initialisiert den Aufbau einer neuen <see cref="TaskQueue"/>-Instanz.
        /// </summary>
        public TaskQueue()
        {
            // Every defined priority gets its list before first use, because Add and Restore index
            // this dictionary without checking.
            foreach(RdmSchedulerPriority priorityId in System.Enum.GetValues(typeof(RdmSchedulerPriority)))
            {
                this.priorityQueues[priorityId] = new TaskPriorityQueue();
            }

            // Starts in the same state that Clear leaves behind.
            this.Reset();
        }

        /// <summary>
        /// Ruft den einzelnen im Umlaufprozess befindlichen Task ohne chronisch verzögerte Ausführung ab.
        /// </summary>
        public ITask CurrentTask
        {
            get
            {
                return this.currentTask;
            }
            private set
            {
                this.currentTask = value;
            }
        }

        /// <summary>
        /// Ruft einen Wert ab, der die aktuelle Anzahl an in der Warteschlange enthaltenen Tasks repräsentiert.
        /// </summary>
        public int Count
        {
            get
            {
                // Each list takes its own lock while being counted, so the sum is built outside
                // the queue lock and is not an atomic snapshot.
                return this.priorityQueues.Values.Sum(priorityQueue => priorityQueue.Count);
            }
        }

        /// <summary>
        /// Ruft einen Wert ab, der anzeigt, ob die Warteschlange aktuell leere ist.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return this.Count == 0;
            }
        }

        /// <summary>
        /// Ruft einen Wert ab, der anzeigt, ob die Queue für Nachrichten geeignet ist, welche die Wartezeit ignorieren sollen.
        /// </summary>
        public bool IsReady
        {
            get 
            {
                // True only when the InstantOnce list holds at least one task. Tasks at other
                // priorities do not count here.
                return !this.priorityQueues[RdmSchedulerPriority.InstantOnce].IsEmpty;
            }
        }

        /// <summary>
        /// Tritt auf, sobald ein beliebiger Task aufgrund von abgeschlossenem chronischen Wartevorgangs erneut einsortiert wurde und nun für den Umlaufprozess bereitsteht.
        /// </summary>
        public event EventHandler<ushort> TaskPending;

        /// <summary>
        /// Setzt den Zustand der Warteschlange zurück.
        /// </summary>
        private void Reset()
        {
            this.CurrentTask = null;
            // The identifier limit starts at 1 and the message limit starts at the first round
            // priority.
            this.currentRdmIdentifierLimit = 1;
            this.currentRdmMessageLimit = RdmSchedulerPriority.EveryRound;
        }

        /// <summary>
        /// Leert die Warteschlange auf.
        /// </summary>
        public void Clear()
        {
            lock (this.threadLock)
            {
                // Reset runs inside the lock so no caller sees emptied lists together with an old
                // current task.
                this.Reset();

                // The map is cleared along with the lists, so a later Add of the same task does
                // not throw as a duplicate.
                this.queueCache.Clear();
                foreach (var priorityQueue in this.priorityQueues.Values)
                {
                    priorityQueue.Clear();
                }
            }
        }

        /// <summary>
        /// Entfernt das angegebene <see cref="ITask"/>-Objekt aus der Warteschlange.
        /// </summary>
        /// <param name="task">Das zu entfernende <see cref="ITask"/>-Objekt.</param>
        /// <returns>Das Ergebnis der Entfernungsanfrage.</returns>
        /// <exception cref="ArgumentNullException">Das Argument <paramref name="task"/> ist null.</exception>
        public bool Remove(ITask task)
        {
            // A null task is rejected before locking, because the dictionary would otherwise throw
            // on a null key.
            if (task == null) 
            {
                throw new ArgumentNullException("task");
            }

            lock (this.threadLock)
            {
                TaskPriorityQueue fromQueue;
                // The map entry is dropped first and the list entry second. The method returns
                // false when the task was never queued.
                if (this.queueCache.TryGetValue(task, out fromQueue) &&
                    this.queueCache.Remove(task))
                {
                    return fromQueue.Remove(task);
                }
            }

            return false;
        }

        /// <summary>
        /// Entfernt die angegebenen Tasks aus der Warteschlange.
        /// </summary>
        /// <param name="tasks">Die zu entfernenden Tasks.</param>
        public void Remove(IEnumerable<ITask> tasks)
        {
            // Each removal takes the lock on its own. Unknown tasks are skipped, and a null
            // element throws midway with earlier removals kept.
            foreach (var task in tasks)
            {
                this.Remove(task);
            }
        }

        /// <summary>
        /// Fügt das angegebene <see cref="ITask"/>-Objekt mit der vorgegebenen Priorität zum Umlaufprozess hinzu.
        /// </summary>
        /// <param name="task">Der einzusortierende <see cref="ITask"/>.</param>
        /// <param name="priority">Mit der dieser <see cref="ITask"/> einsortiert werden soll.</param>
        /// <exception cref="ArgumentNullException">Das Argument <paramref name="task"/> ist <c>null</c>.</exception>
        /// <exception cref="ArgumentException">Der gegebene <see cref="ITask"/> ist bereits einsortiert.</exception>
        public void Add(ITask task, RdmSchedulerPriority priority)
        {
            if (task == null) 
            {
                throw new ArgumentNullException("task");
            }

            lock (this.threadLock)
            {
                // A task may sit in only one list. Identity is the task Guid, so only the same
                // instance counts as a duplicate.
                if (this.queueCache.ContainsKey(task))
                {
                    throw new ArgumentException("Der gegebene Task ist bereits einsortiert.", "task");
                }

                var insortQueue = this.priorityQueues[priority];
                // Both entries are written under one lock, so the map and the list agree once the
                // lock is released.
                this.queueCache.Add(task, insortQueue);
                insortQueue.Add(task);
            }
        }

        /// <summary>
        /// Fügt die angegebene Liste an <see cref="ITask"/>-Objekten mit der vorgegebenen Priorität zum Umlaufprozess hinzu.
        /// </summary>
        /// <param name="tasks">Die einzusortierenden <see cref="ITask"/>-Objekte.</param>
        /// <param name="priority">Mit der diese Liste an <see cref="ITask"/>-Objekten einsortiert werden soll.</param>
        /// <exception cref="ArgumentNullException">Ein Element von <paramref name="tasks"/> ist <c>null</c>.</exception>
        /// <exception cref="ArgumentException">Der gegebene <see cref="ITask"/> ist bereits einsortiert.</exception>
        /// <remarks>Zuerst eingefügte Elemente stehen am vordersten Ende des Leerlaufprozesses.</remarks>
        public void Add(IEnumerable<ITask> tasks, RdmSchedulerPriority priority)
        {
            // Tasks are added one by one. If one of them throws, the tasks added before it stay
            // queued.
            foreach (var task in tasks)
            {
                this.Add(task, priority);
            }
        }

        /// <summary>
        /// Stellt einen <see cref="ITask"/> mit der gegebenen Priorität wieder in den Umlaufprozess.
        /// </summary>
        /// <param name="task">Der <see cref="ITask"/>, der zurück in den Umlaufprozess versetzt werden soll.</param>
        /// <param name="priority">Die Priorität, mit der der Task wieder einsortiert werden soll.</param>
        /// <remarks>Hat sich die Priorität nicht geändert, bleibt der Task unverändert einsortiert.</remarks>
        /// <exception cref="ArgumentException">Der gegebene <see cref="ITask"/> war bisher nicht einsortiert.</exception>
        /// <exception cref="InvalidOperationException">Es wurde ein interner Sortierfehler festgestellt.</exception>
        public void Restore(ITask task, RdmSchedulerPriority priority)
        {
            lock (this.threadLock)
            {
                TaskPriorityQueue priorityQueue;

                if (this.queueCache.TryGetValue(task, out priorityQueue))
                {
                    // Reverse lookup finds the priority of the list that holds the task. If that
                    // priority matches, nothing changes and the task keeps its place.
                    if (this.priorityQueues.First(queue => priorityQueue.Equals(queue.Value)).Key != priority)
                    {
                        TaskPriorityQueue restoreQueue;
                        // The task leaves its old list and is appended to the new one, so a moved
                        // task comes after the tasks already waiting there.
                        if (this.queueCache.Remove(task) &&
                            priorityQueue.Remove(task))
                        {

                            this.queueCache.Add(task, restoreQueue = this.priorityQueues[priority]);
                            restoreQueue.Add(task);

                            return;
                        }

                        // This is reached only if the map names a list that does not hold the
                        // task.
                        throw new InvalidOperationException("TaskQueueSynchronisationFailed");
                    }
                }
                else
                {
                    // Thrown for tasks that are not in the map, including tasks that were already
                    // removed.
                    throw new ArgumentException("Der gegebene Task ist nicht einsortiert.");
                }
            }
        }

        /// <summary>
        /// Gibt einen Wert zurück, der anzeigt, ob ein Task in die Warteschlange einsortiert ist.
        /// </summary>
        /// <param name="task">Der <see cref="ITask"/>, der überprüft werden soll.</param>
        public bool ContainsTask(ITask task)
        {
            lock (this.threadLock)
            {
                return this.queueCache.ContainsKey(task);
            }
        }

        private static bool IncreasePriority(ref RdmSchedulerPriority priority)
        {
            // Steps to the next enum value. Going past BestEffort wraps to EveryRound and returns
            // true to mark a finished round, which assumes contiguous enum values.
            if (++priority > RdmSchedulerPriority.BestEffort)
            {
                priority = RdmSchedulerPriority.EveryRound;
                return true;
            }

            return false;
        }

        private void OnTaskPending(ushort rdmIdentifier)
        {
            // The null-conditional call reads the delegate once, so a handler unsubscribing at the
            // same time cannot cause a null call.
            this.TaskPending?.Invoke(this, rdmIdentifier);
        }
    }
}
