using System;
using System.Collections.Generic;
using Torverex.Contracts.Exceptions;
using Torverex.Contracts.Scheduler;
using Torverex.License.Contracts.Internal;

namespace Torverex.Sympholight.Scripting.Api
{
    /// <summary>
    /// Class Scheduler.
    /// </summary>
    /// <seealso cref="Torverex.Contracts.Scheduler.IScheduler" />
    [WORKS_WITH_MINIMUM_LICENSE_TYPE(LicenseOptions.None)]
    internal sealed partial class Scheduler : IScheduler
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Scheduler"/> class.
        /// </summary>
        internal Scheduler()
        {
            // Every access to _schedulerJobs goes through this lock.
            _schedulerJobsLockObject = new object();
            _schedulerJobs = new List<Api.SchedulerJob>();

            Torverex.Contracts.IScripting scripting = Hub.Instance;
            if (scripting != null)
            {
                // Removing before adding guarantees this instance's handler is registered at most
                // once.
                scripting.BeforeShutDownScripting -= Scripting_BeforeShutDown;
                scripting.BeforeShutDownScripting += Scripting_BeforeShutDown;
            }
        }


        /// <summary>
        /// Disposes this object and stops all running tasks.
        /// </summary>
        public void Dispose()
        {
            // Unsubscribing first keeps a later scripting shutdown from disposing jobs a second
            // time through this instance.
            Torverex.Contracts.IScripting scripting = Hub.Instance;
            if (scripting != null)
            {
                scripting.BeforeShutDownScripting -= Scripting_BeforeShutDown;
            }

            disposeSchedulerJobs();
        }

        #region Properties

        /// <summary>
        /// Gets all defined schedulers and their status.
        /// </summary>
        public ISchedulerJob[] SchedulerJobs
        {
            get
            {
                // The caller gets a copy taken under the lock, so later Add or Remove calls do not
                // change an array already returned.
                lock (_schedulerJobsLockObject)
                {
                    var result = new ISchedulerJob[_schedulerJobs.Count];
                    for (int i = 0; i < _schedulerJobs.Count; i++)
                    {
                        result[i] = _schedulerJobs[i];
                    }
                    return result;
                }
            }
        }

        #endregion Properties

        #region Fields

        /// <summary>
        /// Holds a reference to the lock SchedulerJobs.
        /// </summary>
        readonly object _schedulerJobsLockObject;

        /// <summary>
        /// Holds a list of the assigned scheduler jobs.
        /// </summary>
        readonly List<Api.SchedulerJob> _schedulerJobs;

        /// <summary>
        /// Fires when the scripting is about to shut down, before the scheduler jobs are disposed.
        /// </summary>
        internal event EventHandler BeforDispose;

        #endregion Fields

        #region Methods

        /// <summary>
        /// Creates an IActionSchedulerJob.
        /// </summary>
        /// <param name="identifier">Identifier of the scheduler, must be unique.</param>
        /// <returns>A new IActionSchedulerJob</returns>
        public IActionSchedulerJob CreateSchedulerJob(string identifier)
        {
            // Add is not called here, so the new job is in the list only once something calls Add
            // with it.
            return new ActionSchedulerJob(identifier);
        }

        /// <summary>
        /// Gets an already created SchedulerJob by its identifier.
        /// </summary>
        /// <param name="identifier">Identifier of the Scheduler.</param>
        /// <returns>Returns the userbased scheduler if found, otherwise NULL.</returns>
        /// <remarks>Scheduler will be found only if its identifier has been initialized with <see cref="CreateSchedulerJob"/>.</remarks>
        public ISchedulerJob GetSchedulerJobByIdentifier(string identifier)
        {
            // Identifiers are compared with string ==, which is ordinal and case-sensitive. The
            // first match wins, and null is returned rather than thrown when nothing matches.
            lock (_schedulerJobsLockObject)
            {
                foreach (var jobScheduler in _schedulerJobs)
                {
                    if (jobScheduler.Identifier == identifier)
                    {
                        return jobScheduler;
                    }
                }
            }
            return null;
        }

        #endregion Methods

        #region Internal Methods

        /// <summary>
        /// Checks whether the Identifier is unique and adds the SchedulerJob to the internal collection.
        /// </summary>
        /// <param name="schedulerJob">The SchedulerJob.</param>
        /// <exception cref="IdentifierNotUniqueException">Identifier is not unique.</exception>
        internal void Add(Api.SchedulerJob schedulerJob)
        {
            // Checking and adding happen under one lock, so two threads cannot both add the same
            // identifier.
            lock (_schedulerJobsLockObject)
            {
                foreach (var scheduler in _schedulerJobs)
                {
                    // Ordinal, case-sensitive comparison. Two null identifiers count as equal.
                    if (scheduler.Identifier == schedulerJob.Identifier)
                    {
                        throw new IdentifierNotUniqueException("Debug: The identifier "+ schedulerJob.Identifier + " is already used.");
                    }
                }

                _schedulerJobs.Add(schedulerJob);
            }
        }

        /// <summary>
        /// Removes the SchedulerJob from the collection.
        /// </summary>
        /// <param name="schedulerJob">The SchedulerJob to remove.</param>
        internal void Remove(Api.SchedulerJob schedulerJob)
        {
            lock (_schedulerJobsLockObject)
            {
                // Matching is by reference, not by identifier. Only the first match from the end
                // is removed, and a null or unknown job leaves the list unchanged.
                for (int i = _schedulerJobs.Count - 1; i >= 0; i--)
                {
                    Api.SchedulerJob existingSchedulerJob = _schedulerJobs[i];
                    if (schedulerJob != null && existingSchedulerJob == schedulerJob)
                    {
                        _schedulerJobs.RemoveAt(i);
                        return;
                    }
                }
            }
        }

        #endregion Internal Methods

        #region Private Methods

        /// <summary>
        /// Disposes the scheduler jobs.
        /// </summary>
        void disposeSchedulerJobs()
        {
            // Jobs are disposed but not removed from the list here.
            lock (_schedulerJobsLockObject)
            {
                for (int i = _schedulerJobs.Count - 1; i >= 0; i--)
                {
                    Api.SchedulerJob job = _schedulerJobs[i];
                    try
                    {
                        // A job whose Dispose throws is logged and skipped, so the remaining jobs
                        // are still disposed.
                        job?.Dispose();
                    }
                    catch (Exception ex)
                    {
                        torverex.Logging.Error("The scheduler will be removed due to the following exception: " + ex.Message + "\n" + ex.Source + "\n" + ex.StackTrace, false);
                    }
                }
            }


        }

        private void Scripting_BeforeShutDown(object sender, EventArgs e)
        {
            try
            {
                // Subscribers run before the jobs are disposed. Their exceptions are caught and
                // logged so the disposal below still happens.
                BeforDispose?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception exception)
            {
                torverex.Logging.Fatal("Cleanup of the Dispose was not successful. Maybe you won't receive any scripting trace messages. Scheduler are most likly to fail until restart of the script. Exeption message: " + exception.Message + "\n" + exception.Source + "\n" + exception.StackTrace, false);
            }

            disposeSchedulerJobs();
        }

        #endregion Private Methods
    }
}
