/*
 * Event arguments carrying the controller device that was removed; the reference cannot change
 * after construction.
 */
using System;

namespace Torverex.Devices.Rdm.Logic.Args
{
    class RdmControllerDeviceRemovedArgs : EventArgs
    {
        public RdmControllerDeviceRemovedArgs(RdmControllerDevice device)
        {
            Device = device;
        }

        public RdmControllerDevice Device { get; }
    }
}
