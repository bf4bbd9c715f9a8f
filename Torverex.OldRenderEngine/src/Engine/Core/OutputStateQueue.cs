/*
 * Runs a high-priority process that takes stage states from its input channel and either forwards
 * them to OutputQueue or returns them to the engine pool. While paused, received states are held
 * in a list instead of being forwarded, and Resume hands all of them back to the pool rather than
 * sending them. Forwarded states get a rendering timestamp first, and OutputQueue must be assigned
 * before unpaused states arrive, since Send is called on it directly.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Torverex.Base;
using Torverex.Base.Threading;
using Torverex.Base.Utils;
using log4net;

namespace Torverex.OldRenderEngine.Engine.Core
{
    /// <summary>
    /// Implementation of a the OutputStateQueue
    /// </summary>
    internal sealed class OutputStateQueue : KpnProcess, IDisposable
    {
        private readonly KpnChannel<StageState> _inputChannel;
        private readonly EngineCore _renderEngine;
        /// <summary>
        /// States received while paused; guarded by _syncRoot and emptied only by Resume.
        /// </summary>
        private readonly List<StageState> _itemSource = new List<StageState>();
        private readonly object _syncRoot = new object();
        /// <summary>
        /// Written under _syncRoot by Pause and Resume and read under it in Process, so each state
        /// is either parked or sent on, never both.
        /// </summary>
        private volatile bool _suspended;
        private readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private KpnChannel<StageState> _outputQueue;
        
        /// <summary>Constructor</summary>
        public OutputStateQueue(EngineCore renderEngine)
            : base("RenderQueue-StandardMode", ThreadPriority.Highest)
        {
            _renderEngine = renderEngine;
            _inputChannel = CreateChannel<StageState>();
        }

        /// <summary>Disposes the input channel</summary>
        public void Dispose()
        {
            InputChannel.Dispose();
        }

        /// <summary>Gets the output queue</summary>
        public KpnChannel<StageState> OutputQueue
        {
            get { return _outputQueue; }
            set { _outputQueue = value; }
        }

        /// <summary>Gets the input queue</summary>
        public KpnChannel<StageState> InputChannel => _inputChannel;

        /// <summary>Pauses</summary>
        public void Pause()
        {
            lock (_syncRoot)
            {
                _suspended = true;
            }
        }

        /// <summary>Resumes</summary>
        public void Resume()
        {
            lock (_syncRoot)
            {
                // Resume on a queue that is not paused does nothing; parked states go back to the
                // pool, so none of them is ever sent.
                if (_suspended)
                {
                    foreach (var item in _itemSource)
                    {
                        _renderEngine.ReturnStateToPool(item);
                    }
                    _itemSource.Clear();
                    _suspended = false;
                }
            }
        }

        /// <summary>Executor function</summary>
        protected override void Process()
        {
            while (!IsTerminated)
            {
                try
                {
                    var item = Receive(InputChannel);

                    // A null item ends the loop and so the process, just as termination does.
                    if (item == null)
                    {
                        break;
                    }

                    Monitor.Enter(_syncRoot);
                    if (_suspended)
                    {
                        _itemSource.Add(item);
                        Monitor.Exit(_syncRoot);
                    }
                    else
                    {
                        // The lock is released before the timing work, so Pause and Resume only
                        // wait for the suspended check and the list add.
                        Monitor.Exit(_syncRoot);

                        // get the absolute render time given the current time base
                        var clockTime = item.OutputTime;
                        var absoluteRenderTime = _renderEngine.CalculateOutputTime(clockTime);

                        // Drops states whose time left until output is below the combined latency:
                        // output at 10000, now 4000 and latencies 3000 + 4000 give 6000 < 7000, so
                        // the state returns to the pool.
                        if ((absoluteRenderTime - HighResolutionCounter.MicrosValue) < (_renderEngine.OutputLatency + _renderEngine.MinRenderLatency))
                        {
                            _renderEngine.ReturnStateToPool(item);
                        }
                        else
                        {
                            // add the rendered event stamps
                            _renderEngine.ApplyRenderingTimestamp(item);
                            OutputQueue.Send(item);
                        }
                    }
                }
                catch (Exception err)
                {
                    // Errors are logged and flag the engine, and the loop carries on with the next
                    // item.
                    _log.Error("Output device sink failed: " + err.Message, err);
                    _renderEngine.SetRenderingErrorState();
                }
            }
        }
    }
}
