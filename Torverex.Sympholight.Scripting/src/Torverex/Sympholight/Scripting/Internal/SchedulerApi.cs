/*
 * Keeps a lock-guarded registry of scheduler jobs for scripts and tears the jobs down when the
 * scripting host shuts down. The constructor subscribes to
 * ScriptingHost.Current.BeforeShutDownScripting; when that fires, the internal ShutDown handlers
 * run first and then every registered job is disposed. Dispose unsubscribes and disposes the jobs
 * as well. CreateSchedulerJob only builds an ActionSchedulerJobAdapter; the registry changes
 * through the internal Add, which rejects duplicate identifiers, and Remove. Scripts attach
 * callbacks to the adapter, which invokes them from its SchedulerJob start, stop and scheduling
 * overrides.
 */
namespace Torverex.Sympholight.Scripting.Internal
{
    using System;
    using System.Collections.Generic;
    using Torverex.Contracts;
    using Torverex.Contracts.Exceptions;
    using Torverex.Contracts.Scheduler;
    using Torverex.License.Contracts.Internal;
    using Torverex.Sympholight.Scripting.Api;
    using Texts;

    [LicenseRequirement(LicenseOptions.Disabled)]
    internal sealed class SchedulerApi : IScheduler, IDisposable
    {
        /// <summary>
        /// Guards every read and write of _listJobs; all list access in this class takes this lock.
        /// </summary>
        private readonly object _lockJobsList;
        /// <summary>
        /// Registered jobs in insertion order; Add keeps identifiers unique.
        /// </summary>
        private readonly List< SchedulerJob > _listJobs;

        /// <summary>
        /// Backing delegate for ShutDown, changed without locks by the compare-exchange loops in
        /// the accessors.
        /// </summary>
        private EventHandler _onShutDown;

        /// <summary>
        /// If ScriptingHost.Current is null, nothing is subscribed, so host shutdown will not
        /// dispose these jobs and only Dispose will.
        /// </summary>
        internal SchedulerApi()
        {
            _lockJobsList = new object();
            _listJobs = new List<SchedulerJob>();

            
            var scripting = ScriptingHost.Current;
            if (scripting != null)
            {
                // just to be sure ...
                scripting.BeforeShutDownScripting -= scripting_BeforeShutDownScripting;

                // ... remove first and than (re-)add
                scripting.BeforeShutDownScripting += scripting_BeforeShutDownScripting;
            }

        }

        #region IDisposable impl.
        /// <summary>
        /// Unsubscribes before disposing the jobs, so a later host shutdown no longer reaches this
        /// instance's handler.
        /// </summary>
        public void Dispose()
        {
            var scripting = ScriptingHost.Current;
            if (scripting != null)
            {
                scripting.BeforeShutDownScripting -= scripting_BeforeShutDownScripting;
            }

            StopAndRemoveAllJobs();
        }

        #endregion

        /// <summary>
        /// The copy is made under the lock, so callers can enumerate the returned array while jobs
        /// are added or removed.
        /// </summary>
        public ISchedulerJob[] SchedulerJobs
        {
            get
            {
                
                lock (_lockJobsList)
                {
                    var jobsArray = new ISchedulerJob[_listJobs.Count];

                    for (int index = 0; index < _listJobs.Count; index++)
                    {
                        jobsArray[index] = _listJobs[index];
                    }

                    return jobsArray;
                }
            }
        }

        #region Scripting's ShutDown
        /// <summary>
        /// Both accessors read the current delegate, build the combined or reduced one, and publish
        /// it only if the field still holds what was read; otherwise they retry with the newer
        /// value.
        /// </summary>
        internal event EventHandler ShutDown
        {
            add
            {
                EventHandler onSchedulerShutdown = _onShutDown;
                EventHandler localOnSchedulerShutdown;

                do
                {
                    localOnSchedulerShutdown = onSchedulerShutdown;
                    EventHandler combinedOnSchedulerShutdown =
                        (EventHandler)Delegate.Combine(localOnSchedulerShutdown, value);

                    // CompareExchange returns the value it found; if that differs from the
                    // snapshot, another thread changed the field and the loop repeats with that
                    // value.
                    onSchedulerShutdown = System.Threading.Interlocked.CompareExchange(
                        ref _onShutDown,
                        combinedOnSchedulerShutdown,
                        localOnSchedulerShutdown);
                }
                while (onSchedulerShutdown != localOnSchedulerShutdown);
            }

            remove
            {
                EventHandler onSchedulerShutdown = _onShutDown;
                EventHandler localOnSchedulerShutdown;

                do
                {
                    localOnSchedulerShutdown = onSchedulerShutdown;
                    EventHandler combinedOnSchedulerShutdown =
                        (EventHandler)Delegate.Remove(localOnSchedulerShutdown, value);

                    onSchedulerShutdown = System.Threading.Interlocked.CompareExchange(
                        ref _onShutDown,
                        combinedOnSchedulerShutdown,
                        localOnSchedulerShutdown);
                }
                while (onSchedulerShutdown != localOnSchedulerShutdown);
            }
        }
        #endregion


        #region IScheduler impl.
        /// <summary>
        /// The new job is not added to _listJobs and no duplicate check happens here, so
        /// GetSchedulerJobByIdentifier cannot find it until Add is called.
        /// </summary>
        public IActionSchedulerJob CreateSchedulerJob(string identifier)
        {
            return new ActionSchedulerJobAdapter(identifier);
        }

        /// <summary>
        /// Uses string == (ordinal, null-safe) and returns null when nothing matches, rather than
        /// throwing.
        /// </summary>
        public ISchedulerJob GetSchedulerJobByIdentifier(string identifier)
        {
            lock (_lockJobsList)
            {
                foreach (var job in _listJobs)
                {
                    if( job.Identifier == identifier )
                    {
                        return job;
                    }
                }
            }

            return null;
        }
        #endregion

        /// <summary>
        /// The duplicate scan and the insert happen under one lock, so two threads cannot both add
        /// the same identifier.
        /// </summary>
        internal void Add(SchedulerJob job)
        {
            lock (_lockJobsList)
            {
                // no duplicates based on identifier
                foreach( var x in _listJobs )
                {
                    if( x.Identifier == job.Identifier )
                    {
                        throw new IdentifierNotUniqueException(Texts.String_36 + job.Identifier + Texts.String_37);
                    }
                }

                _listJobs.Add( job );
            }
        }

        /// <summary>
        /// Matches by reference, scanning from the end; a null job removes nothing, and the method
        /// returns after the first match.
        /// </summary>
        internal void Remove(SchedulerJob job)
        {
            lock (_lockJobsList)
            {
                for (int index = _listJobs.Count - 1; index >= 0; --index)
                {
                    SchedulerJob x = _listJobs[index];

                    if ((job != null) && (x == job))
                    {
                        _listJobs.RemoveAt(index);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// The lock is held while each job is disposed; each Dispose sits in its own try so one
        /// failing job is logged and the remaining jobs are still disposed.
        /// </summary>
        internal void StopAndRemoveAllJobs()
        {
            lock (_lockJobsList)
            {
                for (int index = _listJobs.Count - 1; index >= 0; --index)
                {
                    SchedulerJob x = _listJobs[ index ];

                    try
                    {
                        if(x != null)
                        {
                            x.Dispose();
                        }
                    }
                    catch (Exception exception)
                    {
                        torverex.Logging.Error(Texts.String_38 + exception.Message + Texts.String_39 + exception.Source + Texts.String_39 + exception.StackTrace, false);
                    }
                }
            }
        }

        /// <summary>
        /// Exceptions from ShutDown handlers are logged as fatal and swallowed, so the job cleanup
        /// below still runs.
        /// </summary>
        private void scripting_BeforeShutDownScripting(object sender, EventArgs e)
        {
            try
            {
                if (_onShutDown != null)
                {
                    _onShutDown(this, System.EventArgs.Empty);
                }
            }
            catch (Exception exception)
            {
                torverex.Logging.Fatal(Texts.String_42 + exception.Message + Texts.String_39 + exception.Source + Texts.String_39 + exception.StackTrace, false);
            }

            // just a precaution ...
            this.StopAndRemoveAllJobs();
        }

        // simple action object
        internal sealed class ActionSchedulerJobAdapter : SchedulerJob, IActionSchedulerJob
        {
            /// <summary>
            /// Callback for the start phase; null means OnStarting does nothing extra.
            /// </summary>
            private Action< IActionSchedulerJob > _onSchedulerStart;
            private Action< IActionSchedulerJob > _onSchedulerStop;
            private Action< IActionSchedulerJob > _onScheduling;
            /// <summary>
            /// Backing value for SchedulerWaitTimeInMilliseconds; only written through the property
            /// setter.
            /// </summary>
            private int _schedulerWaitTimeInMilliseconds;

            /// <summary>
            /// The default of 1000 ms is set through the property, so it also passes through
            /// CorrectSchedulingWaitTime.
            /// </summary>
            internal ActionSchedulerJobAdapter(string identifier)
                : base(identifier)
            {
                SchedulerWaitTimeInMilliseconds = 1000;
            }

            #region IActionSchedulerJob
            public int SchedulerWaitTimeInMilliseconds
            {
                get { return _schedulerWaitTimeInMilliseconds; }
                // Stores the corrected value, not the raw one, so reading the property back can
                // differ from what was assigned.
                set { _schedulerWaitTimeInMilliseconds = CorrectSchedulingWaitTime(value); }
            }
            #endregion

            #region SchedulerJob impl.
            /// <summary>
            /// The callback runs before the wait time is read, so a callback that sets
            /// SchedulerWaitTimeInMilliseconds changes the wait for this same cycle.
            /// </summary>
            public override void OnScheduling(out int waitTimeInMilliseconds)
            {
                InvokeOnScheduling();
                waitTimeInMilliseconds = this.SchedulerWaitTimeInMilliseconds;
            }
            #endregion

            #region IActionSchedulerJob impl.
            /// <summary>
            /// Each registration replaces the previous callback; passing null clears it.
            /// </summary>
            public void OnScheduling(Action< IActionSchedulerJob > onSchedulingAction)
            {
                _onScheduling = onSchedulingAction;
            }

            public void OnStarting(Action< IActionSchedulerJob > onStartingAction)
            {
                _onSchedulerStart = onStartingAction;
            }

            public void OnStopping(Action< IActionSchedulerJob > onStoppingAction)
            {
                _onSchedulerStop = onStoppingAction;
            }
            #endregion

            #region Overrides
            /// <summary>
            /// The base start logic runs before the script callback; on stopping the order is
            /// reversed, callback first, then base.OnStopping.
            /// </summary>
            protected override void OnStarting()
            {
                base.OnStarting();
                InvokeOnStarting();
            }

            protected override void OnStopping()
            {
                InvokeOnStopping();
                base.OnStopping();
            }
            #endregion

            #region Scheduler handler
            private void InvokeOnScheduling()
            {
                if(_onScheduling != null)
                {
                    _onScheduling(this);
                }
            }

            private void InvokeOnStarting()
            {
                if(_onSchedulerStart != null)
                {
                    _onSchedulerStart(this);
                }
            }

            private void InvokeOnStopping()
            {
                if(_onSchedulerStop != null)
                {
                    _onSchedulerStop(this);
                }
            }
            #endregion
        }
    }

}
