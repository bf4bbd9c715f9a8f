/*
 * Runs the engine's output stage on its own high-priority thread. Process takes each stage state
 * from the input channel, renders and dispatches it ahead of its clock time, and parks it in a
 * pending list. A timer with period 1 hands each pending state to EngineCore.Schedule once the
 * high-resolution clock reaches its output time, and updates the frame rate estimate. The pending
 * list is shared by both paths and guarded by one lock.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Torverex.Base.Threading;
using Torverex.Base.Timing;
using ITimer = Torverex.Base.Timing.ITimer;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.Engine;
using log4net;

namespace Torverex.OldRenderEngine.Engine.Core
{
	internal class OutputThread : KpnProcess, IDisposable
	{
		public OutputThread(EngineCore engineCore) : base("Output Thread", ThreadPriority.Highest)
		{
			EngineCore = engineCore;
			InputChannel = CreateChannel<IStageState>();
		}

		public void Dispose()
		{
			InputChannel.Dispose();
		}

		public KpnChannel<IStageState> InputChannel { get; }

		public EngineCore EngineCore { get; }

		public float Fps { get; private set; }

		protected override void Process()
		{
			_updateTimer.Period = 1;
			_updateTimer.Tick += HandleTimerTick;
			_updateTimer.Start();
			while (!IsTerminated)
			{
				try
				{
					IStageState receive = Receive(InputChannel);
					// A null item ends the loop, after which the timer is stopped.
					if (receive == null)
					{
						break;
					}
					EngineCore.RenderOutput(receive);
					long time = EngineCore.ShowtimeToClocktime(receive.OutputTime);
					EngineCore.DispatchOutput(time, receive);
					lock (_syncObject)
					{
						_pending.Add(receive);
					}
				}
				catch (Exception e)
				{
					_log.Error("Engine Output thread has stopped working: " + e.Message, e);
					EngineCore.NotifyFailed();
				}
			}
			_updateTimer.Stop();
		}

		private void HandleTimerTick(object sender, EventArgs e)
		{
			long microseconds = HighResolutionCounter.Microseconds;
			int i = 0;
			lock (_syncObject)
			{
				while (i < _pending.Count)
				{
					IStageState stageState = _pending[i];
					long time = EngineCore.ShowtimeToClocktime(stageState.OutputTime);
					// Output times are compared against HighResolutionCounter.Microseconds, so
					// they are clock times in microseconds.
					if (microseconds >= time)
					{
						EngineCore.Schedule(stageState);
						_pending.RemoveAt(i);
						// Every 15 scheduled states, the rate is 15 divided by the time since the
						// first of them. For example, 500000 microseconds elapsed gives 1000000 /
						// 500000 * 15 = 30 frames per second.
						if (_fpsCount == 15)
						{
							long elapsed = time - _fpsStart;
							Fps = (float)(1000000.0 / elapsed * 15.0);
							_fpsCount = 0;
						}
						if (_fpsCount == 0)
						{
							_fpsStart = time;
						}
						_fpsCount++;
					}
					else
					{
						// The index advances only when nothing was removed, because RemoveAt
						// shifts the next item into slot i.
						i++;
					}
				}
			}
		}

		private int _fpsCount;

		private long _fpsStart;

		private readonly List<IStageState> _pending = new List<IStageState>();

		private readonly object _syncObject = new object();

		private readonly ITimer _updateTimer = Base.IoC.Get<ITimer>();

		private readonly ILog _log = LogManager.GetLogger("Log", "Core");
	}
}
