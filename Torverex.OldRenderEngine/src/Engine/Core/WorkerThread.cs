/*
 * Runs one pool thread that takes ready hosts, runs them and reports each result back: a
 * completion releases waiting hosts and a failure is passed on to them. The loop ends when GetWork
 * returns null, which Stop relies on.
 */
using System;
using System.Linq;
using System.Threading;

namespace Torverex.OldRenderEngine.Engine.Core
{
  internal sealed class WorkerThread
  {
    #region Private Fields

    private readonly TaskPool m_taskPool;
    private readonly Thread m_thread;

    #endregion

    #region Constructors

    public WorkerThread(TaskPool taskPool, int id)
    {
      m_taskPool = taskPool;
      m_thread = new Thread(Run);
      m_thread.Name = String.Format("WorkerThread{0}", id);
      m_thread.Start();
    }

    #endregion

    public void Run()
    {
      while (true)
      {
        TaskHost taskHost = m_taskPool.GetWork();
        if (taskHost == null)
          break;

        taskHost.Run();
        switch (taskHost.State)
        {
          case TaskState.Complete:
            m_taskPool.CompleteDependency(taskHost);
            break;
          case TaskState.Failed:
            m_taskPool.CompleteWork(taskHost);
            break;
        }
      }
    }

    /// <summary>
    /// Blocks until the loop has ended.
    /// </summary>
    public void Stop()
    {
      m_thread.Join();
    }

  }
}
