/*
 * Keeps a registry of scheduler jobs in a list guarded by m_Lock and ties their disposal to
 * scripting shutdown. The constructor subscribes to the scripting instance's
 * BeforeShutDownScripting event. When that event fires, AfterOnDispose is raised and then every
 * registered job is disposed; Dispose unsubscribes and runs the same disposal. Jobs enter the
 * registry through AddSchedulerJob, which enforces unique identifiers, and leave by reference
 * through RemoveSchedulerJob. The nested ActionSchedulerJob lets scripts attach callbacks for
 * starting, each scheduling tick and stopping, and gives its wait time back to the caller on every
 * tick.
 */
using System;
using System.Collections.Generic;
using Torverex.Contracts;
using Torverex.Contracts.Exceptions;
using Torverex.Contracts.Scheduler;
using Torverex.License.Contracts.Internal;
using Torverex.Sympholight.Scripting.Api;

namespace Torverex.Internal
{
    [License( LicenseOptions.Base )]
    internal sealed class Scheduler : IScheduler, IDisposable
    {
        #region ctor

        /// <summary>
        /// Every read and write of m_SchedulerJobs below takes this lock.
        /// </summary>
        private readonly object m_Lock;
        private readonly List<SchedulerJob> m_SchedulerJobs;
        /// <summary>
        /// Raised by the shutdown handler before the jobs are disposed.
        /// </summary>
        internal event EventHandler AfterOnDispose;

        internal Scheduler()
        {
            m_Lock = new object();
            m_SchedulerJobs = new List<SchedulerJob>();
            IScripting scripting = SympholightScripting.Instance;
            if ( scripting != null )
            {
                // Removing before adding leaves this handler subscribed at most once.
                scripting.BeforeShutDownScripting -= Scripting_BeforeShutDownScripting;
                scripting.BeforeShutDownScripting += Scripting_BeforeShutDownScripting;
            }
        }

        public void Dispose()
        {
            IScripting scripting = SympholightScripting.Instance;
            // Unsubscribing first stops the shutdown event from starting a second disposal pass
            // for this scheduler.
            if ( scripting != null ) scripting.BeforeShutDownScripting -= Scripting_BeforeShutDownScripting;
            OnDispose();
        }

        #endregion

        #region Implementation of IScheduler

        public ISchedulerJob[] SchedulerJobs
        {
            get
            {
                lock ( m_Lock )
                {
                    // The list is copied into a new array under the lock, so callers can iterate
                    // the result while jobs are added or removed.
                    ISchedulerJob[] retVal = new ISchedulerJob[m_SchedulerJobs.Count];
                    for ( int i = 0; i < m_SchedulerJobs.Count; i++ )
                    {
                        retVal[i] = m_SchedulerJobs[i];
                    }

                    return retVal;
                }
            }
        }

        public IActionSchedulerJob CreateSchedulerJob( string identifier )
        {
            // The job is only constructed here; this method does not put it into m_SchedulerJobs.
            return new ActionSchedulerJob( identifier );
        }
        public ISchedulerJob GetSchedulerJobByIdentifier(string identifier)
        {
            lock (m_Lock)
            {
                foreach (SchedulerJob schedulerJob in m_SchedulerJobs)
                {
                    // String == is an ordinal, case-sensitive comparison. The first match is
                    // returned, and null comes back when nothing matches.
                    if (schedulerJob.Identifier == identifier)
                        return schedulerJob;
                }
            }

            return null;
        }
        #endregion

        #region Part of

        internal void AddSchedulerJob( SchedulerJob obj )
        {
            lock ( m_Lock )
            {
                // The duplicate check and the Add run under one lock, so two threads cannot both
                // pass the check with the same identifier. Example: with 'pulse' registered,
                // adding another job named 'pulse' throws IdentifierNotUniqueException and leaves
                // the list unchanged.
                foreach ( SchedulerJob job in m_SchedulerJobs )
                {
                    if ( job.Identifier == obj.Identifier )
                    {
                        throw new IdentifierNotUniqueException( $"The identifier '{obj.Identifier}' must be unique. Please choose another identifier" );
                    }
                }

                m_SchedulerJobs.Add( obj );
            }
        }
        internal void RemoveSchedulerJob( SchedulerJob or )
        {
            lock ( m_Lock )
            {
                for ( int i = m_SchedulerJobs.Count - 1; i >= 0; i-- )
                {
                    SchedulerJob value = m_SchedulerJobs[i];

                    // Matches by reference, not by identifier. A null argument or a job that is
                    // not in the list leaves the list unchanged, and only the last matching entry
                    // is removed.
                    if ( or == null || !ReferenceEquals( value, or ) ) continue;

                    m_SchedulerJobs.RemoveAt( i );
                    return;
                }
            }
        }

        internal void OnDispose()
        {
            lock ( m_Lock )
            {
                // Walking from the end keeps the remaining indices valid if a disposal removes its
                // own entry through RemoveSchedulerJob, since the lock is re-entrant on the same
                // thread.
                for ( int index = m_SchedulerJobs.Count - 1; index >= 0; index-- )
                {
                    SchedulerJob job = m_SchedulerJobs[index];
                    try
                    {
                        // An exception from one job is logged and the loop moves on, so every
                        // remaining job still gets its Dispose call.
                        job?.Dispose();
                    }
                    catch ( Exception e )
                    {
                        Torverex.Sympholight.Scripting.Api.torverex.Logging.Error( $"[Sympholight] {e.Message} at {e.Source} in {e.StackTrace}", false );
                    }
                }
            }
        }
        private void Scripting_BeforeShutDownScripting( object sender, EventArgs e )
        {
            try
            {
                // A failing subscriber is logged as fatal but does not stop the disposal that
                // follows.
                AfterOnDispose?.Invoke( this, EventArgs.Empty );
            }
            catch ( Exception ex )
            {
                Torverex.Sympholight.Scripting.Api.torverex.Logging.Fatal( $"[Sympholight] {ex.Message} at {ex.Source} in {ex.StackTrace}", false );
            }
            OnDispose();
        }
        #endregion

        internal sealed class ActionSchedulerJob
            : SchedulerJob, IActionSchedulerJob
        {
            private Action<IActionSchedulerJob> OnInitialize;
            private Action<IActionSchedulerJob> OnComplete;
            private Action<IActionSchedulerJob> OnActionScheduling;
            private int m_WaitTimeInMilliseconds;

            public int SchedulerWaitTimeInMilliseconds
            {
                get => m_WaitTimeInMilliseconds;
                // Every assignment, including the constructor's default of 1000, passes through
                // CorrectSchedulingWaitTime before it is stored.
                set => m_WaitTimeInMilliseconds = CorrectSchedulingWaitTime( value );
            }
            internal ActionSchedulerJob( string identifier ) : base( identifier )
            {
                SchedulerWaitTimeInMilliseconds = 1000;
            }
            private void On_Scheduling()
            {
                OnActionScheduling?.Invoke( this );
            }
            private void On_Initialize()
            {
                OnInitialize?.Invoke( this );
            }
            private void On_Complete()
            {
                OnComplete?.Invoke( this );
            }
            public override void OnScheduling( out int waitTimeInMilliseconds )
            {
                // The callback runs before the wait time is read. A callback that sets
                // SchedulerWaitTimeInMilliseconds therefore changes the wait returned for this
                // same tick, after correction by the setter.
                On_Scheduling();
                waitTimeInMilliseconds = SchedulerWaitTimeInMilliseconds;
            }
            public void OnScheduling( Action<IActionSchedulerJob> onSchedulingAction )
            {
                // Each registration replaces the previous callback, and passing null clears it, as
                // with OnStarting and OnStopping.
                OnActionScheduling = onSchedulingAction;
            }
            public void OnStarting( Action<IActionSchedulerJob> onStartingAction )
            {
                OnInitialize = onStartingAction;
            }
            
            public void OnStopping( Action<IActionSchedulerJob> onStoppingAction )
            {
                OnComplete = onStoppingAction;
            }

            protected override void OnStarting()
            {
                // The base start logic runs before the script's callback. On stopping, the
                // callback runs before the base stop logic, so script callbacks sit inside the
                // base start and stop steps.
                base.OnStarting();
                On_Initialize();
            }

            protected override void OnStopping()
            {
                On_Complete();
                base.OnStopping();
            }
        }
    }
}
