using Torverex.Devices.Rdm.Logic.Scheduler;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Torverex.Devices.Rdm.Logic.Scheduler
{
    /// <summary>
    /// A list in insertion order that is also its own enumerator. All enumerations share the one
    /// cursor kept in this instance.
    /// </summary>
    internal sealed class TaskPriorityQueue : IEnumerator<ITask>, ICollection<ITask>
    {
        #region fields
        /// <summary>
        /// Room for 256 tasks is reserved up front.
        /// </summary>
        private readonly List<ITask> list = new List<ITask>(256);
        private readonly object threadLock = new object();
        /// <summary>
        /// Cursor index, where -1 means before the first task.
        /// </summary>
        private int current;
        #endregion

        #region ctors

        /// <summary>
        /// Initialisiert eine neue <see cref="TaskPriorityQueue"/>-Instanz.
        /// </summary>
        public TaskPriorityQueue()
        {
            this.Reset();
        }

        #endregion

        #region IDisposable
        /// <summary>
        /// Gibt alle durch den <see cref="TaskPriorityQueue"/> reservierten Resourcen frei.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion

        #region IEnumerator
        /// <summary>Ruft den aktuellen Index dieser Warteschlange ab. Kann vom Enumerator verschieden sein.</summary>
        public ITask Current
        {
            get 
            { 
                
                try {
                    lock (this.threadLock)
                    {
                        // An index of -1 or past the end makes List throw, and that becomes
                        // InvalidOperationException as standard enumerators do.
                        return this.list[this.current];
                    }
                } 
                catch (ArgumentOutOfRangeException) {
                    throw new InvalidOperationException("EnumerationHasNotStartedOrAlreadyEnded");
                }
            }
        }

        /// <summary>Ruft einen Wert ab, der anzeigt, ob die <see cref="TaskPriorityQueue"/> leer ist.</summary>
        public bool IsEmpty
        {
            get
            {
                return this.Count == 0;
            }
        }

        /// <summary>Gibt die Anzahl der Blöcke in der <see cref="TaskPriorityQueue"/> wieder.</summary>
        public int Count
        {
            get
            {
                lock (this.threadLock)
                {
                    return this.list.Count;
                }
            }
        }

        /// <summary>Kennzeichnet die <see cref="TaskPriorityQueue"/> als eine Warteschlange mit Lese-/Schreibzugriff.</summary>
        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        object IEnumerator.Current
        {
            get { return this.Current; }
        }

        /// <summary>Bewegt den Enumerator um ein Element vorwärts.</summary>
        public bool MoveNext()
        {
            lock (this.threadLock)
            {
                /* Prüfen, ob die Enumeration den gültigen Bereich überschritten hat*/
                int newPosition = this.current + 1;

                // The cursor never moves past the last task. After MoveNext returns false it still
                // points at that task.
                if (newPosition < this.list.Count) 
                {
                    this.current = newPosition;
                    return true;
                }

            }

            return false;
        }

        /// <summary>Richtet den aktuellen Enumerator vor die erste Task ein</summary>
        public void Reset()
        {
            lock (this.threadLock) 
            {
                this.current = -1;
            }
        }

        /// <summary>Gibt einen generischen Enumerator zurück, durch die zugrunde liegende Auflistung zu iterieren.</summary>
        public System.Collections.Generic.IEnumerator<ITask> GetEnumerator()
        {
            // Returns this instance without a Reset and Dispose does nothing, so a new foreach
            // continues from the current cursor.
            return this;
        }
        #endregion
        #region List merging

        /// <summary>
        /// Fügt das gegebene Objekt vom Typ <see cref="ITask"/> der Liste hinzu.
        /// </summary>
        /// <param name="task">Der einzufügende <see cref="ITask"/>.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public void Add(ITask task)
        {
            if (task == null) 
            {
                throw new ArgumentNullException("task");
            }

            lock (this.threadLock)
            {
                this.list.Add(task);
            }
        }

        /// <summary>
        /// Fügt die gegebene Auflistung an <see cref="ITask"/> der Liste hinzu.
        /// </summary>
        /// <param name="tasks">Die einzufügende Auflistung mit <see cref="ITask"/>.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public void AddRange(IEnumerable<ITask> tasks)
        {
            if (tasks == null)
            {
                throw new ArgumentNullException("tasks");
            }

            lock (this.threadLock)
            {
                // Add locks again on the same object. Monitor locks are reentrant, so this does
                // not block. A null element throws, and the items before it stay added.
                foreach (var item in tasks) 
                {
                   this.Add(item); 
                }
            }
        }

        /// <summary>Entfernt alle im <see cref="TaskPriorityQueue"/>en Blöcke.</summary>
        public void Clear()
        {
            lock (this.threadLock)
            {
                // The cursor is set back to before the first task, because the old index would be
                // invalid for an empty list.
                this.Reset();
                this.list.Clear();
            }
        }

        /// <summary>Bestimmt, ob die <see cref="TaskPriorityQueue"/> einen bestimmten Wert enthält.</summary>
        /// <param name="item">Das in der <see cref="TaskPriorityQueue"/> zu suchende Objekt. Der Wert kann <c>null</c> sein.</param>
        public bool Contains(ITask item)
        {
            lock (this.threadLock)
            {
                return this.list.Contains(item);
            }
        }

        /// <summary>Kopiert die Elemente der <see cref="TaskPriorityQueue"/> in ein Array, beginnend mit einem bestimmten Array-Index.</summary>
        /// <param name="array">Das eindimensionale Array, das das Ziel der aus der <see cref="TaskPriorityQueue"/> kopierten Elemente ist. Das Array muss über nullbasierte Indizierung verfügen.</param>
        /// <param name="arrayIndex">Der nullbasierte Index im Array, an dem das Kopieren beginnt.</param>
        public void CopyTo(ITask[] array, int arrayIndex)
        {
            lock (this.threadLock)
            {
                this.list.CopyTo(array, arrayIndex);
            }
        }

        /// <summary>
        /// Entfernt das gegebene Objekt vom Typ <see cref="ITask"/> aus der <see cref="TaskPriorityQueue"/>.
        /// </summary>
        /// <param name="item">Das zu entfernende <see cref="ITask"/></param>
        public bool Remove(ITask item)
        {
            lock (this.threadLock) 
            {
                // Matching uses ITask.Equals, which means the same Guid.
                var index = this.list.IndexOf(item);
                if (index < 0) 
                {
                    return false;
                }
                /* Der verschobene Index muss gesichert werden*/
                if (index <= this.current) {
                    // Removing at or before the cursor shifts later tasks left, and the cursor
                    // follows. For example, with the cursor at 3, removing index 1 sets it to 2,
                    // so the next MoveNext yields the task formerly at 4.
                    this.current--;
                }
                this.list.RemoveAt(index);
                return true;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
 	        return this.GetEnumerator();
        }

        #endregion
    }
}
