/*
 * Event arguments carrying the port device that was added, set once in the constructor.
 */
using System;

namespace Torverex.Devices.Rdm.Logic.Args
{
    class RdmPortDeviceAddedArgs : EventArgs
    {
        public RdmPortDeviceAddedArgs(RdmPortDevice port)
        {
            Port = port;
        }

        public RdmPortDevice Port { get; }
    }
}
