/*
 * Steps of an ENET file upload, from Closed through the run-level, start and acknowledge waits to
 * Completed or Failed.
 */
namespace Torverex.Devices.Contracts.Internal.Enet.Management
{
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
}
