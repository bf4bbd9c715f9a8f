using System;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Logic.Args;
using Torverex.Devices.Rdm.Logic.Packets;
using Torverex.Devices.Rdm.Logic.Scheduler;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Devices.Rdm.Serialization;
using Torverex.Devices.Rdm.Serialization.ByteArrayReader;
using Torverex.Devices.Rdm.Structs;
using log4net;

namespace Torverex.Devices.Rdm.Logic.Collection
{
    /// <summary>
    /// Base class for processing the RDM responses received on a port and scheduling
    /// the follow-up requests.
    /// </summary>
    internal abstract class RdmDiscoveryHandler : IDisposable
    {
        /// <summary>
        /// Gets the port device.
        /// </summary>
        /// <value>
        /// The port device.
        /// </value>
        protected RdmPortDevice PortDevice { get; }

        /// <summary>
        /// The RDM model manager.
        /// </summary>
        private readonly RdmModelManager _rdmModelManager;

        protected RdmModelManager RdmModelManager => _rdmModelManager;

        /// <summary>
        /// The logger is created on first use; two threads racing here at worst fetch the same
        /// named logger twice.
        /// </summary>
        protected static ILog Logger { get { return _logger ?? (_logger = LogManager.GetLogger("RDM Discovery Handler")); } }
        private static ILog _logger;

        /// <summary>
        /// Gets the special common RDM logger.
        /// </summary>
        protected static ILog LoggerRdm => _loggerRdm ?? (_loggerRdm = LogManager.GetLogger("RDM"));
        private static ILog _loggerRdm;

        /// <summary>
        /// The model manager is read through the port device once, so the port device must already
        /// be attached to a controller with an RDM manager.
        /// </summary>
        protected RdmDiscoveryHandler(RdmPortDevice portDevice)
        {
            PortDevice = portDevice;
            _rdmModelManager = PortDevice.RdmControllerDevice.RdmManager.RdmModelManager;
        }

        /// <summary>
        /// Each handler detaches its own event subscriptions here; callers should treat the handler
        /// as unusable afterwards.
        /// </summary>
        public abstract void Dispose();

        /// <summary>
        /// Performs a discovery cycle.
        /// </summary>
        public abstract void DoDiscovery();

        /// <summary>
        /// Resets the wait for a pending RDM response.
        /// </summary>
        public abstract void ResetPendingResponse();

        /// <summary>
        /// Handles the receipt of some known RDM response.
        /// </summary>
        /// <param name="scheduledItem">The item that was scheduled for transmit that yielded the received packet, if non-null.</param>
        /// <param name="packet">The packet.</param>
        public abstract void HandleReceivedPacket(RdmTransmitItem scheduledItem, DmxPacket packet);

        /// <summary>
        /// Event triggered when an RDM device was not found by the RDM manager.
        /// </summary>
        private EventHandler<RdmDeviceLostEventArgs> _rdmDeviceLost;


        private EventHandler _rdmRespondersChanged;


        /// <summary>
        /// Explicit accessors over a private delegate field keep raising the event inside this
        /// class; derived handlers raise it through OnRdmDeviceLost.
        /// </summary>
        public event EventHandler<RdmDeviceLostEventArgs> RdmDeviceLost
        {
            add { _rdmDeviceLost += value; }
            remove { _rdmDeviceLost -= value; }
        }


        public event EventHandler RdmRespondersChanged
        {
            add { _rdmRespondersChanged += value; }
            remove { _rdmRespondersChanged -= value; }
        }



        /// <summary>
        /// Subscribes to the model events.
        /// </summary>
        protected virtual void SubscribeToModelEvents()
        {

        }

        /// <summary>
        /// Raises the <see cref="RdmRespondersChanged"/> event.
        /// </summary>
        protected virtual void OnRdmChangeOfRespondersOccurred()
        {
            // The null-conditional call makes raising with no subscribers a no-op.
            _rdmRespondersChanged?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Raises the <see cref="RdmDeviceLost"/> event.
        /// </summary>
        /// <param name="args">The arguments.</param>
        protected virtual void OnRdmDeviceLost(RdmDeviceLostEventArgs args)
        {
            // Subscribers run on the thread that handled the response, so a slow subscriber delays
            // the next packet.
            _rdmDeviceLost?.Invoke(this, args);
        }

    }
}
