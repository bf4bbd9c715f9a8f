using System;
using Torverex.Contracts;
using Torverex.Contracts.Scheduler;

namespace Torverex.Sympholight.Scripting.Api
{
    internal partial class Scheduler
    {

        #region Private members

        /// <summary>
        /// Holds a value defining a IActionSchedulerJob implementation.
        /// </summary>
        internal sealed class ActionSchedulerJob : SchedulerJob, IActionSchedulerJob
        {
            #region Private fields

            /// <summary>
            /// Holds a value defining the OnStarting action.
            /// </summary>
            Action<IActionSchedulerJob> _onStartingAction;

            /// <summary>
            /// Holds a value defining the OnStopping action.
            /// </summary>
            Action<IActionSchedulerJob> _onStoppingAction;

            /// <summary>
            /// Holds a value defining the OnScheduling action.
            /// </summary>
            Action<IActionSchedulerJob> _onSchedulingAction;

            /// <summary>
            /// Holds a value defining the wait time inbetween the OnScheduling actions.
            /// </summary>
            int _schedulerWaitTimeInMilliseconds;

            #endregion

            #region Public members

            /// <summary>
            /// <see cref="SchedulerJob"/>
            /// </summary>
            /// <param name="identifier"></param>
            internal ActionSchedulerJob(string identifier) : base(identifier)
            {
                // Set through the property rather than the field, so the default of 1000 ms also
                // passes through CorrectSchedulingWaitTime.
                SchedulerWaitTimeInMilliseconds = 1000;
            }

            /// <summary>
            /// Gets or sets the wait time inbetween OnScheduling calls.
            /// </summary>
            /// <remarks>See RDM Scheduler for more information.</remarks>
            ///<returns>Returns the wait time inbetween the OnScheduling calls in milliseconds.</returns>
            public int SchedulerWaitTimeInMilliseconds
            {
                get => _schedulerWaitTimeInMilliseconds;
                // Every assigned value passes through CorrectSchedulingWaitTime, so the stored
                // interval can differ from what the script assigned.
                set => _schedulerWaitTimeInMilliseconds = CorrectSchedulingWaitTime(value);
            }

            /// <summary>
            /// <see cref="SchedulerJob.OnScheduling(out int)"/>
            /// </summary>
            /// <remarks>See RDM Scheduler for more Information.</remarks>
            /// <param name="waitTimeInMilliseconds">The wait time inbetween this and the next OnScheduling calls in milliseconds.</param>
            public override void OnScheduling(out int waitTimeInMilliseconds)
            {
                // The action runs before the wait time is read, so an action that changes
                // SchedulerWaitTimeInMilliseconds affects the very next wait.
                invokeOnSchedulingAction();
                waitTimeInMilliseconds = SchedulerWaitTimeInMilliseconds;
            }

            /// <summary>
            /// Sets the  OnScheduling delegate to be called repeatedly.
            /// </summary>
            /// <remarks>See RDM Scheduler for more Information and an example.</remarks>
            /// <param name="onSchedulingAction">Code called with a fixed interval (see <see cref="IActionSchedulerJob.SchedulerWaitTimeInMilliseconds" />).</param>
            public void OnScheduling(Action<IActionSchedulerJob> onSchedulingAction)
            {
                // A later call replaces the previous action. Passing null makes each scheduling
                // tick do nothing.
                this._onSchedulingAction = onSchedulingAction;
            }

            /// <summary>
            /// <see cref="SchedulerJob.OnStarting()"/>.
            /// </summary>
            /// <remarks>See RDM Scheduler for more Information and an example.</remarks>
            /// <param name="onStartingAction">Code called only once before the first <see cref="IActionSchedulerJob.OnScheduling(Action{IActionSchedulerJob})"/> call.</param>
            public void OnStarting(Action<IActionSchedulerJob> onStartingAction)
            {
                this._onStartingAction = onStartingAction;
            }

            /// <summary>
            /// <see cref="SchedulerJob.OnStopping()"/>.
            /// </summary>
            /// <remarks>See RDM Scheduler for more Information and an example.</remarks>
            /// <param name="onStoppingAction">Code called only once when the job is stopping.</param>
            public void OnStopping(Action<IActionSchedulerJob> onStoppingAction)
            {
                this._onStoppingAction = onStoppingAction;
            }

            /// <summary>
            /// <see cref="SchedulerJob.OnStarting()"/>.
            /// </summary>
            protected override void OnStarting()
            {
                // The base start logic runs before the script action, and OnStopping reverses this
                // order, so script code runs only while the base state is set up.
                base.OnStarting();
                invokeOnStartingAction();
            }

            /// <summary>
            /// <see cref="SchedulerJob.OnStopping()"/>.
            /// </summary>
            protected override void OnStopping()
            {
                // The script action runs before the base stop logic, the mirror of OnStarting.
                invokeOnStoppingAction();
                base.OnStopping();
            }

            #endregion

            #region Internal Methods


            /// <summary>
            /// Invokes on the onSchedulingAction Action.
            /// </summary>
            void invokeOnSchedulingAction()
            {
                // A missing action is skipped, not an error.
                _onSchedulingAction?.Invoke(this);
            }

            /// <summary>
            /// Invokes on the onStartingAction Action.
            /// </summary>
            void invokeOnStartingAction()
            {
                _onStartingAction?.Invoke(this);
            }

            /// <summary>
            /// Invokes on the onStoppingAction Action.
            /// </summary>
            void invokeOnStoppingAction()
            {
                _onStoppingAction?.Invoke(this);
            }

            #endregion
        }

        #endregion
    }
}
