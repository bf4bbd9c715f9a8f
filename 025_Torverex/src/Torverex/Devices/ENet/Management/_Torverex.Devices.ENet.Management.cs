using Torverex.Devices.ENet.Protocol;
using System;

namespace Torverex.Devices.ENet.Management
{
    public enum ENetDiscoveryEvent
    {
        DeviceFound,
        DeviceLost
    }

    /// <summary>
    /// Closed is 0 and therefore the default state.
    /// </summary>
    public enum ENetFileTransferState
    {
        Closed,
        InitialWait,
        SetRunlevelPending,
        UploadStartPending,
        ReadyToSend,
        AwaitReceiveAcknowledge,
        SendEndOfData,
        AwaitEndOfDataAcknowledge,
        Completed,
        Failed
    }

    public interface IInstanceSelectedEventSource
    {
        event EventHandler InstanceSelected;
    }
}
