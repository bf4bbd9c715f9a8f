/*
 * Runs command tasks on a fixed pool of worker threads, fed from a round-robin list. Add and
 * Remove edit m_TaskPercolation. A "list loop" thread walks that list with its shared cursor and
 * pushes each task into a BlockingCollection bounded to the worker count. Workers take tasks from
 * that collection and run HandleStateMachine on them. Tasks stay in the list after they run, so
 * each one is queued again on every pass until it is removed. Start must come first for anything
 * to run, and Stop cancels the token, joins every thread and discards the blocking collection.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Torverex.Devices.Abstract.Rdm.Internal.Client.Commands
{
    internal sealed class RdmCommandTaskHandler : IDisposable
    {
        private readonly Thread[] m_Threads;

        private CancellationTokenSource m_CTS;

        private BlockingCollection<RdmCommandTask> m_TaskCollection;

        private readonly RdmCommandTaskCollection m_TaskPercolation = new RdmCommandTaskCollection(256);

        private bool m_Started;

        private bool m_Disposed;

        private Thread m_ListLoopThread;

        public RdmCommandTaskHandler(int threadCount)
        {
            // There is always at least one worker; a count of 0 or less gives one.
            m_Threads = new Thread[Math.Max(1, threadCount)];
        }

        public void Dispose()
        {
            if (!m_Disposed)
            {
                // Stop runs before m_Disposed is set, because Stop returns at once when disposed.
                Stop();
                m_Disposed = true;
                m_CTS?.Dispose();
                m_TaskPercolation.Clear();
                m_TaskCollection?.Dispose();
            }
        }

        public void Start()
        {
            if (m_Started || m_Disposed)
            {
                return;
            }
            m_Started = true;
            // Capacity equals the worker count, so the list loop blocks in Add while every slot is
            // taken, which holds it to the workers' pace.
            m_TaskCollection = new BlockingCollection<RdmCommandTask>(m_Threads.Length);
            m_CTS = new CancellationTokenSource();
            m_ListLoopThread = new Thread(AddTasks2BlockingCollection)
            {
                Name = "RDM Internal Task Handler 'List Loop'",
                Priority = ThreadPriority.BelowNormal
            };
            m_ListLoopThread.Start();
            for (int i = 0; i < m_Threads.Length; i++)
            {
                m_Threads[i] = new Thread(QueryQueue)
                {
                    Name = $"RDM Internal Task Handler #{i + 1}",
                    Priority = ThreadPriority.BelowNormal
                };
                m_Threads[i].Start();
            }
        }

        public void Stop()
        {
            if (!m_Started || m_Disposed)
            {
                return;
            }
            m_Started = false;
            m_CTS.Cancel();
            try
            {
                // The Cancel above and CompleteAdding here release any thread blocked in Take or
                // Add, so the joins below can finish.
                m_TaskCollection.CompleteAdding();
                m_ListLoopThread.Join();
            }
            catch (Exception)
            {
            }
            for (int i = 0; i < m_Threads.Length; i++)
            {
                try
                {
                    m_Threads[i].Join();
                }
                catch (Exception)
                {
                }
            }
            m_TaskCollection.Dispose();
            m_TaskCollection = null;
        }

        public void Add(params RdmCommandTask[] tasks)
        {
            if (!m_Disposed)
            {
                m_TaskPercolation.Add(tasks);
            }
        }

        public void Remove(params RdmCommandTask[] tasks)
        {
            if (!m_Disposed)
            {
                m_TaskPercolation.Remove(tasks);
            }
        }

        private void QueryQueue()
        {
            while (m_Started && !m_CTS.IsCancellationRequested)
            {
                try
                {
                    // Blocks until a task is available or the token is cancelled; the cancellation
                    // exception is swallowed and the loop condition then ends the thread.
                    RdmCommandTask rdmCommandTask = m_TaskCollection.Take(m_CTS.Token);
                    rdmCommandTask.HandleStateMachine(m_CTS.Token);
                }
                catch (Exception)
                {
                }
            }
        }

        private void AddTasks2BlockingCollection()
        {
            while (m_Started && !m_CTS.IsCancellationRequested)
            {
                try
                {
                    if (m_TaskPercolation.MoveNext())
                    {
                        RdmCommandTask item = m_TaskPercolation.Current;
                        m_TaskCollection.Add(item, m_CTS.Token);
                        continue;
                    }
                    // End of the list reached: rewind the cursor and pause 50 ms before the next
                    // pass, so an empty list is polled about twenty times a second instead of
                    // being spun on.
                    m_TaskPercolation.Reset();
                    Task.Delay(50, m_CTS.Token).Wait(m_CTS.Token);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
