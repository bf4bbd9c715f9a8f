/*
 * Event arguments carrying the controller device that was added; the device is fixed at
 * construction.
 */
using System;

namespace Torverex.Devices.Rdm.Logic.Args
{
    class RdmControllerDeviceAddedArgs : EventArgs
    {
        public RdmControllerDeviceAddedArgs(RdmControllerDevice device)
        {
            Device = device;
        }

        public RdmControllerDevice Device { get; }
    }
}
