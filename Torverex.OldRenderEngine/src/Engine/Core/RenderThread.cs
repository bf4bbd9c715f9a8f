/*
 * Runs the render stage on its own high-priority thread. Each stage state from the input channel
 * is handled in one of three ways: held while paused, handed back to the engine's queue when its
 * clock time is too close, or processed through EngineCore and sent to OutputQueue. Continue
 * requeues the held states in arrival order and then resumes. OutputQueue has to be set before
 * states arrive.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Torverex.Base.Threading;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.Engine;
using log4net;

namespace Torverex.OldRenderEngine.Engine.Core
{
	internal class RenderThread : KpnProcess, IDisposable
	{
		public RenderThread(EngineCore owner) : base("Render Thread", ThreadPriority.Highest)
		{
			_player = owner;
			InputChannel = CreateChannel<IStageState>();
		}

		public void Dispose()
		{
			InputChannel.Dispose();
		}

		public KpnChannel<IStageState> OutputQueue { get; set; }

		public KpnChannel<IStageState> InputChannel { get; }

		public void Pause()
		{
			lock (_pauseState)
			{
				_paused = true;
			}
		}

		public void Continue()
		{
			lock (_pauseState)
			{
				if (_paused)
				{
					foreach (IStageState buffer in _pendingBuffers)
					{
						_player.QueueStageState(buffer);
					}
					_pendingBuffers.Clear();
					_paused = false;
				}
			}
		}

		protected override void Process()
		{
			while (!IsTerminated)
			{
				try
				{
					IStageState stageState = Receive(InputChannel);
					if (stageState == null)
					{
						break;
					}
					// Monitor is used instead of lock so the lock can be released before
					// processing, and Pause and Continue do not wait on a frame.
					Monitor.Enter(_pauseState);
					if (_paused)
					{
						_pendingBuffers.Add(stageState);
						Monitor.Exit(_pauseState);
					}
					else
					{
						Monitor.Exit(_pauseState);
						long outputTime = stageState.OutputTime;
						long clockTime = _player.CalculateOutputTime(outputTime);
						// If the time left before output is less than output latency plus minimum
						// render latency, the state is requeued rather than processed; for
						// example, 8000 left against 5000 plus 4000 requeues it.
						if (clockTime - HighResolutionCounter.Microseconds < _player.OutputLatency + _player.MinRenderLatency)
						{
							_player.QueueStageState(stageState);
						}
						else
						{
							_player.ProcessStageState(stageState);
							OutputQueue.Send(stageState);
						}
					}
				}
				catch (Exception e)
				{
					_log.Error("Engine Render thread has stopped working: " + e.Message, e);
					_player.ThreadErrorHandling();
				}
			}
		}

		private readonly EngineCore _player;

		private volatile bool _paused;

		private readonly object _pauseState = new object();

		private readonly List<IStageState> _pendingBuffers = new List<IStageState>();

		private readonly ILog _log = LogManager.GetLogger("Log", "Core");
	}
}
