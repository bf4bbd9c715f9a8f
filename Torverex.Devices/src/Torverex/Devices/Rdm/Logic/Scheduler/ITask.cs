using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using System;

namespace Torverex.Devices.Rdm.Logic.Scheduler
{
    /// <summary>
    /// Beschreibt eine im <see cref="TaskScheduler"/>-Warteschlange einsortierbare Nachricht.
    /// </summary>
    internal abstract class ITask
    {
        /// <summary>
        /// Each instance gets a new Guid when it is created. Equality and hashing rely only on this
        /// Guid.
        /// </summary>
        private readonly Guid guid = Guid.NewGuid();

        /// <summary>
        /// Ruft einen Wert ab, der anzeigt, ob dieser Task durch Ausführung von Fortschritt bei der Zuweisung chronisch verzögerter Ausführung abhängt.
        /// </summary>
        public abstract bool IsAsynchronous { get; }

        /// <summary>
        /// Transferiert die RDM Nachricht über die serielle Schnittstelle.
        /// </summary>
        public abstract bool Transfer();

        /// <summary>
        /// Ruft die eindeutige ID dieses Tasks ab.
        /// </summary>
        public Guid Id
        {
            get
            {
                return this.guid;
            }
        }

        /// <summary>
        /// A null object or one that is not a task compares unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as ITask);
        }

        public override int GetHashCode()
        {
            return this.Id.GetHashCode();
        }

        public static bool operator ==(ITask a, ITask b)
        {
            // Object.Equals handles null on either side before calling the virtual Equals, so null
            // == null is true.
            return Object.Equals(a, b);
        }

        public static bool operator !=(ITask a, ITask b)
        {
            return !Object.Equals(a, b);
        }

        public bool Equals(ITask task)
        {
            if (Object.ReferenceEquals(task, this))
                return true;

            if (Object.ReferenceEquals(task, null))
                return false;

            // Different instances are equal only if they share the Guid.
            return this.Id.Equals(task.Id);
        }
    }
}
