/*
 * Narrows the generic live ENet interface to its Guid instantiation and adds a read-only Sympl
 * hardware type.
 */
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;
namespace Torverex.Devices.Interfaces.Protocols.ENet.Management
{
    using System;
    using Torverex.Devices.Contracts.Internal.Enet.Management;
    using Torverex.Devices.Contracts.Internal.Enet.Protocol;

    public interface ILiveENet2InterfaceSympl : ILiveENetInterface<Guid>
    {
        SymplHardwareType HardwareType { get; }
    }
}
