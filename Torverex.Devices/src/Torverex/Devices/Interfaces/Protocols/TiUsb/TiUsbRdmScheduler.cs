/*
 * Passes RDM requests to the TiUsb manager and raises responses to subscribers, without running a
 * thread of its own. QueueRdmRequest wraps the request and this scheduler in an RdmOutInComJob for
 * the request's port. ProcessRdmResponse filters incoming responses and raises RdmDataReceived.
 * Requests are accepted only between Enable and Disable.
 */
using System;
using System.Threading;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.Protocols.TiUsb.Management;
using Torverex.Devices.Interfaces.Rdm;
using Torverex.Devices.Rdm.Structs;

namespace Torverex.Devices.Interfaces.Protocols.TiUsb
{
    /// <summary>
    /// Passes RDM requests to the TiUsb manager and distributes the received responses.
    /// </summary>
    public class TiUsbRdmScheduler : IDisposable
    {
        private readonly TiUsbManager tiUsbManager;
        private bool enabled;
        private ulong targetHandle;
        private readonly ManualResetEvent requestEvent = new ManualResetEvent(false);

        public TiUsbRdmScheduler(TiUsbManager tiUsbManager)
        {
            this.tiUsbManager = tiUsbManager;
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
                requestEvent?.Dispose();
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
        /// Only toggles the flag. Repeated calls have no effect, and no thread or device state is
        /// touched.
        /// </summary>
        public void Enable()
        {
            if (enabled)
            {
                return;
            }

            enabled = true;
        }

        public void Disable()
        {
            if (!enabled)
            {
                return;
            }

            enabled = false;
        }

        /// <summary>
        /// Returns false while disabled or for ports 2 and up. A nonzero handle different from the
        /// current one re-targets the scheduler before the job is handed over.
        /// </summary>
        internal bool QueueRdmRequest(RdmRequest request, ulong handle = 0UL)
        {
            if (!enabled)
            {
                return false;
            }

            if (TargetHandle != handle && handle != 0UL)
            {
                TargetHandle = handle;
            }

            int port = request.DestinationPort;
            if (port >= 2)
            {
                return false;
            }

            tiUsbManager.SetCurrentRdmComJob(new RdmOutInComJob(this, request), port);
            requestEvent.Set();
            return true;
        }

        /// <summary>
        /// Null data or a port of 2 or more is dropped silently. The raw flag bits are cast to
        /// ENetDmxRdmResponseFlags unchanged.
        /// </summary>
        internal void ProcessRdmResponse(byte[] data, byte port, uint packetId, ushort responseFlags)
        {
            if (data == null)
            {
                return;
            }

            if (port >= 2)
            {
                return;
            }

            RaiseRdmDataReceived(data, packetId, (ENetDmxRdmResponseFlags)responseFlags, port);
        }

        private void OnRdmDataReceived(RdmDataReceivedEventArgs e)
        {
            RdmDataReceived?.Invoke(this, e);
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
