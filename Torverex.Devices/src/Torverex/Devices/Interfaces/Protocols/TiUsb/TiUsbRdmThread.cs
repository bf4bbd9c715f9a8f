/*
 * Exchanges RDM frames with one TiUSB target over two ports on a dedicated worker thread.
 * ScheduleRdmRequest places requests on per-port queues. Each loop pass sends at most one request
 * per port, waits so that passes with sends last about SendDelay ms, then polls both ports and
 * raises RdmDataReceived for each payload. Enable stores the interface and starts the thread;
 * Disable clears the active flag and joins, aborting after 20 seconds. Nothing is exchanged while
 * TargetHandle is zero or the interface reports IsProgrammerRunning, and send and receive errors
 * are logged rather than thrown.
 */
using System;
using System.Collections.Concurrent;
using System.Security;
using System.Threading;
using Torverex.Base.Utils;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.Protocols.TiUsb.Management;
using Torverex.Devices.Interfaces.Rdm;
using Torverex.Devices.Rdm.Structs;
using log4net;
using SympholightCore.TiUsb.Interop;

namespace Torverex.Devices.Interfaces.Protocols.TiUsb
{
    internal class TiUsbRdmThread
    {
        /// <summary>
        /// Queue indexes are 0 and 1, so a request whose DestinationPort is 2 or more is rejected.
        /// </summary>
        private const int PortCount = 2;
        /// <summary>
        /// In milliseconds: IdleDelay is the shortest wait per pass, and SendDelay is the target
        /// length of a pass that sent something.
        /// </summary>
        private const int IdleDelay = 2;
        private const long SendDelay = 25;

        /// <summary>
        /// Zero means no target; the worker then only idles.
        /// </summary>
        public ulong TargetHandle { get; set; }

        private bool _isActive;
        private Thread _workerThread;
        private TiUsbComInterface _comInterface;

        private readonly ConcurrentQueue<RdmRequest>[] _sendQueue = new ConcurrentQueue<RdmRequest>[PortCount];
        /// <summary>
        /// Reset at the start of each pass and never set in this class, so every WaitOne simply
        /// sleeps until its timeout.
        /// </summary>
        private readonly ManualResetEvent _cancelEvent = new ManualResetEvent(false);
        private readonly ILog _log = LogManager.GetLogger("Log", "LCE");

        public event EventHandler<RdmDataReceivedEventArgs> RdmDataReceived;

        public TiUsbRdmThread()
        {
            for (int i = 0; i < _sendQueue.Length; i++)
            {
                _sendQueue[i] = new ConcurrentQueue<RdmRequest>();
            }
        }

        public bool ScheduleRdmRequest(RdmRequest request, ulong targetHandle = 0)
        {
            if (!_isActive)
                return false;

            // A nonzero argument retargets all later traffic; zero keeps the current target.
            if (TargetHandle != targetHandle && targetHandle != 0)
                TargetHandle = targetHandle;

            int outIdx = request.DestinationPort;
            if (outIdx >= _sendQueue.Length)
                return false;

            // Each port's queue is first in, first out.
            _sendQueue[outIdx].Enqueue(request);
            return true;
        }

        public void Enable(TiUsbComInterface comInterface)
        {
            if (comInterface == null) throw new ArgumentNullException(nameof(comInterface));
            if (_isActive) return;

            _comInterface = comInterface;

            _isActive = true;
            _workerThread = new Thread(RdmThread)
            {
                Name = "TiUSB RDM thread"
            };

            _workerThread.Start();
        }

        public void Disable()
        {
            if (!_isActive) return;
            _isActive = false;

            try
            {
                // The worker checks _isActive only at the top of a pass, so Join waits for the
                // current pass, including its interop calls, to finish.
                if (_workerThread != null && !_workerThread.Join(20000))
                {
                    _log.Error("Failed to join TiUsbRdm thread. Aborting TiUsbRdm thread.");
                    _workerThread?.Abort();
                }
            }
            catch (ThreadStateException e)
            {
                _log.Error("ThreadStateException in TiUsbRdm thread.", e);
            }
            catch (ArgumentOutOfRangeException e)
            {
                _log.Error("ArgumentOutOfRangeException in TiUsbRdm thread.", e);
            }
            catch (ObjectDisposedException e)
            {
                _log.Error("ObjectDisposedException in TiUsbRdm thread.", e);
            }
            catch (SecurityException e)
            {
                _log.Error("SecurityException in TiUsbRdm thread.", e);
            }
            catch (ThreadAbortException)
            {
                // Cancels an abort aimed at the calling thread so that Disable can still clear its
                // fields.
                Thread.ResetAbort();
            }

            // The fields are cleared even when the join failed and the thread was aborted.
            _workerThread = null;
            _comInterface = null;
        }

        protected virtual void RaiseRdmDataReceived(RdmDataReceivedEventArgs e)
        {
            // Handlers run synchronously on the worker thread, so a slow handler delays the next
            // send pass.
            RdmDataReceived?.Invoke(this, e);
        }

        private void RdmThread()
        {
            while (_isActive)
            {
                bool sentSomething = false;
                // Pass start time in microseconds, used below to shorten the send wait.
                long startTime = HighResolutionCounter.Microseconds;

                _cancelEvent.Reset();

                if (TargetHandle != 0)
                {
                    // Iterate all out port queues
                    for (byte i = 0; i < PortCount; i++)
                    {
                        var outQueue = _sendQueue[i];
                        // Only one request per port is sent per pass. For example, three requests
                        // on port 0 and one on port 1 take three passes.
                        if (!outQueue.IsEmpty && outQueue.TryDequeue(out var request))
                        {
                            SendRdmRequest(request);
                            sentSomething = true;
                        }
                    }

                    // Decide how to wait (IdleDelay, SendDelay, ...)
                    var delay = (int) Math.Max(IdleDelay, SendDelay - (HighResolutionCounter.Microseconds - startTime) / 1000);

                    // delay = max(2, 25 − elapsed ms). If sending took 10 000 µs, the wait is 25 −
                    // 10 = 15 ms; if it took 30 ms, the wait is 2 ms. The delay is therefore
                    // always at least IdleDelay.
                    if (sentSomething)
                    {
                        if (delay > 0)
                        {
                            _cancelEvent.WaitOne(delay);
                        }
                    }
                    else
                    {
                        // When nothing was sent, a short idle wait still precedes the poll.
                        _cancelEvent.WaitOne(IdleDelay);
                    }

                    // try to receive response
                    for (byte i = 0; i < PortCount; i++)
                    {
                        // Both ports are polled on every pass that has a target, whether or not
                        // anything was sent.
                        var responsePacketId = (uint) 0;
                        var responseFlags = (ushort) 0;

                        var responsePayload = ReceiveRdm(i, out responsePacketId, out responseFlags);
                        if (responsePayload != null)
                        {
                            // The raw flags are cast to ENetDmxRdmResponseFlags, and the port
                            // index is reported with the payload.
                            HandleRdmDataReceived(responsePayload, responsePacketId, (ENetDmxRdmResponseFlags) responseFlags, i);
                        }
                    }
                }
                else
                {
                    // No target: idle without polling.
                    _cancelEvent.WaitOne(IdleDelay);
                }
            }
        }

        private byte[] ReceiveRdm(byte portIdx, out uint packetId, out ushort flags)
        {
            var payloadBytes = (byte[])null;
            packetId = 0;
            flags = 0;

            try
            {
                if (_comInterface != null && !_comInterface.IsProgrammerRunning)
                {
                    // The local copy protects against Disable nulling the field after the check
                    // above; the second null test covers that window.
                    var comInterface = _comInterface;
                    if (comInterface == null) return payloadBytes;
                    // Copied because the call takes the handle by ref, and any value the call
                    // returns is not written back to TargetHandle.
                    var targetHandle = TargetHandle;
                    ((ITorverexTiUsbCom)comInterface).DevGetRdmIn(ref targetHandle, portIdx, out payloadBytes, out packetId, out flags);
                }
            }
            catch (Exception e)
            {
                // Errors are logged and the method returns what payloadBytes holds, which stays
                // null if the call threw or was skipped.
                _log.Error("Failed to read RDM data. " + e.Message, e);
            }

            return payloadBytes;
        }

        private void SendRdmRequest(RdmRequest request)
        {
            // Each request goes out as the first buffer, paired with this empty second buffer on
            // port 1 with frame key 0, in a single DevSetRdmOut call.
            byte[] returnBuffer = new byte[0];

            try
            {
                if (_comInterface != null && !_comInterface.IsProgrammerRunning)
                {
                    var comInterface = _comInterface;
                    if (comInterface == null) return;
                    var targetHandle = TargetHandle;
                    var payloadBytes = request.Data;
                    var port = request.DestinationPort;
                    var packetId = request.PacketId;
                    ((ITorverexTiUsbCom)comInterface).DevSetRdmOut(ref targetHandle, ref payloadBytes, port, packetId, ref returnBuffer, 1, 0);
                }
            }
            catch (Exception e)
            {
                _log.Error("Failed to send RDM request. " + e.Message, e);
            }
        }

        private void HandleRdmDataReceived(byte[] payloadBytes, uint packetId, ENetDmxRdmResponseFlags flags, byte portIdx)
        {
            // Null payloads raise no event.
            if (payloadBytes != null)
            {
                RaiseRdmDataReceived(new RdmDataReceivedEventArgs(payloadBytes, packetId, flags, portIdx));
            }
        }
    }
}
