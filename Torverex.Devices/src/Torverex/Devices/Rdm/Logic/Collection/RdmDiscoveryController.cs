using System.Collections.Generic;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Logic.Args;
using Torverex.Devices.Rdm.Logic.Packets;
using Torverex.Devices.Rdm.Logic.Scheduler;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Devices.Rdm.Serialization;
using Torverex.Devices.Rdm.Serialization.ByteArrayReader;

namespace Torverex.Devices.Rdm.Logic.Collection
{
    /// <summary>
    /// Forwards poll requests and received packets to the active RDM discovery handler.
    /// Poll requests are queued while the handler cannot take them.
    /// </summary>
    internal sealed class RdmDiscoveryController
    {
        /// <summary>
        /// Written and read without locking, so handler swaps must not race with scheduling or
        /// packet delivery.
        /// </summary>
        private RdmDiscoveryHandler _handler;
        private readonly Queue<RdmPollRequest> _pendingPollRequests = new Queue<RdmPollRequest>();

        /// <summary>
        /// Gets the active rdm discovery handler.
        /// </summary>
        public RdmDiscoveryHandler Handler
        {
            get { return _handler; }
        }

        /// <summary>
        /// Sets the active rdm discovery handler.
        /// </summary>
        /// <param name="handler">The handler.</param>
        public void SetHandler(RdmDiscoveryHandler handler)
        {
            _handler = handler;
        }

        /// <summary>
        /// Schedules the poll request on the active handler, or queues it until one can take it.
        /// </summary>
        /// <param name="request">The poll request.</param>
        public void SchedulePoll(RdmPollRequest request)
        {
            // Only the standard handler can take poll requests; until one is set they are queued.
            if (Handler is RdmStandardDiscoveryHandler)
            {
                ((RdmStandardDiscoveryHandler) Handler).SchedulePoll(request);
                return;
            }

            _pendingPollRequests.Enqueue(request);
        }

        /// <summary>
        /// Hands the queued poll requests to the active handler and runs its discovery.
        /// </summary>
        public void DoDiscovery()
        {
            if (Handler is RdmStandardDiscoveryHandler)
            {
                // Queued requests are flushed in arrival order before the discovery cycle runs.
                while (_pendingPollRequests.Count > 0)
                {
                    ((RdmStandardDiscoveryHandler) _handler).SchedulePoll(_pendingPollRequests.Dequeue());
                }
            }

            // With no handler set, calls are ignored and queued requests stay pending.
            _handler?.DoDiscovery();
        }

        internal void HandleReceivedPacket(RdmTransmitItem scheduledItem, DmxPacket packet)
        {
            _handler?.HandleReceivedPacket(scheduledItem, packet);
        }
    }
}
