/*
 * Event arguments carrying the port device that was removed, set once in the constructor.
 */
using System;

namespace Torverex.Devices.Rdm.Logic.Args
{
    class RdmPortDeviceRemovedArgs : EventArgs
    {
        public RdmPortDeviceRemovedArgs(RdmPortDevice port)
        {
            Port = port;
        }

        public RdmPortDevice Port { get; }
    }
}
