/*
 * Runs pool tasks on a dedicated thread that starts in the constructor and is named from the
 * worker index. Run takes TaskHost values from the pool's H until it gets null, runs each one, and
 * reports Complete and Failed tasks back to the pool through separate calls. Join waits for the
 * thread to end.
 */
using System.Threading;
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Effects.Engine;
using Torverex.OldRenderEngine.Engine.Core;

namespace Torverex.OldRenderEngine
{
    internal sealed class EffectWorker
    {
        private readonly TaskPool taskPool;
        private readonly Thread thread;

        #region Construction/Destruction
        public EffectWorker(TaskPool pool, int index)
        {
            taskPool = pool;

            thread = new Thread(Run) { Name = string.Format(OYE.H(3623), index) };
            thread.Start();
        }
        #endregion

        #region Class interface
        public void Run()
        {
            while (true)
            {
                TaskHost task;

                task = taskPool.H();

                if (task == null)
                {
                    break;
                }

                task.H();

                // Tasks left in any other state are not passed back to the pool.
                switch (task.State)
                {
                    case TaskState.Complete:
                        taskPool.I(task);
                        break;
                    case TaskState.Failed:
                        taskPool.E(task);
                        break;
                }
            }
        }
        #endregion

        #region Methods
        public void Join()
        {
            thread.Join();
        }
        #endregion
    }
}
