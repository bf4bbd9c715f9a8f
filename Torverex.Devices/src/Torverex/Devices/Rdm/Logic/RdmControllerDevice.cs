/*
 * Base for RDM controllers that own a set of port devices keyed by port id and send requests
 * through a subclass. Adding a port subscribes to its enabled-state changes, which register or
 * unregister it with the shared RdmManager. Removing a port, or disposing the controller, detaches
 * and disposes the ports, and Dispose also removes the controller from the manager before calling
 * the subclass's OnDispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Collections.Concurrent;

using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Structs;

namespace Torverex.Devices.Rdm.Logic
{
    internal abstract class RdmControllerDevice : IDisposable
    {
        private uint _packetId;
        private bool _isDisposed;

        protected RdmControllerDevice(Guid guid, RdmManager rdmManager)
        {
            RdmManager = rdmManager;

            Guid = guid;
            _packetId = 0x00000001;
        }

        public Guid Guid { get; }

        /// <summary>
        /// Each read advances the counter and returns the prior value, so successive reads yield 1,
        /// 2, 3 and so on.
        /// </summary>
        public uint PacketId
        {
            get
            {
                _packetId++;
                return _packetId - 1;
            }
        }

        public int PortCount => _rdmPorts.Count;

        public RdmManager RdmManager { get; }

        private readonly ConcurrentDictionary<int, RdmPortDevice> _rdmPorts = new ConcurrentDictionary<int, RdmPortDevice>();
        /// <summary>
        /// Returns a copied list, so callers get a snapshot that later adds or removes don't
        /// change.
        /// </summary>
        public IReadOnlyCollection<RdmPortDevice> Ports => _rdmPorts.Values.ToList().AsReadOnly();

        public abstract void SendRdmRequest(RdmRequest request);
        protected abstract void OnDispose();

        public void AddPort(RdmPortDevice portDevice)
        {
            if (portDevice != null)
            {
                // A null port, or one whose PortId is already present, is ignored and gets no
                // subscription.
                if (_rdmPorts.TryAdd(portDevice.PortId, portDevice))
                {
                    portDevice.IsEnabledChanged += HandlePortEnabledStateChanged;
                }
            }
        }

        public void RemovePort(RdmPortDevice portDevice)
        {
            if (portDevice != null && _rdmPorts != null)
            {
                RdmPortDevice port;
                if (_rdmPorts.TryRemove(portDevice.PortId, out port))
                {
                    portDevice.IsEnabledChanged -= HandlePortEnabledStateChanged;
                    // The controller owns removed ports and disposes them here.
                    portDevice.Dispose();
                }
            }
        }

        /// <summary>
        /// index is the port id key, not a position in Ports.
        /// </summary>
        public bool TryGetPort(int index, out RdmPortDevice portDevice)
        {
            RdmPortDevice port;
            if (_rdmPorts.TryGetValue(index, out port))
            {
                portDevice = port;
                return true;
            }

            portDevice = null;
            return false;
        }

        public void Dispose()
        {
            if (!_isDisposed)
            {
                _isDisposed = true;

                // Leaves the manager first, then unsubscribes and disposes every port, and calls
                // OnDispose last, after the port set is empty.
                RdmManager.RemoveController(this);

                foreach (var rdmPort in _rdmPorts.Values)
                {
                    rdmPort.IsEnabledChanged -= HandlePortEnabledStateChanged;
                    rdmPort.Dispose();
                }

                _rdmPorts.Clear();

                OnDispose();
            }
        }

        private void HandlePortEnabledStateChanged(object sender, bool enabled)
        {
            var port = sender as RdmPortDevice;
            if (port != null)
            {
                // Enabling registers the port with the manager and disabling unregisters it;
                // senders that are not RdmPortDevice are ignored.
                if (enabled)
                {
                    RdmManager.RegisterPort(port);
                }
                else
                {
                    RdmManager.UnregisterPort(port);
                }
            }
        }
    }
}
