/*
 * Queues DMX frames for the TiUSB by time window and sends them from one background thread. A
 * fixed pool of ScheduledData nodes moves between a free list and a ready list, so scheduling
 * copies into existing 513-byte arrays instead of allocating. ScheduleDmxData fills a free node
 * and inserts it into the ready list ordered by deadline. Each send cycle discards frames whose
 * deadline has passed and sends the head frame once its earliest time has arrived. Sent and
 * discarded nodes go back to the pool. Enable must run before frames are accepted, and Disable
 * stops the thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torverex.Base.Utils;
using Torverex.Devices.Interfaces.Protocols.TiUsb.Management;
using log4net;

namespace Torverex.Devices.Interfaces.Protocols.TiUsb
{
    internal class TiUsbDmxScheduler : IDisposable
    {
        /// <summary>
        /// Milliseconds to wait in a cycle that sent nothing.
        /// </summary>
        const int IdleDelay = 2;
        /// <summary>
        /// Minimum cycle length in milliseconds after a frame was sent.
        /// </summary>
        const long SendDelay = 25;

        /// <summary>
        /// WaitOne on this event serves as the thread's timed sleep; the thread resets it at the
        /// start of every cycle.
        /// </summary>
        private readonly ManualResetEvent _cancelEvent = new ManualResetEvent(false);
        private readonly TiUsbManager _tiUsbManager;
        /// <summary>
        /// Pool of unused nodes, guarded by locking the list itself; an empty pool makes
        /// ScheduleDmxData return false.
        /// </summary>
        private readonly LinkedList<ScheduledData> _freeBuffers = new LinkedList<ScheduledData>();
        /// <summary>
        /// Pending frames in ascending Deadline order. The send thread takes _freeBuffers while
        /// holding this lock, whereas ScheduleDmxData takes the two locks one after the other.
        /// </summary>
        private readonly LinkedList<ScheduledData> _readyBuffers = new LinkedList<ScheduledData>();
        /// <summary>
        /// Written by Enable and Disable and polled by the send loop, which exits on its next check
        /// after this turns false.
        /// </summary>
        private bool _isActive;
        private ILog _log = LogManager.GetLogger("Log", "LCE");
        private Thread _sendDmxThread;

        /// <summary>
        /// Index 0 of each DMX array holds the start byte and indices 1..512 hold the slots;
        /// Earliest and Deadline use the microsecond counter the send thread reads.
        /// </summary>
        private class ScheduledData
        {
            public long Deadline;
            public byte[] DmxData1;
            public byte[] DmxData2;
            public long Earliest;
            public ulong TargetHandle;
        }

        /// <summary>
        /// The default capacity of 8192 nodes preallocates 8192 × 2 × 513 bytes, about 8.4 MB of
        /// frame buffers.
        /// </summary>
        public TiUsbDmxScheduler(TiUsbManager tiUsbManager, int capacity = 8192)
        {
            _tiUsbManager = tiUsbManager;
            for (uint i = 0; i < capacity; i++)
                _freeBuffers.AddLast(new ScheduledData {Earliest = 0, Deadline = 0, TargetHandle = 0, DmxData1 = new byte[513], DmxData2 = new byte[513]});
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Members

        /// <summary>
        /// Only the wait event is released here; the send thread is stopped through Disable.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
                _cancelEvent?.Dispose();
        }

        /// <summary>
        /// A second call while active does nothing, so only one send thread exists at a time.
        /// </summary>
        public void Enable()
        {
            if (_isActive)
                return;
            _isActive = true;
            _sendDmxThread = new Thread(SendDmxThread) {Name = "TiUSB DMX output thread"};
            _sendDmxThread.Start();
        }

        /// <summary>
        /// Join blocks until the loop sees the cleared flag, which can take one full wait of up to
        /// 25 ms.
        /// </summary>
        public void Disable()
        {
            if (!_isActive)
                return;
            _isActive = false;
            _sendDmxThread.Join();
            _sendDmxThread = null;
        }

        public bool ScheduleDmxData(long earliest, long deadline, ulong targetHandle, byte[] dmxData1, byte[] dmxData2, byte startByte1, byte startByte2)
        {
            // Frames offered while disabled are rejected without using a pool node.
            if (!_isActive)
                return false;
            LinkedListNode<ScheduledData> scheduledData;
            lock (_freeBuffers)
            {
                if (_freeBuffers.Count == 0)
                    return false;

                // The node is filled while still in the free list and is removed only at the end,
                // all under the same lock.
                scheduledData = _freeBuffers.Last;
                scheduledData.Value.Earliest = earliest;
                scheduledData.Value.Deadline = deadline;
                scheduledData.Value.TargetHandle = targetHandle;
                // Data lands one byte in to leave room for the start byte; a source shorter than
                // 512 bytes leaves the later slots holding whatever this node carried last.
                Buffer.BlockCopy(dmxData1, 0, scheduledData.Value.DmxData1, 1, Math.Min(512, dmxData1.Length));
                Buffer.BlockCopy(dmxData2, 0, scheduledData.Value.DmxData2, 1, Math.Min(512, dmxData2.Length));
                scheduledData.Value.DmxData1[0] = startByte1;
                scheduledData.Value.DmxData2[0] = startByte2;
                _freeBuffers.RemoveLast();
            }

            lock (_readyBuffers)
            {
                // Walking back from the tail finds the last node with a deadline not greater than
                // the new one. With deadlines [10, 20, 30], a new 20 lands after the existing 20,
                // so equal deadlines keep arrival order.
                var node = _readyBuffers.Last;
                while (node != null && node.Value.Deadline > scheduledData.Value.Deadline)
                    node = node.Previous;

                if (node != null)
                    _readyBuffers.AddAfter(node, scheduledData);
                else
                    _readyBuffers.AddFirst(scheduledData);
            }

            return true;
        }

        /// <summary>
        ///     This thread takes data out of the _readyBuffers queue and sends it to the TiUSB.
        ///     It also frees data in the _readyBuffers queue.
        /// </summary>
        private void SendDmxThread()
        {
            while (_isActive)
            {
                // All cycle timing below is measured from cycleStartTime.
                _cancelEvent.Reset();
                // record the start time
                var cycleStartTime = HighResolutionCounter.Microseconds;
                var dataSent = false;

                // Get data from _readyBuffers.
                LinkedListNode<ScheduledData> dmxData;
                lock (_readyBuffers)
                {
                    dmxData = _readyBuffers.First;
                    // Expired frames are removed from the head and returned to the pool while the
                    // ready lock is still held.
                    while (dmxData != null && dmxData.Value.Deadline < cycleStartTime)
                    {
                        // frame is too late
                        // discard
                        var buffer = dmxData;
                        dmxData = dmxData.Next;
                        _readyBuffers.RemoveFirst();
                        lock (_freeBuffers)
                            _freeBuffers.AddLast(buffer);
                    }
                    // At most one frame is sent per cycle; if the head's window has not opened, it
                    // stays queued and the cycle counts as idle.
                    if (dmxData != null && dmxData.Value.Earliest <= cycleStartTime)
                        _readyBuffers.RemoveFirst();
                    else
                        dmxData = null;
                }

                // Send DMX data.
                if (dmxData != null)
                {
                    dataSent = true;
                    try
                    {
                        // A failing send is only logged, and the node still returns to the pool
                        // below.
                        _tiUsbManager.SetCurrentDmxOutComJob(new DmxOutComJob(dmxData.Value.TargetHandle, dmxData.Value.DmxData1, dmxData.Value.DmxData2));
                    }
                    catch (Exception ex)
                    {
                        _log.Error($"Failed to send DMX frame.", ex);
                    }
                    
                    // Move data node to _freeBuffers.
                    lock (_freeBuffers)
                        _freeBuffers.AddLast(dmxData);
                }

                // Remaining milliseconds of the 25 ms cycle: 3200 µs elapsed gives 3 ms by integer
                // division and a 22 ms wait, and overruns clamp to 0.
                var sleepMs = (int) Math.Max(0, SendDelay - (HighResolutionCounter.Microseconds - cycleStartTime) / 1000);
                // After a send the thread paces to one frame per 25 ms; when idle it polls again
                // after 2 ms.
                if (dataSent)
                {
                    // sleep 25ms for now
                    if (sleepMs > 0)
                        _cancelEvent.WaitOne(sleepMs);
                }
                else
                {
                    // sleep just 2ms
                    _cancelEvent.WaitOne(IdleDelay);
                }
            }
        }
    }
}
