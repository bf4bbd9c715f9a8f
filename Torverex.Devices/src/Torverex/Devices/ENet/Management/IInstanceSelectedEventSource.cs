using Torverex.Devices.ENet.Protocol;
using System;
using Torverex.Devices.Contracts.Internal.Enet.Management;

namespace Torverex.Devices.ENet.Management
{
#if REPEAT_OF_030 // repeat of 030's Enet.Management ENetDiscoveryEvent and ENetFileTransferState, left out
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

#endif

    public interface IInstanceSelectedEventSource
    {
        event EventHandler InstanceSelected;
    }
}
