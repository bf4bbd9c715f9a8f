/*
 * Sends two-port DMX frames inside per-job time windows using a fixed pool of OutputJob nodes.
 * ScheduleUpdate takes a free node, fills it and inserts it into pendingJobs, which is kept sorted
 * by LatestTime. The thread started by Start drops expired jobs and sends the head job once its
 * window has opened. It then returns the node to freeJobs. Until Start is called, ScheduleUpdate
 * rejects every job. The Run loop nests the freeJobs lock inside the pendingJobs lock, while
 * ScheduleUpdate takes the two locks one after the other.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Torverex.Base.Utils;
using Torverex.Devices.Interfaces.Protocols.TiUsb.Management;
using log4net;

namespace Torverex.Devices.Interfaces.Protocols.TiUsb
{
    /// <summary>
    /// Schedules the DMX output of TiUsb devices to be sent within a given time window.
    /// </summary>
    internal sealed class TiUsbOutComScheduler : IDisposable
    {
        private readonly TiUsbManager tiUsbManager;
        private bool running;
        private Thread schedulerThread;

        /// <summary>
        /// Event used to wait between two scheduling cycles.
        /// </summary>
        private readonly ManualResetEvent waitEvent = new ManualResetEvent(false);

        /// <summary>
        /// Jobs which are available to be scheduled.
        /// </summary>
        private readonly LinkedList<OutputJob> freeJobs = new LinkedList<OutputJob>();

        /// <summary>
        /// Scheduled jobs, sorted by their latest output time.
        /// </summary>
        private readonly LinkedList<OutputJob> pendingJobs = new LinkedList<OutputJob>();

        private readonly ILog log = LogManager.GetLogger(typeof(TiUsbOutComScheduler));

        /// <summary>
        /// Every job is allocated up front with two 513-byte buffers. The default 8192 jobs hold
        /// 8192 × 1026 = 8,404,992 bytes, and no job is allocated after construction.
        /// </summary>
        public TiUsbOutComScheduler(TiUsbManager tiUsbManager, int capacity = 8192)
        {
            this.tiUsbManager = tiUsbManager;
            for (int i = 0; i < capacity; i++)
            {
                OutputJob job = new OutputJob();
                job.EarliestTime = 0L;
                job.LatestTime = 0L;
                job.Handle = 0UL;
                // Index 0 holds the start byte and indices 1-512 hold the DMX slots.
                job.PortZeroData = new byte[513];
                job.PortOneData = new byte[513];
                freeJobs.AddLast(job);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the wait event is released here; the scheduler thread is ended by Stop.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                waitEvent?.Dispose();
            }
        }

        public void Start()
        {
            if (running)
            {
                return;
            }

            running = true;
            schedulerThread = new Thread(Run) { Name = "TiUsbOutComScheduler" };
            schedulerThread.Start();
        }

        /// <summary>
        /// Join blocks until Run finishes its current cycle and wait, which lasts at most about 25
        /// ms.
        /// </summary>
        public void Stop()
        {
            if (!running)
            {
                return;
            }

            running = false;
            schedulerThread.Join();
            schedulerThread = null;
        }

        /// <summary>
        /// Schedules the DMX data of both ports to be sent between the given times.
        /// </summary>
        public bool ScheduleUpdate(long earliestTime, long latestTime, ulong handle, byte[] portZeroData, byte[] portOneData, byte portZeroStart, byte portOneStart)
        {
            if (!running)
            {
                return false;
            }

            LinkedListNode<OutputJob> jobNode;
            lock (freeJobs)
            {
                // When the pool is exhausted, the update is refused rather than blocking or
                // allocating.
                if (freeJobs.Count == 0)
                {
                    return false;
                }

                jobNode = freeJobs.Last;
                jobNode.Value.EarliestTime = earliestTime;
                jobNode.Value.LatestTime = latestTime;
                jobNode.Value.Handle = handle;
                // Data lands at offset 1, behind the start byte. Anything past 512 bytes is not
                // copied.
                Buffer.BlockCopy(portZeroData, 0, jobNode.Value.PortZeroData, 1, Math.Min(512, portZeroData.Length));
                Buffer.BlockCopy(portOneData, 0, jobNode.Value.PortOneData, 1, Math.Min(512, portOneData.Length));
                jobNode.Value.PortZeroData[0] = portZeroStart;
                jobNode.Value.PortOneData[0] = portOneStart;
                // The node must be detached from freeJobs before it can be added to pendingJobs,
                // because LinkedList rejects a node that still belongs to a list.
                freeJobs.RemoveLast();
            }

            lock (pendingJobs)
            {
                // Keep the pending jobs sorted by their latest output time
                LinkedListNode<OutputJob> previous = pendingJobs.Last;
                while (previous != null && previous.Value.LatestTime > jobNode.Value.LatestTime)
                {
                    previous = previous.Previous;
                }

                if (previous != null)
                {
                    pendingJobs.AddAfter(previous, jobNode);
                }
                else
                {
                    pendingJobs.AddFirst(jobNode);
                }
            }

            return true;
        }

        private void Run()
        {
            while (running)
            {
                waitEvent.Reset();
                long now = HighResolutionCounter.Microseconds;
                bool sent = false;
                LinkedListNode<OutputJob> jobNode;
                int waitTime;
                lock (pendingJobs)
                {
                    // Drop all jobs which are too late to be sent
                    jobNode = pendingJobs.First;
                    // Because the list is sorted, expired jobs are all at the front and the loop
                    // stops at the first job that is still valid. Each node is removed before it
                    // is handed back to the pool.
                    while (jobNode != null && jobNode.Value.LatestTime < now)
                    {
                        LinkedListNode<OutputJob> expired = jobNode;
                        jobNode = jobNode.Next;
                        pendingJobs.RemoveFirst();
                        lock (freeJobs)
                        {
                            freeJobs.AddLast(expired);
                        }
                    }

                    // Only the head is checked. If its window has not opened yet, nothing is sent
                    // this cycle. Example: with head window 96500-99000 and now at 97000, the head
                    // is sent.
                    if (jobNode != null && jobNode.Value.EarliestTime <= now)
                    {
                        pendingJobs.RemoveFirst();
                    }
                    else
                    {
                        jobNode = null;
                    }
                }

                if (jobNode != null)
                {
                    sent = true;
                    try
                    {
                        // A failing send is logged, and the node still returns to the pool below.
                        tiUsbManager.SetCurrentDmxOutComJob(new DmxOutComJob(jobNode.Value.Handle, jobNode.Value.PortZeroData, jobNode.Value.PortOneData));
                    }
                    catch (Exception ex)
                    {
                        log.Error("Failed to set the DMX output job.", ex);
                    }

                    lock (freeJobs)
                    {
                        freeJobs.AddLast(jobNode);
                    }
                }

                // The remaining part of a 25 ms cycle, never negative. Example: a send that took
                // 4000 µs leaves a 21 ms wait. With nothing sent, the loop polls again after 2 ms.
                waitTime = (int)Math.Max(0L, 25L - (HighResolutionCounter.Microseconds - now) / 1000L);
                if (sent)
                {
                    if (waitTime > 0)
                    {
                        waitEvent.WaitOne(waitTime);
                    }
                }
                else
                {
                    waitEvent.WaitOne(2);
                }
            }
        }

        /// <summary>
        /// DMX data of both ports to be sent within a time window.
        /// </summary>
        private sealed class OutputJob
        {
            public long LatestTime;
            public byte[] PortZeroData;
            public byte[] PortOneData;
            public long EarliestTime;
            public ulong Handle;
        }
    }
}
