/*
 * Consumes stage states on a high-priority process, prepares their details and absolute
 * timestamps, and keeps them in a list until their clock time is reached. A timer with period 1,
 * started when Process begins and stopped when it ends, scans that list, returns each due state to
 * the engine pool and measures the rate at which states fall due as Fps. The list is shared
 * between Process and the tick handler, and every access to it goes through _syncRoot.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Torverex.Base;
using Torverex.Base.Threading;
using Torverex.Base.Timing;
using ITimer = Torverex.Base.Timing.ITimer;
using Torverex.Base.Utils;
using log4net;

namespace Torverex.OldRenderEngine.Engine.Core
{
    /// <summary>
    /// Render queue for the watching mode
    /// </summary>
    internal sealed class RenderStateQueue : KpnProcess, IDisposable
    {
        private readonly List<StageState> _clockEvents = new List<StageState>();
        private readonly object _syncRoot = new object();
        private readonly ITimer _timer = IoC.Get<ITimer>();
        /// <summary>
        /// Counts due states since the last Fps update; with _firstMicrosValue it spans 15
        /// intervals between due times.
        /// </summary>
        private int _counter;
        private readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private long _firstMicrosValue;
        private readonly KpnChannel<StageState> _inputChannel;
        private readonly EngineCore _engineCore;
        private float _fps;

        /// <summary>Constructor</summary>
        public RenderStateQueue(EngineCore engineCore)
            : base("RenderQueue-WatchingMode", ThreadPriority.Highest)
        {
            _engineCore = engineCore;
            _inputChannel = CreateChannel<StageState>();
        }

        public void Dispose()
        {
            InputChannel.Dispose();
        }

        /// <summary>Gets the input queue</summary>
        public KpnChannel<StageState> InputChannel => _inputChannel;

        /// <summary>Gets the engine core</summary>
        public EngineCore EngineCore => _engineCore;

        public float Fps
        {
            get { return _fps; }
            private set { _fps = value; }
        }

        /// <summary>Main process executor function</summary>
        protected override void Process()
        {
            // The timer is tied to the lifetime of Process: started before the receive loop and
            // stopped after it.
            _timer.Period = 1;
            _timer.Tick += _timerTick;
            _timer.Start();

            while (!IsTerminated)
            {
                try
                {
                    var item = Receive(InputChannel);

                    if (item == null)
                    {
                        break;
                    }

                    // Prepare detail data for rendering
                    EngineCore.PrepareStateDetails(item);

                    var absoluteOutputTime = EngineCore.ShowtimeToClocktime(item.OutputTime);
                    EngineCore.SetAbsoluteTimestamp(absoluteOutputTime, item);

                    // The tick handler walks and removes from the same list, so adds must hold the
                    // same lock.
                    lock (_syncRoot)
                    {
                        _clockEvents.Add(item);
                    }
                }
                catch (Exception err)
                {
                    _log.Error("Pushing output failed: " + err.Message, err);
                    EngineCore.SetRenderingErrorState();
                }
            }

            _timer.Stop();
        }

        private void _timerTick(object sender, EventArgs e)
        {
            var ticks = HighResolutionCounter.MicrosValue;

            var i = 0;
            lock (_syncRoot)
            {
                // i advances only when an item stays, because RemoveAt shifts the next item into
                // slot i.
                while (i < _clockEvents.Count)
                {
                    var item = _clockEvents[i];
                    var absoluteItemTime = EngineCore.ShowtimeToClocktime(item.OutputTime);

                    // Uses the time read at tick start, so a state that falls due during the scan
                    // waits for the next tick.
                    if (ticks >= absoluteItemTime)
                    {
                        EngineCore.ReturnStateToPool(item);

                        _clockEvents.RemoveAt(i);

                        // After 15 counted states, the next one closes 15 intervals since
                        // _firstMicrosValue: a span of 500000 gives 1000000 / 500000 * 15 = 30.
                        if (_counter == 15)
                        {
                            var diffTime = absoluteItemTime - _firstMicrosValue;
                            Fps = (float)(1000.0 * 1000.0 / diffTime * 15);
                            _counter = 0;
                        }

                        // Also runs right after a reset, so the state that produced the reading
                        // starts the next span.
                        if (_counter == 0)
                        {
                            _firstMicrosValue = absoluteItemTime;
                        }

                        _counter++;
                    }
                    else
                    {
                        ++i;
                    }
                }
            }
        }
    }
}
