using System;
using System.Collections.Generic;
using Torverex.Devices.Rdm.Logic.Scheduler;
using Torverex.Devices.Rdm.Logic.Scheduler.Tasks;
using Torverex.Devices.Rdm.StateMachine;

namespace Torverex.Devices.Rdm.Logic.DiscoveryTypes
{
    /// <summary>
    /// Reads parameter values by running scheduled tasks. It returns the port to standard discovery
    /// when the task list is empty, when a request gets no response within the timeout, or after
    /// 500 responses.
    /// </summary>
    class SchedulerBasedDiscoveryType : IDiscoveryType
    {
        /// <summary>
        /// The response counter wraps at this value. It forces a standard discovery round after
        /// every 500 responses received while no instant tasks are pending.
        /// </summary>
        private const int MaxParameterSchedulerSteps = 500;
        /// <summary>
        /// A request with no response after 2500 ms counts as lost, and the port falls back to
        /// standard discovery.
        /// </summary>
        private const double RequestTimeoutMilliseconds = 2500d;
        private readonly RdmScheduler _scheduler = new RdmScheduler();
        private readonly RdmParameterValuesDiscoveryState _parameterDiscoveryState;
        private readonly RdmPortDevice _portDevice;
        /// <summary>
        /// MinValue means no request is waiting for a response. The timeout check below relies on
        /// this.
        /// </summary>
        private DateTime _lastRequestTime = DateTime.MinValue;
        private int _stepCounter;

        public SchedulerBasedDiscoveryType(RdmParameterValuesDiscoveryState parameterDiscoveryState, RdmPortDevice portDevice)
        {
            _parameterDiscoveryState = parameterDiscoveryState;
            _portDevice = portDevice;
            _parameterDiscoveryState.ResponseReceived += HandleResponseReceived;
            // With both flags false, the scheduler keeps running until the timeout, an empty task
            // list, a counter wrap or a completed round.
            StopIfInstantTaskListIsEmpty = false;
            NotifyRoundCompletedAfterInstantTaskListIsEmpty = false;
            _scheduler.SchedulerRoundCompleted += HandleSchedulerSchedulerRoundCompleted;
        }

        /// <summary>
        /// The StateMachine property is used by the DiscoveryTypeContext to recognize 
        /// which state the current discoveryType links to.
        /// </summary>
        public RdmDiscoveryStateBase StateMachine => _parameterDiscoveryState;

        /// <summary>
        /// If this property is set to true, the SchedulerBasedDiscoveryType will call 
        /// Engine.StartStandardDiscovery once no instant task is remaining.
        /// </summary>
        public bool StopIfInstantTaskListIsEmpty { get; set; }

        /// <summary>
        /// If this property is set to true, the SchedulerBasedDiscoveryType will call 
        /// Engine.StartStandardDiscovery(true)
        /// </summary>
        public bool NotifyRoundCompletedAfterInstantTaskListIsEmpty { get; set; }

        /// <summary>
        /// The Process method is used to process the SchedulerBasedDiscoveryType.
        /// </summary>
        public void Process()
        {
            // The current state runs before the next task is sent, so a pending response is
            // handled first.
            _portDevice.Context.ProcessState();
            var taskListIsEmpty = _scheduler.IsEmpty;

            if (!taskListIsEmpty)
            {
                if (_scheduler.ProcessTask())
                {
                    // The clock starts only when a task actually sent a request.
                    _lastRequestTime = DateTime.Now;
                }
            }

            var timeElapsedSinceLastRequest = _lastRequestTime.AddMilliseconds(RequestTimeoutMilliseconds);
            
            // The MinValue check keeps an idle type from timing out. An empty list at the start of
            // this call switches back at once.
            if ((DateTime.Now >= timeElapsedSinceLastRequest &&
                 _lastRequestTime != DateTime.MinValue) || taskListIsEmpty)
            {
                _portDevice.Engine.StartStandardDiscovery(true);
                // The flag is cleared so a response arriving after the switch does not trigger a
                // second switch.
                StopIfInstantTaskListIsEmpty = false;
                // Runs the newly set standard discovery state in the same call instead of waiting
                // a cycle.
                _portDevice.Context.ProcessState();
            }
        }

        #region ## Methods that access methods of the scheduler ##

        /// <summary>
        /// This method schedules a certain task with a specific priority.
        /// </summary>
        /// <param name="task">The task which should be scheduled.</param>
        /// <param name="priority">The priority with which the task should be scheduled.</param>
        public void ScheduleTask(RdmSchedulerTaskBase task, RdmSchedulerPriority priority)
        {
            // Every ArgumentException from the scheduler is swallowed, so callers can schedule
            // without checking Contains first.
            try
            {
                _scheduler.ScheduleTask(task, priority);
            }
            catch (ArgumentException)
            {
                // Ignore task already scheduled exceptions.
            }
        }

        /// <summary>
        /// This method removes a certain task from the scheduler.
        /// </summary>
        /// <param name="task">The task which should be removed from the scheduler.</param>
        /// <returns>Returns true, if the task was successfully removed, otherwise false.</returns>
        public bool RemoveTask(RdmSchedulerTaskBase task)
        {
            return _scheduler.RemoveTask(task);
        }

        /// <summary>
        /// This method removes multiple tasks from the scheduler.
        /// </summary>
        /// <param name="tasks">The tasks which should be removed from the scheduler.</param>
        public void RemoveTasks(IEnumerable<RdmSchedulerTaskBase> tasks)
        {
            _scheduler.RemoveTasks(tasks);
        }

        /// <summary>
        /// This method updates the priority of a task.
        /// </summary>
        /// <param name="task">The task for which the priority should be updated.</param>
        /// <param name="priority">The new priority of the task.</param>
        public void UpdatePriority(RdmSchedulerTaskBase task, RdmSchedulerPriority priority)
        {
            _scheduler.UpdatePriority(task, priority);
        }

        /// <summary>
        /// This method checks, whether the scheduler contains a certain task.
        /// </summary>
        /// <param name="task">The task which should be searched for in the scheduler.</param>
        /// <returns>Returns true, if the task could be found, otherwise false.</returns>
        public bool Contains(RdmSchedulerTaskBase task)
        {
            return _scheduler.Contains(task);
        }

        #endregion

        #region ### Private event handlers or callback methods that are used in the class ###

        /// <summary>
        /// This method handles the current response and marks the time of the response.
        /// </summary>
        /// <param name="sender">The instance of the parameter value discovery state machine.</param>
        /// <param name="eventArgs">The event arguments.</param>
        private void HandleResponseReceived(object sender, EventArgs eventArgs)
        {
            // A response ends the wait, which stops the timeout in Process from firing.
            _lastRequestTime = DateTime.MinValue;
            // Responses are counted only while no instant task is pending, so instant tasks are
            // never cut off by a wrap.
            if (!_scheduler.HasInstantTasks)
            {
                // Example: with the counter at 499, (499 + 1) % 500 gives 0, and the branch below
                // starts standard discovery.
                _stepCounter = (_stepCounter + 1) % MaxParameterSchedulerSteps;

                if (StopIfInstantTaskListIsEmpty)
                {
                    // The counter is reset so the next scheduler phase gets a full 500 responses.
                    _stepCounter = 0;
                    StopIfInstantTaskListIsEmpty = false;
                    _portDevice.Engine.StartStandardDiscovery(
                        signalDiscoveryCompletedEvent: NotifyRoundCompletedAfterInstantTaskListIsEmpty);
                }
                else if (_stepCounter == 0)
                {
                    _portDevice.Engine.StartStandardDiscovery(
                        signalDiscoveryCompletedEvent: true);
                }
            }
        }

        /// <summary>
        /// A finished scheduler round ends this phase the same way a counter wrap does, with the
        /// round-completed notification.
        /// </summary>
        private void HandleSchedulerSchedulerRoundCompleted(object sender, ushort e)
        {
            StopIfInstantTaskListIsEmpty = false;
            _stepCounter = 0;
            _portDevice.Engine.StartStandardDiscovery(signalDiscoveryCompletedEvent:true);
        }
        #endregion
    }
}
