/*
 * Event arguments reporting a discovery event of a given type for one port device.
 */
using System;

namespace Torverex.Devices.Rdm.Logic.Args
{
    class RdmPortDiscoveryEventArgs : EventArgs
    {
        internal RdmPortDiscoveryEventArgs(RdmPortDevice port, RdmPortDiscoveryEventType eventType)
        {
            PortDevice = port;
            EventType = eventType;
        }
         
        public RdmPortDevice PortDevice { get; }
        /// <summary>
        /// Unlike PortDevice, the event type stays settable after construction.
        /// </summary>
        public RdmPortDiscoveryEventType EventType { get; set; }
    }
}
