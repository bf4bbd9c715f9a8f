/*
 * Wraps one task for the pool and tracks its state and the tasks it waits on. A host with
 * dependencies starts Waiting and becomes Ready once each dependency has been reported complete. A
 * failed dependency, Cancel or Run ends the host and sets the completion event that WaitFor blocks
 * on. Dependency bookkeeping is guarded by a lock because the pool and worker threads both report
 * completions and failures.
 */
using System;
using System.Threading;

namespace Torverex.OldRenderEngine.Engine.Core
{
  public class TaskHost : IDisposable
  {
    #region Private Fields

    private readonly ITask m_task;
    /// <summary>
    /// Entries are structs changed in place by index; the Done flag stops one completion from being
    /// counted twice.
    /// </summary>
    private DependencyEntry[] m_dependencyEntries;
    private int m_completeDependencyCount;
    private volatile TaskState m_taskState;
    private readonly ManualResetEvent m_workCompletedEvent = new ManualResetEvent(false);
    private readonly object m_locker = new object();
    private bool m_isDisposed;

    #endregion

    #region Constructors

    internal TaskHost(ITask task, TaskHost[] dependencies)
    {
      m_task = task;
      if (dependencies != null && dependencies.Length > 0)
      {
        int len = dependencies.Length;
        m_dependencyEntries = new DependencyEntry[len];
        for (int i = 0; i < dependencies.Length; i++)
        {
          m_dependencyEntries[i].Task = dependencies[i];
        }
        m_completeDependencyCount = 0;
        m_taskState = TaskState.Waiting;
      }
      else
      {
        m_taskState = TaskState.Ready;
      }
    }

    #endregion

    public TaskState State
    {
      get { return m_taskState; }
    }

    #region IDisposable Pattern

    public void Dispose()
    {
      if (m_isDisposed)
        return;

      this.Dispose(true);
      GC.SuppressFinalize(this);
      m_isDisposed = true;
    }

    #endregion


    /// <summary>
    /// Blocks until Run finishes, Cancel runs or a dependency fails; a task that never reaches one
    /// of these keeps the caller waiting.
    /// </summary>
    public void WaitFor()
    {
      m_workCompletedEvent.WaitOne();
    }

    internal void Run()
    {
      try
      {
        m_taskState = TaskState.Running;
        // An exception from the task is caught and turns into Failed; the event is set in either
        // case.
        m_task.Run();
        m_taskState = TaskState.Complete;
      }
      catch (Exception)
      {
        m_taskState = TaskState.Failed;
      }
      m_workCompletedEvent.Set();
    }

    internal void Cancel()
    {
      lock (m_locker)
      {
        m_taskState = TaskState.Cancelled;
        // Dropping the entries makes later dependency reports do nothing.
        m_dependencyEntries = null;
      }
      m_workCompletedEvent.Set();
    }

    internal void DependencyFailed(TaskHost taskHost)
    {
      lock (m_locker)
      {
        if (m_dependencyEntries != null)
        {
          int entriesCount = m_dependencyEntries.Length;
          for (int i = 0; i < entriesCount; i++)
          {
            if (!m_dependencyEntries[i].Done && m_dependencyEntries[i].Task == taskHost)
            {
              m_taskState = TaskState.Failed;
              m_workCompletedEvent.Set();
              m_dependencyEntries = null;
              return;
            }
          }
        }
      }
    }

    internal void CompleteDependency(TaskHost taskHost)
    {
      lock (m_locker)
      {
        if (m_dependencyEntries != null)
        {
          int entriesCount = m_dependencyEntries.Length;
          for (int i = 0; i < entriesCount; i++)
          {
            // Each report marks only the first open entry for that host. Example: with three
            // dependencies, the third distinct report brings the count to 3 and the state to
            // Ready, and a repeated report for a finished entry finds no match.
            if (!m_dependencyEntries[i].Done && m_dependencyEntries[i].Task == taskHost)
            {
              m_dependencyEntries[i].Done = true;
              m_dependencyEntries[i].Task = default(TaskHost);
              m_completeDependencyCount++;
              if (m_completeDependencyCount == entriesCount)
              {
                m_taskState = TaskState.Ready;
              }
              return;
            }
          }
        }
      }
    }

    private void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (m_workCompletedEvent != null)
          m_workCompletedEvent.Dispose();
      }
    }
  }
}
