using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using System.Net;

namespace Torverex.Devices.Contracts.Internal.Enet.Management
{
    /// <summary>
    /// Server side representation of remote ENet v2 device.
    /// Implements async communications and ENet management functions.
    /// </summary>
    public interface IRemoteENet2DeviceLegacy : IRemoteENet2Device
    {
        /// <summary>
        /// Copy message to outgoing buffer and prepare to send as soon as possible
        /// </summary>
        /// <param name="msg">Message to be sent</param>
        void ScheduleMessage(IENet2Message msg, long deadline, long earliest, IPEndPoint alternativeTarget = null);
        /// <summary>
        /// Schedules like ScheduleMessage but returns whether the message was accepted, so a caller
        /// can tell that a device without a connection dropped it.
        /// </summary>
        bool ScheduleIfConnected(IENet2Message msg, long deadline, long earliest, IPEndPoint alternativeTarget = null);
        /// <summary>
        /// Sends one part of a segmented message; every part of the same payload carries the same
        /// sessionNo, and partNo counts within partCount.
        /// </summary>
        void ScheduleSegmentedMessage(IENet2Message msg, long deadline, long earliest, uint sessionNo, ushort partNo, ushort partCount, IPEndPoint alternativeTarget = null);
        /// <summary>
        /// Segmented form of ScheduleIfConnected; the return value tells whether this part was
        /// queued.
        /// </summary>
        bool ScheduleSegmentedMessageIfConnected(IENet2Message msg, long deadline, long earliest, uint sessionNo, ushort partNo, ushort partCount, IPEndPoint alternativeTarget = null);
        /// <summary>
        /// Sends at once rather than by deadline; false means there was no connection to send on.
        /// </summary>
        bool SendIfConnected(IENet2Message msg);
    }
}
