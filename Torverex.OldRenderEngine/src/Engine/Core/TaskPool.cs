/*
 * Runs tasks on its own worker threads in dependency order. CreateTask queues a host that is
 * already Ready and parks the others in a waiting list. When a worker finishes a host,
 * CompleteDependency moves waiting hosts that became Ready to the ready queue, and CompleteWork
 * fails and drops the hosts that depend, directly or through others, on a failed one. The ready
 * queue has its own lock and a manual-reset event that stays set while work or a stop is pending,
 * and m_lock guards the waiting list.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Torverex.OldRenderEngine.Engine.Core
{
  public class TaskPool
  {
    #region Private Fields

    private readonly object m_startStateLock = new object();
    private readonly object m_lock = new object();
    private readonly object m_readyTasksLock = new object();
    private readonly Queue<TaskHost> m_readyTasks = new Queue<TaskHost>();
    private readonly ManualResetEvent m_readyTasksEvent = new ManualResetEvent(false);
    private readonly List<TaskHost> m_waitingTasks = new List<TaskHost>();
    private readonly List<WorkerThread> m_workerThreads = new List<WorkerThread>();

    private volatile bool m_isStarted;

    #endregion

    /// <summary>
    /// Read without a lock.
    /// </summary>
    public int WorkerCount
    {
      get { return m_workerThreads.Count; }
    }
    #region Public Pool Members

    public TaskPool()
    {
    }

    public void Start()
    {
      Start(Environment.ProcessorCount);
    }

    /// <summary>
    /// Ignored when already started or when workerCount is zero or negative; worker ids start at 1.
    /// </summary>
    public void Start(int workerCount)
    {
      lock (m_startStateLock)
      {
        if (!m_isStarted && workerCount > 0)
        {
          m_isStarted = true;
          for (int i = 0; i < workerCount; i++)
          {
            StartWorker(i + 1);
          }
        }
      }
    }

    public void Stop()
    {
      lock (m_lock)
      {
        lock (m_readyTasksLock)
        {
          while (m_readyTasks.Count > 0)
          {
            TaskHost task = m_readyTasks.Dequeue();
            task.Cancel();
          }
        }
        // The event is left set with an empty queue, so each worker's GetWork returns null and its
        // loop ends, which lets the Join calls below return.
        m_readyTasksEvent.Set();
        for (int i = 0; i < m_waitingTasks.Count; i++)
        {
          m_waitingTasks[i].Cancel();
        }
        m_waitingTasks.Clear();
      }

      lock (m_startStateLock)
      {
        if (m_isStarted)
        {
          foreach (WorkerThread worker in m_workerThreads)
          {
            worker.Stop();
          }
          m_workerThreads.Clear();
          m_isStarted = false;
        }
        // Reset only when nothing was queued meanwhile, so tasks added during the stop still wake
        // a worker.
        lock (m_readyTasksLock)
        {
          if (m_readyTasks.Count == 0)
          {
            m_readyTasksEvent.Reset();
          }
        }
      }
    }

    public TaskHost CreateTask(ITask task, TaskHost[] dependencies)
    {
      TaskHost taskHost = new TaskHost(task, dependencies);
      // Dependency states are read under the same lock that workers take to report completions. A
      // dependency that is already Complete is counted here. One that completes later is reported
      // by CompleteDependency after this host is in the waiting list, and the Done flag keeps a
      // dependency seen both ways from counting twice.
      lock (m_lock)
      {
        if (dependencies != null)
        {
          for (int i = 0; i < dependencies.Length && taskHost.State != TaskState.Failed; i++)
          {
            TaskHost dependency = dependencies[i];
            switch (dependency.State)
            {
              case TaskState.Complete:
                taskHost.CompleteDependency(dependency);
                break;
              case TaskState.Failed:
                taskHost.DependencyFailed(dependency);
                break;
            }
          }
        }
        // A host that failed here goes into neither list; its event is already set.
        if (taskHost.State == TaskState.Ready)
        {
          EnqueueReadyTask(taskHost);
        }
        else if (taskHost.State == TaskState.Waiting)
        {
          this.m_waitingTasks.Add(taskHost);
        }
      }
      return taskHost;
    }
    #endregion

    #region Internal Pool Members

    internal void DestroyTask(TaskHost task)
    {
      lock (m_lock)
      {
        m_waitingTasks.Remove(task);
      }
    }

    internal TaskHost GetWork()
    {
      m_readyTasksEvent.WaitOne();
      lock (m_readyTasksLock)
      {
        int count = m_readyTasks.Count;
        TaskHost task = count > 0 ? m_readyTasks.Dequeue() : null;
        // Resets the event when it takes the last queued host. With an empty queue it returns null
        // and leaves the event set, which is how Stop ends every worker.
        if (count == 1)
        {
          m_readyTasksEvent.Reset();
        }
        return task;
      }
    }

    internal void CompleteWork(TaskHost task)
    {
      lock (m_lock)
      {
        NotifyTaskWorkFailed(task);

        for (int i = 0; i < m_waitingTasks.Count;)
        {
          if (m_waitingTasks[i].State == TaskState.Failed)
          {
            m_waitingTasks.RemoveAt(i);
            continue;
          }
          i++;
        }
      }
    }

    internal void CompleteDependency(TaskHost task)
    {
      lock (m_lock)
      {
        for (int i = 0; i < m_waitingTasks.Count;)
        {
          TaskHost waitingTask = m_waitingTasks[i];
          waitingTask.CompleteDependency(task);

          if (waitingTask.State == TaskState.Ready)
          {
            m_waitingTasks.RemoveAt(i);
            EnqueueReadyTask(waitingTask);
            continue;
          }
          i++;
        }
      }
    }

    private void StartWorker(int id)
    {
      WorkerThread worker = new WorkerThread(this, id);
      m_workerThreads.Add(worker);
    }


    private void EnqueueReadyTask(TaskHost readyTask)
    {
      lock (m_readyTasksLock)
      {
        m_readyTasks.Enqueue(readyTask);
      }
      this.m_readyTasksEvent.Set();
    }

    /// <summary>
    /// Recursion carries the failure down a chain: if C waits on B and B waits on a failed A, B
    /// fails here and then C does.
    /// </summary>
    private void NotifyTaskWorkFailed(TaskHost task)
    {
      for (int i = 0; i < this.m_waitingTasks.Count; i++)
      {
        TaskHost waitingTask = m_waitingTasks[i];
        if (waitingTask.State == TaskState.Waiting)
        {
          waitingTask.DependencyFailed(task);
          if (waitingTask.State == TaskState.Failed)
          {
            NotifyTaskWorkFailed(waitingTask);
          }
        }
      }
    } 

    #endregion
  }
}
