/*
 * Runs one worker thread that takes tasks from the pool until the pool returns null. It runs each
 * task and then reports it as complete or failed according to its state; tasks in any other state
 * are not reported. Join waits for the thread to end.
 */
using System.Threading;

namespace Torverex.OldRenderEngine.Engine.Core
{
	internal class TaskPoolWorker
	{
		public TaskPoolWorker(TaskPool owner, int index)
		{
			_pool = owner;
			_thread = new Thread(Run)
			{
				Name = string.Format("Sympholight Task Pool Worker {0}", index)
			};
			_thread.Start();
		}

		public void Run()
		{
			while (true)
			{
				TaskHost nextTask = _pool.GetNextTask();
				if (nextTask == null)
				{
					break;
				}
				nextTask.Run();
				switch (nextTask.State)
				{
				case TaskState.Complete:
					_pool.NotifyComplete(nextTask);
					continue;
				case TaskState.Failed:
					break;
				default:
					continue;
				}
				_pool.NotifyFailed(nextTask);
			}
		}

		public void Join()
		{
			_thread.Join();
		}

		private readonly TaskPool _pool;

		private readonly Thread _thread;
	}
}
