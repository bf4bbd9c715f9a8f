/*
 * Output worker at highest thread priority: it receives computed stage states from its channel,
 * has the engine's modules render each one and dispatch it at the state's counter time, then parks
 * it in a result pool. A timer handler scans the pool and passes every state whose counter time
 * has passed back to EngineCore.QueueStageState, which is how the states circulate, and it updates
 * an FPS estimate. The pool is shared by the processing loop and the timer handler, so both touch
 * it only under m_resultPoolMutex.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Torverex.Contracts.Internal.Engine;
using log4net;
using Torverex.Base;
using Torverex.Base.Threading;
using Torverex.Base.Timing;
using ITimer = Torverex.Base.Timing.ITimer;
using Torverex.Base.Utils;

namespace Torverex.OldRenderEngine.Engine.Core
{
    internal sealed class OutputThread : KpnProcess, IDisposable
    {
        private readonly List<IStageState> m_resultPool = new List<IStageState>();
        private readonly object m_resultPoolMutex = new object();
        private readonly ITimer m_tOutput = IoC.Get<ITimer>();
        private readonly ILog m_logger = LogManager.GetLogger("Torverex.OldRenderEngine.Engine.EngineCore");
        private int m_iFrameCounter;
        private long m_lLastTime;
        private readonly KpnChannel<IStageState> m_inputChannel;
        private readonly EngineCore m_core;
        private float m_fps;

        public OutputThread(EngineCore core)
            : base("Torverex Rendering Engine Output Thread", ThreadPriority.Highest)
        {
            m_core = core;
            m_inputChannel = CreateChannel<IStageState>();
        }

        public void  Dispose()
        {
            InputChannel.Dispose();
        }

        public KpnChannel<IStageState> InputChannel
        {
            get { return m_inputChannel; }
        }

        public EngineCore EngineCore
        {
            get { return m_core; }
        }

        public float Fps
        {
            get { return m_fps; }
            private set { m_fps = value; }
        }

        protected override void Process()
        {
            m_tOutput.Period = 1;
            m_tOutput.Tick += OnTimerTick;

            m_tOutput.Start();
            while (!IsTerminated)
            {
                try
                {
                    IStageState state = Receive<IStageState>(InputChannel);

                    if (null == state)
                    {
                        // A null state ends the loop, after which the timer is stopped.
                        break;
                    }
                    
                    EngineCore.RenderOutput(state);

                    long clocktime = EngineCore.ShowtimeToClocktime(state.OutputTime);
                    EngineCore.DispatchOutput(clocktime, state);

                    lock (m_resultPoolMutex)
                    {
                        m_resultPool.Add(state);
                    }
                }
                catch (Exception ex)
                {
                    m_logger.Error("Error in rendering worker! " + ex.Message, ex);

                    // The error is logged and reported, and the loop goes on with the next state
                    // unless the thread has been terminated.
                    EngineCore.ThreadErrorHandling();
                }
            }

            m_tOutput.Stop();
        }

        /// <summary>
        /// Hands states whose output time has passed back to the engine for the next calculation.
        /// </summary>
        private void OnTimerTick(object sender, EventArgs e)
        {
            long time = HighResolutionCounter.Microseconds;
            int index = 0;
            lock (m_resultPoolMutex)
            {
                // index advances only when a state stays in the pool, because RemoveAt shifts the
                // next entry into the current index.
                while (index < m_resultPool.Count)
                {
                    IStageState state = m_resultPool[index];
                    long realtime = EngineCore.ShowtimeToClocktime(state.OutputTime);
                    if (time >= realtime)
                    {
                        EngineCore.QueueStageState(state);

                        m_resultPool.RemoveAt(index);

                        // Fps is recomputed every 15 handed-back frames from the span since the
                        // frame that reset the counter: at 16666 µs per frame, d = 249990 and Fps
                        // = 1e6 / 249990 × 15 ≈ 60.
                        if (m_iFrameCounter == 15)
                        {
                            long d = realtime - m_lLastTime;
                            Fps = (float)(1e6 / d * 15.0);
                            m_iFrameCounter = 0;
                        }

                        if (0 == m_iFrameCounter)
                        {
                            m_lLastTime = realtime;
                        }

                        m_iFrameCounter++;
                    }
                    else
                    {
                        index++;
                    }
                }
            }
        }

    }
}
