using System;
using System.Net;
using System.Net.NetworkInformation;
using log4net;
using Torverex.Contracts.Internal.Utils;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;

namespace Torverex.Devices.Contracts.Internal.Enet.Management
{
    /// <summary>
    /// This is a virtual ENET port. One controller can maintain multiple of these, one per network interface.
    /// </summary>
    public interface IENetPort
    {
        /// <summary>
        /// Network identity of the port: address, mask, broadcast target and MAC.
        /// </summary>
        IPAddress IpAddress { get; }

        IPAddress SubnetMask { get; }

        IPEndPoint DeviceBroadcast { get; }

        string NetworkDescription { get; }

        PhysicalAddress PhysicalAddress { get; }

        /// <summary>
        /// Two separate logs, one for logging and one for notifications.
        /// </summary>
        ILog Log { get; }

        ILog Notify { get; }

        /// <summary>
        /// Count of datagrams that arrived late.
        /// </summary>
        int LateDatagrams { get; }

        /// <summary>
        /// Can be set directly, or changed through Enable and Disable.
        /// </summary>
        bool Enabled { get; set; }

        /// <summary>
        /// Event holding all broadcast data coming from Ethernet linked devices.
        /// </summary>
        event EventHandler<ENet1MessageReceivedEventArgs<IENet1Message>> ENet1BroadcastMessageReceived;

        /// <summary>
        /// Event holding all data coming from Ethernet linked devices.
        /// </summary>
        event EventHandler<ENet2MessageReceivedEventArgs> ENet2MessageReceived;

        void Enable();

        void Disable();

        /// <summary>
        /// Send a remote message.
        /// </summary>
        void SendMessage(
            IENet2Message message,
            IPEndPoint receiver,
            uint sessionNo = 0,
            ushort partNo = 0,
            ushort partCount = 1);
        /// <summary>
        /// Send remote data.
        /// </summary>
        /// <param name="receiver">Target of the data.</param>
        void SendMessage(IValueBuffer<byte> data, IPEndPoint receiver, bool forceBroadcast = false);

        /// <summary>
        /// Only the first length bytes of data are meant to be sent, and forceBroadcast has no
        /// default here.
        /// </summary>
        void SendMessage(byte[] data, int length, IPEndPoint receiver, bool forceBroadcast);

        /// <summary>
        /// Schedule a message for sending with timing constraints. It can be sent with an absolute deadline or with a delay from now.
        /// </summary>
        /// <param name="deadline">An absolute deadline when you want the port to start sending.
        /// If you want a sender to send with a delay, simply add the delay time to NOW</param>
        /// <param name="earliest">A minimum time to wait until sending can start. Normally is 0</param>
        bool ScheduleMessage(IValueBuffer<byte> data, long deadline, long earliest, IPEndPoint receiver, bool sendDirect = false);

        /// <summary>
        /// Schedule a message for sending with timing constraints. It can be sent with an absolute deadline or with a delay from now.
        /// </summary>
        /// <param name="deadline">An absolute deadline when you want the port to start sending.
        /// If you want a sender to send with a delay, simply add the delay time to NOW</param>
        /// <param name="earliest">A minimum time to wait until sending can start. Normally is 0</param>
        bool ScheduleMessage(IENet2Message message, long deadline, long earliest, IPEndPoint receiver, uint sessionNo = 0, ushort partNo = 0, ushort partCount = 1, bool sendDirect = false);
    }
}
