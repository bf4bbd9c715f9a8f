/*
 * Runs a background thread that exchanges RDM frames with a TiUsb device on two ports. Callers
 * enqueue frames into one queue per destination port. Each loop cycle sends at most one frame per
 * port, pauses, then polls both ports for incoming data and raises RdmDataReceived for each
 * non-null frame. Start must be called with a com interface before EnqueueFrame accepts anything,
 * and nothing is sent or polled while TargetHandle is zero.
 */
using System;
using System.Collections.Concurrent;
using static System.Math;
using System.Threading;
using Torverex.Base.Utils;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.Internal;
using SympholightCore.TiUsb.Interop;
using Torverex.Devices.Rdm.Structs;
using Torverex.Devices.Interfaces.Protocols.TiUsb.Management;
using Torverex.Devices.Interfaces.Rdm;

namespace Torverex.Devices.Interfaces.Internal
{
    internal sealed class TiUsbRdmPortScheduler
    {
        /*
         * Fields Definition
         */
        private readonly log4net.ILog _log =
       log4net.LogManager.GetLogger("Torverex.Log4NetLogger", "Torverex.Devices.Protocols.TiUsb.Internal.UnicastScheduler");
        /// <summary>
        /// Index 0 and 1 are the device ports, matched against RdmFrame.DestinationPort.
        /// </summary>
        private readonly ConcurrentQueue<RdmFrame>[] _queues = new ConcurrentQueue<RdmFrame>[2];

        /// <summary>
        /// Private and never set, so each WaitOne on it simply runs to its timeout and acts as a
        /// pause.
        /// </summary>
        private readonly ManualResetEvent _waitEvent = new ManualResetEvent(false);

        /// <summary>
        /// Written by Start and Stop and read by the loop thread to decide when to exit.
        /// </summary>
        private bool _running;

        private Thread _thread;

        private TiUsbComInterface _comInterface;
        /*
         * Methods Implementation
         */
        public TiUsbRdmPortScheduler()
        {
            for (var x = 0; x < _queues.Length; x++)
            {
                _queues[x] = new ConcurrentQueue<RdmFrame>();
            }
        }

        /// <summary>
        /// Target Handle
        /// </summary>
        public ulong TargetHandle { get; set; }

        public event EventHandler<RdmDataReceivedEventArgs> RdmDataReceived;

        public bool EnqueueFrame(RdmFrame frame, ulong deviceHandle = 0)
        {
            if (!_running)
            {
                return false;
            }

            // A nonzero handle retargets the scheduler for all later sends and polls on both
            // ports; zero keeps the current target.
            if (TargetHandle != deviceHandle && deviceHandle != 0)
            {
                TargetHandle = deviceHandle;
            }

            int port = frame.DestinationPort;
            // Ports beyond the two queues are rejected rather than enqueued.
            if (port >= _queues.Length)
            {
                return false;
            }

            _queues[port].Enqueue(frame);
            return true;
        }
        //Allocates communication interface queues
        public void Start(TiUsbComInterface comInterface)
        {
            if (comInterface == null)
            {
                throw new ArgumentNullException(nameof(comInterface));
            }

            // A second Start while running is ignored and keeps the first com interface.
            if (_running)
            {
                return;
            }

            _comInterface = comInterface;
            _running = true;
            _thread = new Thread(Loop)
            {
                Name = "Torverex.Devices.Protocols.TiUsb.Internal.TiUsbRdmScheduler.Loop"
            };
            _thread.Start();
        }
        /// <summary>
        /// Release comInterface queues
        /// </summary>
        public void Stop()
        {
            if (!_running)
            {
                return;
            }
            // Clearing the flag lets the loop leave at its next check; the join below waits up to
            // 20 seconds for that before aborting the thread.
            _running = false;

            try
            {
                if (_thread != null && !_thread.Join(20000))
                {
                    _log.Error("Timed out while waiting for RDM Scheduler loop thread thread to terminate. Attempting to terminate thread.\n");
                    _thread?.Abort();
                }
            }
            catch (ThreadStateException e)
            {
                _log.Error("Thread is in an invalid thread state when attempting to terminate", e);
            }
            catch (ArgumentOutOfRangeException e)
            {
                _log.Error("Argument out of range exception (that shouldn't happen)", e);
            }
            catch (ObjectDisposedException e)
            {
                _log.Error("Unexpected errors while attempting to terminate RDM sheduler ", e);
            }
            catch (System.Security.SecurityException e)
            {
                _log.Error("Insufficient permission to continue with thread termination", e);
            }
            catch (ThreadAbortException)
            {
                // Cancels the abort on the calling thread, so the cleanup below still runs.
                Thread.ResetAbort();
                //App is terminating
            }

            // Cleared even after a timeout, so a later Start creates a fresh thread with the new
            // com interface.
            _thread = null;
            _comInterface = null;
        }

        private void OnRdmDataReceived(RdmDataReceivedEventArgs e)
        {
            RdmDataReceived?.Invoke(this, e);
        }

        private void Loop()
        {
            while (_running)
            {
                var justSent = false;
                var time0 = HighResolutionCounter.MicrosValue;

                //Resets the event to allow block request
                _waitEvent.Reset();

                // With no target handle, the loop idles in 2 ms steps.
                if (TargetHandle != 0)
                {
                    //Connected to a remote port

                    //Send/Receive frames using the new communication interface
                    for (byte i = 0; i < 2; i++)
                    {
                        var queue = _queues[i];
                        // At most one frame per port per cycle, so a port with a long queue cannot
                        // hold back the other.
                        if (!queue.IsEmpty && queue.TryDequeue(out RdmFrame frame))
                        {
                            //Send the frame
                            SendFrame(frame);
                            justSent = true;
                        }
                    }

                    // Pads the cycle to 25 ms after a send, never below 2 ms. For example, 4 ms
                    // spent gives a 21 ms wait, and 30 ms spent gives 2 ms.
                    var waitTimeMs = (int)Max(2, 25 - (HighResolutionCounter.MicrosValue - time0) / 1000);
                    if (justSent)
                    {
                        if (waitTimeMs > 0)
                        {
                            _waitEvent.WaitOne(waitTimeMs);
                        }
                    }
                    else
                    {
                        _waitEvent.WaitOne(2);
                    }

                    // Both ports are polled every cycle, whether or not anything was sent.
                    for (byte i=0; i<2; i++) 
                    {
                        //Receive frames
                        uint rdmInTime = 0;
                        ushort flags = 0;
                        var frame = ReceiveFrame(i, ref rdmInTime, ref flags);
                        if (frame != null)
                        {
                            OnFrameReceived(frame, rdmInTime, (ENetDmxRdmResponseFlags)flags, i);
                        }
                    }

                }
                else
                {
                    _waitEvent.WaitOne(2);
                }
            }
        }


        //This is a new method to support RDM over tiUsb
        private byte[] ReceiveFrame(byte port, ref uint packetId, ref ushort flags)
        {
            byte[] frame = null;
            try
            {
                // A null com interface makes this comparison false, so nothing is read while there
                // is no interface or while the programmer is running. Device errors are logged and
                // give a null frame.
                if (_comInterface?.IsProgrammerRunning == false)
                {
                    var handle = TargetHandle;
                    ((ITorverexTiUsbCom)_comInterface)?.DevGetRdmIn(ref handle, port, out frame, out packetId, out flags);
                }
            }
            catch (Exception unexpected)
            {
                _log.Error("Unexpected error sending RDM packet " + unexpected.Message, unexpected);
            }
            return frame;
        }

        /// <summary>
        /// Sends an RDM frame to the communication interface using its ports
        /// </summary>
        private void SendFrame(RdmFrame frame)
        {
            var data = new byte[0];
            try
            {
                // Same guard as ReceiveFrame: with no interface or a running programmer, the
                // already dequeued frame is not sent.
                if (_comInterface?.IsProgrammerRunning == false)
                {
                    var handle = TargetHandle;
                    var frameData = frame.Data;
                    ((ITorverexTiUsbCom)_comInterface)?.DevSetRdmOut(ref handle, ref frameData, frame.DestinationPort, frame.PacketId, ref data, 1, 0);
                }
            }
            catch (Exception unexpected)
            {
                _log.Error("Unexpected error sending RDM packet " + unexpected.Message, unexpected);
            }
        }

        private void OnFrameReceived(byte[] dataBytes, uint packetId, ENetDmxRdmResponseFlags flags, byte port)
        {
            // Null data, from a failed or empty poll, raises no event.
            if (dataBytes != null)
            {
                OnRdmDataReceived(new RdmDataReceivedEventArgs(dataBytes, packetId, flags, port));
            }
        }
    }
}
