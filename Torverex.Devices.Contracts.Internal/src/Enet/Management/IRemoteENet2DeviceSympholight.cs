using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using System;

namespace Torverex.Devices.Contracts.Internal.Enet.Management
{
    /// <summary>
    /// Server side representation of remote ENet v2 device.
    /// Implements async communications and ENet management functions.
    /// </summary>
    public interface IRemoteENet2DeviceSympholight : IRemoteENet2Device
    {
        /// <summary>
        /// Identifies this runtime instance of the remote device, as a Guid separate from its
        /// hardware identity.
        /// </summary>
        Guid InstanceId { get; }
        uint PerformanceIndex { get; }
        /// <summary>
        /// This variant has no alternative target, so messages always go to the device's own
        /// endpoint.
        /// </summary>
        void ScheduleMessage(IENet2Message msg, long deadline, long earliest);
        void ScheduleSegmentedMessage(IENet2Message msg, long deadline, long earliest, uint sessionNo, ushort partNo, ushort partCount);
    }
}
