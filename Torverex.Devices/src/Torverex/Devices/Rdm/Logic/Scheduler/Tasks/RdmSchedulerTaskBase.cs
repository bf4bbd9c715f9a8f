using System;

namespace Torverex.Devices.Rdm.Logic.Scheduler.Tasks
{
    /// <summary>
    ///     Implementation of a task that can be scheduled to the rdm scheduler.
    /// </summary>
    internal abstract class RdmSchedulerTaskBase
    {
        protected RdmSchedulerTaskBase()
        {
            // Each instance gets a new Id, so two tasks with identical contents are still
            // different tasks to the scheduler, while the same instance cannot be scheduled twice.
            Id = Guid.NewGuid();
        }

        public Guid Id { get; private set; }

        /// <summary>
        /// When false, the scheduler skips the task for the current pass but keeps it queued.
        /// </summary>
        public abstract bool CanExecute
        {
            get;
        }

        /// <summary>
        /// The scheduler returns this result straight from ProcessTask.
        /// </summary>
        public abstract bool Run();

        #region Generated code

        /// <summary>
        ///     Determines wether the specified object is equal to this object.
        /// </summary>
        /// <param name="obj">
        ///     The object to compare.
        /// </param>
        /// <returns>
        ///     <c>true</c> if equal, otherwise <c>false</c>
        /// </returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as RdmSchedulerTaskBase);
        }

        /// <summary>
        ///     Gets the hashcode using the unique id of this object.
        /// </summary>
        /// <returns>
        ///     A hashcode.
        /// </returns>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public static bool operator ==(RdmSchedulerTaskBase left, RdmSchedulerTaskBase right)
        {
            // Resolves to the static object.Equals, which handles null on either side before
            // calling the Id comparison.
            return Equals(left, right);
        }

        public static bool operator !=(RdmSchedulerTaskBase left, RdmSchedulerTaskBase right)
        {
            return !Equals(left, right);
        }

        /// <summary>
        ///     Determines wether the specified object is equal to this object.
        /// </summary>
        /// <param name="obj">
        ///     The object to compare.
        /// </param>
        /// <returns>
        ///     <c>true</c> if equal, otherwise <c>false</c>
        /// </returns>
        /// <remarks>
        ///     Determines wether the specified object is equal to this object by
        ///     comparing the unique ids.
        /// </remarks>
        public bool Equals(RdmSchedulerTaskBase obj)
        {
            return ReferenceEquals(obj, this) || (!ReferenceEquals(obj, null) && Id.Equals(obj.Id));
        }

        #endregion Generated code        
    }
}
