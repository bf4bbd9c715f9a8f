/*
 * Sends queued RDM requests for two ports and polls their responses on its own thread.
 * QueueRdmRequest adds requests to per-port concurrent queues once Start has supplied a com
 * interface. Each cycle, Run sends at most one request per port with DevSetRdmOut, waits out the
 * cycle, then reads both ports with DevGetRdmIn. Each non-null response raises RdmDataReceived.
 * While TargetHandle is 0 nothing is sent or read, and device calls are skipped while the
 * interface reports a running programmer.
 */
using System;
using System.Collections.Concurrent;
using System.Security;
using System.Threading;
using Torverex.Base.Utils;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.Protocols.TiUsb.Management;
using Torverex.Devices.Interfaces.Rdm;
using log4net;
using SympholightCore.TiUsb.Interop;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;

namespace Torverex.Devices.Interfaces.Protocols.TiUsb
{
    /// <summary>
    /// Sends queued RDM requests to a TiUsb device and polls its RDM responses.
    /// </summary>
    internal sealed class TiUsbRdmOutComScheduler
    {
        private bool running;
        private Thread schedulerThread;
        /// <summary>
        /// Set by Start and cleared by Stop. The send and read methods copy it into a local first,
        /// so a concurrent Stop does not swap it out mid-call.
        /// </summary>
        private TiUsbComInterface comInterface;
        /// <summary>
        /// There is one target for both queues, so re-targeting also redirects requests that are
        /// already queued.
        /// </summary>
        private ulong targetHandle;

        /// <summary>
        /// One request queue per output port.
        /// </summary>
        private readonly ConcurrentQueue<RdmInterfaceRequestBase>[] requestQueues = new ConcurrentQueue<RdmInterfaceRequestBase>[2];

        private readonly ManualResetEvent waitEvent = new ManualResetEvent(false);
        private readonly ILog log = LogManager.GetLogger(typeof(TiUsbRdmOutComScheduler));

        public TiUsbRdmOutComScheduler()
        {
            for (int i = 0; i < requestQueues.Length; i++)
            {
                requestQueues[i] = new ConcurrentQueue<RdmInterfaceRequestBase>();
            }
        }

        public ulong TargetHandle
        {
            get
            {
                return targetHandle;
            }

            set
            {
                targetHandle = value;
            }
        }

        public event EventHandler<RdmDataReceivedEventArgs> RdmDataReceived;

        /// <summary>
        /// Returns false before Start or for a port index of 2 or more. A handle of 0 keeps the
        /// current target.
        /// </summary>
        public bool QueueRdmRequest(RdmInterfaceRequestBase request, ulong handle = 0UL)
        {
            if (!running)
            {
                return false;
            }

            if (TargetHandle != handle && handle != 0UL)
            {
                TargetHandle = handle;
            }

            int port = request.DestinationPort;
            if (port >= requestQueues.Length)
            {
                return false;
            }

            requestQueues[port].Enqueue(request);
            return true;
        }

        /// <summary>
        /// A second Start while running is ignored and keeps the first interface.
        /// </summary>
        public void Start(TiUsbComInterface comInterface)
        {
            if (comInterface == null)
            {
                throw new ArgumentNullException(nameof(comInterface));
            }

            if (running)
            {
                return;
            }

            this.comInterface = comInterface;
            running = true;
            schedulerThread = new Thread(Run) { Name = "TiUsbRdmOutComScheduler" };
            schedulerThread.Start();
        }

        public void Stop()
        {
            if (!running)
            {
                return;
            }

            running = false;
            try
            {
                // Waits up to 20 s for Run to leave its loop before aborting the thread. Failures
                // while joining or aborting are logged rather than thrown.
                if (schedulerThread != null && !schedulerThread.Join(20000))
                {
                    log.Error("The RDM scheduler thread did not stop in time and is aborted.");
                    schedulerThread?.Abort();
                }
            }
            catch (ThreadStateException ex)
            {
                log.Error("The RDM scheduler thread could not be stopped.", ex);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                log.Error("Invalid timeout while stopping the RDM scheduler thread.", ex);
            }
            catch (ObjectDisposedException ex)
            {
                log.Error("The RDM scheduler thread has already been disposed.", ex);
            }
            catch (SecurityException ex)
            {
                log.Error("Missing permission to abort the RDM scheduler thread.", ex);
            }
            catch (ThreadAbortException)
            {
                Thread.ResetAbort();
            }

            schedulerThread = null;
            // After this, any device call still in progress finds no interface and skips the
            // device.
            comInterface = null;
        }

        protected void OnRdmDataReceived(RdmDataReceivedEventArgs e)
        {
            RdmDataReceived?.Invoke(this, e);
        }

        private void Run()
        {
            while (running)
            {
                bool sent = false;
                long start = HighResolutionCounter.Microseconds;
                waitEvent.Reset();
                if (TargetHandle != 0UL)
                {
                    int waitTime;
                    for (byte port = 0; port < 2; port++)
                    {
                        ConcurrentQueue<RdmInterfaceRequestBase> queue = requestQueues[port];
                        RdmInterfaceRequestBase request;
                        // Only one request per port is taken each cycle, so a port sends at most
                        // one request per roughly 25 ms cycle.
                        if (!queue.IsEmpty && queue.TryDequeue(out request))
                        {
                            SendRdmRequest(request);
                            sent = true;
                        }
                    }

                    // The wait lies between 2 and 25 ms. Example: sends that took 5 ms leave a 20
                    // ms wait before responses are read.
                    waitTime = (int)Math.Max(2L, 25L - (HighResolutionCounter.Microseconds - start) / 1000L);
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

                    // Both ports are polled every cycle, whether or not a request went out.
                    for (byte port = 0; port < 2; port++)
                    {
                        uint packetId = 0;
                        ushort responseFlags = 0;
                        byte[] response = ReadRdmResponse(port, ref packetId, ref responseFlags);
                        if (response != null)
                        {
                            RaiseRdmDataReceived(response, packetId, (ENetDmxRdmResponseFlags)responseFlags, port);
                        }
                    }
                }
                else
                {
                    waitEvent.WaitOne(2);
                }
            }
        }

        /// <summary>
        /// Returns null when there is no interface, when a programmer is running or when the device
        /// call throws. The packet id and flags are filled only by the device call.
        /// </summary>
        private byte[] ReadRdmResponse(byte port, ref uint packetId, ref ushort responseFlags)
        {
            byte[] response = null;
            try
            {
                TiUsbComInterface currentInterface = comInterface;
                if (currentInterface != null && !currentInterface.IsProgrammerRunning)
                {
                    ITorverexTiUsbCom tiUsbCom = currentInterface;
                    ulong handle = TargetHandle;
                    tiUsbCom.DevGetRdmIn(ref handle, port, out response, out packetId, out responseFlags);
                }
            }
            catch (Exception ex)
            {
                log.Error("Failed to read the RDM response: " + ex.Message, ex);
            }

            return response;
        }

        private void SendRdmRequest(RdmInterfaceRequestBase request)
        {
            byte[] response = new byte[0];
            try
            {
                TiUsbComInterface currentInterface = comInterface;
                if (currentInterface != null && !currentInterface.IsProgrammerRunning)
                {
                    ITorverexTiUsbCom tiUsbCom = currentInterface;
                    ulong handle = TargetHandle;
                    byte[] data = request.Data;
                    byte port = request.DestinationPort;
                    uint packetId = request.PacketId;
                    // The response buffer returned by the call is discarded; replies are collected
                    // later by ReadRdmResponse.
                    tiUsbCom.DevSetRdmOut(ref handle, ref data, port, packetId, ref response, 1, 0u);
                }
            }
            catch (Exception ex)
            {
                log.Error("Failed to send the RDM request: " + ex.Message, ex);
            }
        }

        private void RaiseRdmDataReceived(byte[] data, uint packetId, ENetDmxRdmResponseFlags responseFlags, byte port)
        {
            if (data != null)
            {
                OnRdmDataReceived(new RdmDataReceivedEventArgs(data, packetId, responseFlags, port));
            }
        }
    }
}
