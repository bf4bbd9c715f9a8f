/*
 * Carries the result of one RDM discovery step: the topology element found, what kind of event
 * occurred, the port device, the discovery type and whether the device had been lost. Only Element
 * and EventType are public. Port, DiscoveryType and DeviceWasLost, like the constructor, are
 * internal, so code outside the assembly can read the event but cannot build one.
 */
using System;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Model.RunTimeModel;

namespace Torverex.Devices.Rdm.Logic.Args
{
    public class RdmDeviceDiscoveryEventArgs : EventArgs
    {
        private readonly RdmTopologyElement _element;
        private readonly RdmDeviceDiscoveryEventType _eventType;
        private readonly RdmPortDevice _port;
        private readonly DiscoveryType _discoveryType;
        /// <summary>
        /// Set only by the constructor, so it reflects the state the creator passed in, not
        /// anything worked out in this class.
        /// </summary>
        private readonly bool _deviceWasLost;

        internal RdmDeviceDiscoveryEventArgs(RdmTopologyElement element, RdmPortDevice port, DiscoveryType discoveryType, RdmDeviceDiscoveryEventType eventType, bool deviceWasLost)
        {
            _element = element;
            _port = port;
            _discoveryType = discoveryType;
            _eventType = eventType;
            _deviceWasLost = deviceWasLost;
        }

        public RdmTopologyElement Element
        {
            get { return _element; }
        }

        public RdmDeviceDiscoveryEventType EventType
        {
            get { return _eventType; }
        }

        internal RdmPortDevice Port
        {
            get { return _port; }
        }

        internal DiscoveryType DiscoveryType
        {
            get { return _discoveryType; }
        }

        internal bool DeviceWasLost
        {
            get { return _deviceWasLost; }
        }
    }
}
