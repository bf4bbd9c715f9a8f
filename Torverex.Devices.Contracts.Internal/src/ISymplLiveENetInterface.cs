/*
 * Extends the Guid-keyed live ENet interface with the Sympl hardware type. It adds an event raised
 * for received ENet2 messages and a call that reports a remote Sympl device as active.
 */
using System;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;

namespace Torverex.Devices.Contracts.Internal
{
  /// <summary>Interface for a live ENet interface of Sympl hardware.</summary>
  interface ISymplLiveENetInterface : ILiveENetInterface<Guid>
  {
    /// <summary>HardwareType.</summary>
    SymplHardwareType HardwareType { get; }
    event EventHandler<ENet2MessageReceivedEventArgs> Interface_MessageReceived;
    void Interface_NotifyDeviceActive(IRemoteENet2DeviceSympl device);
  }
}
