/*
 * Contract for one indexed RDM port that sends commands, lists its root devices and can be
 * switched active or inactive.
 */
using System;

namespace Torverex.Contracts.Rdm
{
    public interface IRdmPort : IRdmCommandSender, IRdmRootDeviceProvider
    {
        bool IsRdmActive { get; }
        byte Index { get; }
        IRdmRootDevice[] RootDevices { get; }
        IRdmController Controller { get; }

        void Activate();
        void Deactivate();
    }
}
