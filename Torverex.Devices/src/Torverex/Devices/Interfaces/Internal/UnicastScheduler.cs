/*
 * Times DMX output for TiUsb devices on a background thread. ScheduleUpdate takes a preallocated
 * job from a free pool, copies two universes and their start bytes into it, and inserts it into a
 * pending list ordered by output time. The loop drops jobs whose output time has passed and sends
 * the earliest job, once its due time arrives, through the manager's SetCurrentDmxOutComJob. Each
 * job goes back to the pool after it is sent or dropped. Start must run before ScheduleUpdate
 * accepts jobs, and the pool size caps how many jobs can be pending.
 */
using System;
using static System.Buffer;
using System.Collections.Generic;
using static System.Math;
using System.Threading;
using Torverex.Base.Utils;
using Torverex.Devices.Interfaces.Protocols.TiUsb.Management;

namespace Torverex.Devices.Interfaces.Internal
{
     internal sealed class UnicastScheduler : System.IDisposable
     {
          /*
           * Declaration
          */
          private readonly log4net.ILog _log = 
               log4net.LogManager.GetLogger("Torverex.Log4NetLogger", "Torverex.Devices.Protocols.TiUsb.Internal.UnicastScheduler");

          private readonly TiUsbManager _manager;

          /// <summary>
          /// Private and never set, so its waits act as timed pauses.
          /// </summary>
          private readonly ManualResetEvent _waitEvent = new ManualResetEvent(false);

          /// <summary>
          /// Job pool; its lock is taken alone or inside the _pendingJobs lock, never the other way
          /// round.
          /// </summary>
          private readonly LinkedList<JobItem> _freeJobs = new LinkedList<JobItem>();

          /// <summary>
          /// Sorted by OutputTime ascending; the loop only looks at and removes its head.
          /// </summary>
          private readonly LinkedList<JobItem> _pendingJobs = new LinkedList<JobItem>();

          private bool _running;

          private Thread _thread;

          public UnicastScheduler(TiUsbManager manager, int maximumNumberOfPendingJobs = 0x2000)
          {
               _manager = manager;
               // Default of 0x2000 jobs, each with two 513-byte buffers: byte 0 holds the start
               // byte and bytes 1 to 512 hold the DMX slots.
               for (uint x = 0; x < maximumNumberOfPendingJobs; x++)
               {
                    var item = new JobItem()
                    {
                         DueTime = 0,
                         OutputTime = 0,
                         Handle = 0,
                         Data0 = new byte[513],
                         Data1 = new byte[513]
                    };

                    _freeJobs.AddLast(item);
               }
          }

          public void Dispose()
          {
               Dispose(true);
               GC.SuppressFinalize(this);
          }

          private void Dispose(bool disposing)
          {
               if (disposing)
               {
                    _waitEvent?.Dispose();
               }
          }

          /*
           * Methods 
           */
          public void Start()
          {
               if (_running)
               {
                    return;
               }

               _running = true;

               _thread = new Thread(Loop)
               {
                    Name = "Torverex.Devices.Protocols.TiUsb.Internal.UnicastScheduler.Loop"
               };

               _thread.Start();
          }

          public void Stop()
          {
               if (!_running)
               {
                    return;
               }

               _running = false;

               // Waits without a timeout; the loop sees the cleared flag after its current cycle.
               _thread.Join();
          
               _thread = null;
          }

          //Additional method to update both DMX Universes in envelop
          public bool ScheduleUpdate(long dueTimes, long outputTime, ulong deviceHandle, byte[] data0, byte[] data1, byte start0, byte start1)
          {
               if (!_running)
               {
                    return false;
               }

               LinkedListNode<JobItem> node;
               lock (_freeJobs)
               {
                    // An empty pool makes the call fail instead of waiting or growing.
                    if (_freeJobs.Count == 0)
                    {
                         return false;
                    }
                    node = _freeJobs.Last;
                    node.Value.DueTime = dueTimes;
                    node.Value.OutputTime = outputTime;
                    node.Value.Handle = deviceHandle;
                    // Only the first 512 bytes of each universe are copied; a shorter array leaves
                    // the rest of the reused buffer holding bytes from an earlier job.
                    BlockCopy(data0, 0, node.Value.Data0, 1, Min(512, data0.Length));
                    BlockCopy(data1, 0, node.Value.Data1, 1, Min(512, data1.Length));
                    node.Value.Data0[0] = start0;
                    node.Value.Data1[0] = start1;
                    _freeJobs.RemoveLast();
               }

               // Insert it according to outputTime
               lock (_pendingJobs)
               {
                    // Walks back from the tail past later output times and inserts after the first
                    // node that is not later, so equal output times keep call order. For example,
                    // pending 10, 20, 30 plus a new 20 gives 10, 20, new 20, 30.
                    var currentNode = _pendingJobs.Last;
                    while (currentNode != null && currentNode.Value.OutputTime > node.Value.OutputTime)
                    {
                         currentNode = currentNode.Previous;
                    }
                    if (currentNode != null)
                    {
                         _pendingJobs.AddAfter(currentNode, node);
                    }
                    else
                    {
                         _pendingJobs.AddFirst(node);
                    }
               }

               return true;

          }

          private void Loop()
          {
               while (_running)
               {
                    _waitEvent.Reset();
                    var time0 = HighResolutionCounter.MicrosValue;

                    var justSentJob = false;
                    LinkedListNode<JobItem> currentJob;
                    lock (_pendingJobs)
                    {
                         // Remove expired jobs
                         currentJob = _pendingJobs.First;
                         // Each job whose deadline has already passed is returned to the pool
                         // unsent, working from the head until the first job that is still in
                         // time.
                         while (currentJob != null && currentJob.Value.OutputTime < time0)
                         {
                              var expiredJob = currentJob;
                              currentJob = currentJob.Next;
                              _pendingJobs.RemoveFirst();
                              lock (_freeJobs)
                              {
                                   _freeJobs.AddLast(expiredJob);
                              }
                         }

                         // Check if the first job is ready to send
                         if (currentJob != null && currentJob.Value.DueTime <= time0)
                         {
                              // Only the head is sent, once its due time has come; otherwise it
                              // stays pending for a later cycle.
                              _pendingJobs.RemoveFirst();
                         }
                         else
                         {
                              currentJob = null;
                         }
                    }

                    if (currentJob != null)
                    {
                         justSentJob = true;
                         try
                         {
                              //Just one point to dispatch new updates on both DMX universes
                              _manager.SetCurrentDmxOutComJob(
                                   new DmxOutComJob(currentJob.Value.Handle, currentJob.Value.Data0, currentJob.Value.Data1));
                         }
                         catch (Exception e)
                         {
                              _log.Error("Unexpected error sending Dmx In Job: ", e);
                         }

                         // The job goes back to the pool even when sending threw.
                         lock (_freeJobs)
                         {
                              _freeJobs.AddLast(currentJob);
                         }
                    }

                    // After a send, the cycle is padded to 25 ms: 3 ms spent gives a 22 ms wait,
                    // and anything from 25 ms on gives none. Without a send, the loop checks again
                    // after 2 ms.
                    var waitFor = (int)Max(0, 25 - (HighResolutionCounter.MicrosValue - time0) / 1000);
                    if (justSentJob)
                    {
                         //Sent a new DMX Message wait for the rest of 25 ms to continue with next message cycle
                         if (waitFor > 0)
                         {
                              _waitEvent.WaitOne(waitFor);
                         }
                    }
                    else
                    {
                         _waitEvent.WaitOne(2);
                    }
               }
          }

          private sealed class JobItem
          {
               public long DueTime;
               public long OutputTime;  // the job is dropped if it exceeds the time
               public byte[] Data0;
               public byte[] Data1;
               public ulong Handle;
          }
     }
}
