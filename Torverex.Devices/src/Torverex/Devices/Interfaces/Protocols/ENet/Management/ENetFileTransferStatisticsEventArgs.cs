/*
 * Event data holding a snapshot of a file transfer's progress: its state, the caller's token, a
 * display name, byte counts and elapsed time. All of these are fixed at construction and exposed
 * read-only.
 */
using System;
using Torverex.Base.Logging;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management.EventArgs;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Management;

public class ENetFileTransferStatisticsEventArgs : EventArgs
{
    private readonly Torverex.Devices.ENet.Management.ENetFileTransferState currentState;

    private readonly object token;

    private readonly string displayName;

    /// <summary>
    /// Stored exactly as given. The constructor does not check it against bytesTotal or reject a
    /// zero total, so a progress fraction such as 512 of 2048, giving 25 percent, needs its own
    /// guard.
    /// </summary>
    private readonly int bytesTransferred;

    private readonly int bytesTotal;

    private readonly TimeSpan totalTransferTime;

    public Torverex.Devices.ENet.Management.ENetFileTransferState CurrentState => currentState;

    public object Token => token;

    public string DisplayName => displayName;

    public int BytesTransferred => bytesTransferred;

    public int BytesTotal => bytesTotal;

    public TimeSpan TotalTransferTime => totalTransferTime;

    public ENetFileTransferStatisticsEventArgs(Torverex.Devices.ENet.Management.ENetFileTransferState currentState, object token, string displayName, int bytesTransferred, int bytesTotal, TimeSpan totalTransferTime)
    {
        this.currentState = currentState;
        this.token = token;
        this.displayName = displayName;
        this.bytesTransferred = bytesTransferred;
        this.bytesTotal = bytesTotal;
        this.totalTransferTime = totalTransferTime;
    }
}
