/*
 * Event data naming the device user that held the connection before it was released; the value is
 * fixed at construction.
 */
using System;
using Torverex.Devices.ENet.Management;

namespace A
{
    internal sealed class ConnectionReleasedEventArgs : EventArgs
    {
        private readonly IEnetDeviceUser previousUser;
        /// <summary>
        /// May be null, since GiveBackRemoteDevice raises the event even when no owner was
        /// recorded.
        /// </summary>
        public ConnectionReleasedEventArgs(IEnetDeviceUser previousUser) { this.previousUser = previousUser; }
        public IEnetDeviceUser PreviousUser { get { return this.previousUser; } }
    }
}
