/*
 * Drives the controller's wait-for-external-change state around a FIFO of frame-level requests.
 * Adding a task to the FIFO wakes the engine at once. Each completed cycle with no pending work
 * either ends waiting, when StopIfInstantTaskListIsEmpty is set, or counts idle cycles and forces
 * a wake-up on every 500th. Restart re-enables the bus signal and leaves the waiting state only
 * when tasks exist or when 2500 ms have passed since the first idle Restart. m_ExtendedWaiting,
 * shared by Restart and the cycle handler, holds that start time; DateTime.MinValue means no timer
 * is running.
 */
using Torverex.Devices.Abstract.Rdm.Internal.Client;
using Torverex.Devices.Abstract.Rdm.Internal.Controller.Discovery;
using Torverex.Devices.Abstract.Rdm.Internal.Controller.Discovery.Schemes;
using Torverex.Devices.Rdm.Logic.Scheduler;
using System;
using System.Collections.Generic;

namespace Torverex.Devices.Abstract.Rdm.Internal.Controller
{
    internal sealed class RdmControllerEngine : RdmDiscoveryBase
    {
        private static int s_CastleResetNumber;

        private readonly StateWaitForExternalChange m_WaitForExternalChangeState;

        private readonly RdmPortContext m_Context;

        private readonly FrameLevelTaskFiFo m_FrameLevelTaskFiFo = new FrameLevelTaskFiFo();

        /// <summary>
        /// Counts idle cycles, wrapping to 0 after 499.
        /// </summary>
        private int m_LevelResetCounter;

        private bool m_StopIfInstantTaskListIsEmpty;

        private bool m_NotifyRoundCompletedAfterInstantTaskListIsEmpty;

        private DateTime m_ExtendedWaiting = DateTime.MinValue;

        public JSMStateMachine StateMachine => m_WaitForExternalChangeState;

        public bool StopIfInstantTaskListIsEmpty
        {
            get
            {
                return m_StopIfInstantTaskListIsEmpty;
            }
            set
            {
                m_StopIfInstantTaskListIsEmpty = value;
            }
        }

        public bool NotifyRoundCompletedAfterInstantTaskListIsEmpty
        {
            get
            {
                return m_NotifyRoundCompletedAfterInstantTaskListIsEmpty;
            }
            set
            {
                m_NotifyRoundCompletedAfterInstantTaskListIsEmpty = value;
            }
        }

        public RdmControllerEngine(StateWaitForExternalChange stateWaitForExternalChange, RdmPortContext context)
        {
            m_WaitForExternalChangeState = stateWaitForExternalChange;
            m_Context = context;
            m_WaitForExternalChangeState.CycleCompleted += Instance_CycleCompleted;
            StopIfInstantTaskListIsEmpty = false;
            NotifyRoundCompletedAfterInstantTaskListIsEmpty = false;
            m_FrameLevelTaskFiFo.TaskAdded += FrameLevelRequestsTaskFiFo_TaskAdded;
        }

        public void Restart()
        {
            m_Context.EnableBusSignal();
            bool isEmpty = !m_FrameLevelTaskFiFo.HasTasks;
            // The idle timer starts only on the first Restart that finds the FIFO without tasks.
            if (isEmpty && m_FrameLevelTaskFiFo.IsEmpty && m_ExtendedWaiting == DateTime.MinValue)
            {
                m_ExtendedWaiting = DateTime.Now;
            }
            // Example: the first idle Restart at time t stores t. Later Restarts before t plus
            // 2500 ms only enable the bus signal, and one at or after t plus 2500 ms stops
            // waiting. If tasks are present, waiting stops immediately.
            if (DateTime.Now >= m_ExtendedWaiting.AddMilliseconds(2500.0) && m_ExtendedWaiting != DateTime.MinValue || !isEmpty)
            {
                m_WaitForExternalChangeState.StopWaitingForExternalChanges();
                m_StopIfInstantTaskListIsEmpty = false;
                m_Context.EnableBusSignal();
            }
        }

        public void AddInstantTask(FrameLevelRequestItem task, RdmSchedulerPriority priority)
        {
            try
            {
                // An ArgumentException from the FIFO is swallowed, so a rejected task is dropped
                // silently; the other overloads pass the FIFO's result or exception through.
                m_FrameLevelTaskFiFo.AddTask(task, priority);
            }
            catch (ArgumentException)
            {
            }
        }

        public bool AddInstantTask(FrameLevelRequestItem task)
        {
            return m_FrameLevelTaskFiFo.AddTask(task);
        }

        public void AddInstantTask(IEnumerable<FrameLevelRequestItem> tasks)
        {
            m_FrameLevelTaskFiFo.AddTasks(tasks);
        }

        public void EnqueueRequest(FrameLevelRequestItem task, RdmSchedulerPriority priority)
        {
            m_FrameLevelTaskFiFo.EnqueueTask(task, priority);
        }

        public bool EnqueueRequest(FrameLevelRequestItem task)
        {
            return m_FrameLevelTaskFiFo.EnqueueTask(task);
        }

        private void Instance_CycleCompleted(object sender, EventArgs e)
        {
            // A finished cycle clears the idle timer, so the next Restart starts a new 2500 ms
            // window.
            m_ExtendedWaiting = DateTime.MinValue;
            if (m_FrameLevelTaskFiFo.HasPendingTasks)
            {
                return;
            }
            m_LevelResetCounter++;
            // Example: after 499 idle cycles the counter is 499; the next cycle makes it 500 % 500
            // = 0, which forces a wake-up with notification.
            m_LevelResetCounter %= 500;
            if (!StopIfInstantTaskListIsEmpty)
            {
                if (m_LevelResetCounter == 0)
                {
                    m_Context.Engine.StopWaitingForExternalChanges(true);
                }
            }
            else
            {
                // A one-shot stop: the flag and counter are cleared, and waiting ends with
                // notification set by NotifyRoundCompletedAfterInstantTaskListIsEmpty.
                m_LevelResetCounter = 0;
                StopIfInstantTaskListIsEmpty = false;
                m_Context.Engine.StopWaitingForExternalChanges(NotifyRoundCompletedAfterInstantTaskListIsEmpty);
            }
        }

        private void FrameLevelRequestsTaskFiFo_TaskAdded(object sender, ushort parameterId)
        {
            // New work cancels a pending one-shot stop and restarts the idle count before waking
            // the engine.
            StopIfInstantTaskListIsEmpty = false;
            m_LevelResetCounter = 0;
            m_Context.Engine.StopWaitingForExternalChanges(true);
        }
    }
}
