/*
 * Event data reporting a file transfer's new state, together with the token supplied when the
 * transfer was queued, so a listener can pick out its own transfers.
 */
using System;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management.EventArgs;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Management;

public sealed class ENetFileTransferStateEventArgs : EventArgs
{
    private readonly Torverex.Devices.ENet.Management.ENetFileTransferState currentState;

    /// <summary>
    /// SymplNodeSettingsUploader compares this by reference, so the object's identity, not its
    /// value, links an event to an upload.
    /// </summary>
    private readonly object token;

    public Torverex.Devices.ENet.Management.ENetFileTransferState CurrentState => currentState;

    public object Token => token;

    public ENetFileTransferStateEventArgs(Torverex.Devices.ENet.Management.ENetFileTransferState currentState, object token)
    {
        this.currentState = currentState;
        this.token = token;
    }
}
