/*
 * RDM controller with name, id, ports and root devices, which can also send commands itself.
 */
using System;

namespace Torverex.Contracts.Rdm
{
    public interface IRdmController : IRdmCommandSender, IRdmRootDeviceProvider
    {
        string Name { get; }
        Guid Id { get; }
        IRdmPort[] Ports { get; }
        IRdmRootDevice[] RootDevices { get; }
    }
}
