using System;
using System.Collections.Concurrent;
using System.Linq;
using Torverex.Devices.Contracts;

namespace Torverex.Devices.SerialControlIn
{
    /// <summary>
    /// Owns its PortHandlers: disposing the controller or removing a port also disposes that
    /// handler.
    /// </summary>
    internal abstract class TransceiverControllerBase : IDisposable
    {
        private uint nextMessageId;
        private bool isDisposed;

        /// <summary>
        /// A controller is an instance that utilises the <see cref="PortHandler"/>s of the RdmManager for a specific purpose as DMX or RDM<br/>
        /// All created instances have to register itself with <see cref="RdmManager"/>.<see cref="RdmManager.Register"/>
        /// </summary>
        /// <param name="id">the id of the controller</param>
        /// <param name="rdmManager">the RdmManager, there is no getter for the controller to ensure proper RdmManager Disposing</param>
        protected TransceiverControllerBase(Guid id, RdmManager rdmManager)
        {
            RdmManager = rdmManager;
            Guid = id;
            nextMessageId = 1;
        }

        /// <summary>
        /// var for the <see cref="PortHandler"/>s mapped by the port id (and thus set in <see cref="RdmManager"/>.<see cref="RdmManager.InitializePorts"/>)
        /// </summary>
        private readonly ConcurrentDictionary<int, PortHandler> ports = new ConcurrentDictionary<int, PortHandler>();

        /// <summary>
        /// The method to Process a received RDM Message
        /// </summary>
        /// <param name="result">the result including the response as byte array</param>
        public abstract void ProcessResponse(DeviceReceiveResult result );

        /// <summary>
        /// Called once when the controller is disposed
        /// </summary>
        protected abstract void DisposeCallback();

        /// <summary>
        /// Disposes the controller instance, concrete implementations should do all dispose logic in <see cref="DisposeCallback"/>
        /// </summary>
        public void Dispose()
        {
            if (!isDisposed)
            {
                isDisposed = true;
                // The controller unregisters from the manager before its ports are released, so
                // the manager stops dispatching to it first.
                RdmManager.Unregister(this);
                foreach (PortHandler portHandler in ports.Values)
                {
                    // Unsubscribing before disposing keeps a disposed port from changing its
                    // registration with the manager.
                    portHandler.InstanceActiveChanged -= OnInstanceActiveChanged;
                    portHandler.Dispose();
                }
                ports.Clear();
                // Subclass cleanup runs last, after every port has been released.
                DisposeCallback();
            }
        }

        public Guid Guid { get; }

        /// <summary>
        /// the id of the next message supplied to the controller
        /// </summary>
        public uint NextMessageId
        {
            // Post-increment semantics: the first read returns 1. This is not thread-safe, and it
            // wraps to 0 after uint.MaxValue.
            get
            {
                nextMessageId++;
                return nextMessageId - 1;
            }
        }

        /// <summary>
        /// the count of ports supplied to the controller - maybe 0
        /// </summary>
        public int PortCount => ports.Count;

        /// <summary>
        /// gets the <see cref="RdmManager"/> of the controller
        /// </summary>
        public RdmManager RdmManager { get; }

        /// <summary>
        /// the currently supplied ports
        /// </summary>
        public System.Collections.Generic.IReadOnlyCollection<PortHandler> Ports
        {
            // Returns a snapshot, so callers may enumerate it while ports are added or removed.
            get { return ports.Values.ToList().AsReadOnly(); }
        }

        /// <summary>
        /// adds a port to the instance
        /// </summary>
        /// <param name="port">the port to add</param>
        public void AddPort(PortHandler port)
        {
            // A second port with the same PortId is ignored and is not subscribed.
            if (port != null && ports.TryAdd((int)port.PortId, port))
            {
                port.InstanceActiveChanged += OnInstanceActiveChanged;
            }
        }

        /// <summary>
        /// removes a port from the instance
        /// </summary>
        /// <param name="port">the port to remove</param>
        public void RemovePort(PortHandler port)
        {
            if (port != null && ports != null && ports.TryRemove((int)port.PortId, out var removedPort))
            {
                // Only a port that was actually in the collection is unsubscribed and disposed.
                port.InstanceActiveChanged -= OnInstanceActiveChanged;
                port.Dispose();
            }
        }

        /// <summary>
        /// tries to get the portHandler with the specified portId
        /// </summary>
        /// <param name="portId">the portId of the port to get</param>
        /// <param name="portHandler">the portHandler if it was part of the instance</param>
        /// <returns>true if portHandler was part of the instance false otherwise</returns>
        public bool TryGetPort(int portId, out PortHandler portHandler)
        {
            if (ports.TryGetValue(portId, out var port))
            {
                portHandler = port;
                return true;
            }
            portHandler = null;
            return false;
        }

        private void OnInstanceActiveChanged(object sender, bool active)
        {
            // The port's registration with the manager follows its active state: active ports are
            // registered and inactive ones unregistered.
            if (sender is PortHandler port)
            {
                if (active)
                    RdmManager.Register(port);
                else
                    RdmManager.Unregister(port);
            }
        }
    }
}
