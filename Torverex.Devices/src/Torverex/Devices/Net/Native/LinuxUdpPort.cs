/*
 * Runs a UDP port on one local address through native calls. The constructor starts a receive
 * thread named after that address. Multicast joins and leaves are tracked in a set, so each
 * group's membership is added or dropped only once. Reconnect closes the socket and waits five
 * seconds unless cancelled, then starts a new receive thread. The socket handle and two pipe
 * handles are shared across these paths, and CloseSocket resets them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Torverex.Devices.Net;
using Torverex.Devices.Properties;
using Torverex.Fundamentals.Memory;
using Microsoft.Extensions.Logging;
using System.Net.Sockets;
using static uqEbO1TIB0efiqk0BUT.Fh5RSrTP7QpmTufNG13;

namespace Torverex.Devices.Net.Native
{
    internal sealed class LinuxUdpPort : NativeUdpPort
    {
        private const Int32 SolIp = 0;
        private const Int32 IpAddMembership = 35;
        private const Int32 IpDropMembership = 36;

        private readonly String _adapterName;
        /// <summary>
        /// Two pipe handles; CloseAsync and CloseSocket treat a zero entry as not open.
        /// </summary>
        private readonly Unmanaged<int> _pipeHandles;
        private readonly ILogger _logger;
        private readonly IUdpPortCallback _callback;
        /// <summary>
        /// Joining a group twice calls AddMembership once, and leaving a group never joined does
        /// nothing.
        /// </summary>
        private readonly HashSet<UInt32> _multicastGroups;
        /// <summary>
        /// A value of -1 means no open socket, and CloseSocket skips shutdown in that case.
        /// </summary>
        private Int32 _socket;


        public LinuxUdpPort([DisallowNull] ILogger logger, [DisallowNull] IUdpPortCallback udpPortCallback, SockAddrIn ownAddr, SockAddrIn broadcastAddr, UInt16 port, [DisallowNull] String adapterName) : base(ownAddr, broadcastAddr, port)
        {
            _multicastGroups = new HashSet<UInt32>();

            _logger = logger;
            _callback = udpPortCallback;
            _adapterName = adapterName;
            _pipeHandles = new Unmanaged<Int32>(2, 0);

            _socket = -1;
            var serverName = new IPAddress(ownAddr.Addr.Addr);
            ReceiveThread = new Thread(ReceiveThreadProc) { Name = string.Format(Resources.UdpReceiveThreadName, serverName.ToString()) };
            ReceiveThread.Start();
        }

        public override void JoinMulticastGroup(UInt32 group)
        {
            if (_multicastGroups.Add(group))
            {
                AddMembership(group);
            }
        }

        public override void LeaveMulticastGroup(UInt32 group)
        {
            if (_multicastGroups.Remove(group))
            {
                DropMembership(group);
            }
        }

        protected override unsafe void CloseAsync()
        {
            // Nothing is sent before the port is initialized or while the second pipe handle is
            // zero; otherwise a single byte goes through that handle.
            if (PortInitialized && _pipeHandles.Item[1] != 0)
            {
                Byte* ptr = stackalloc Byte[1] { (Byte)'*' };
                wcMMICToPO2iDt3vq4b.VstTeZSxOT(_pipeHandles.Item[1], ptr, (IntPtr)1);
            }
        }


        protected override void Dispose(Boolean disposing)
        {
            base.Dispose(disposing);
            _pipeHandles.Dispose();
        }

        private unsafe void AddMembership(UInt32 group)
        {
            IpMReqN* mReqN = stackalloc IpMReqN[] { new IpMReqN { MulticastGroupAddress = group, InterfaceAddress = LocalIpAddress.Addr.Addr, InterfaceIndex = 0 } };
            // A -1 result counts as failure and is logged with the group and local address. The
            // group stays in the set either way.
            if (wcMMICToPO2iDt3vq4b.EAtTGqYMpA(_socket, SolIp, IpAddMembership, mReqN, IpMReqN.Size) == -1)
            {
                _logger.LogError(Resources.UdpFailJoinMulticastGroup, new IPAddress(group).ToString(), new IPAddress(LocalIpAddress.Addr.Addr).ToString());
            }
        }

        private unsafe void DropMembership(UInt32 group)
        {
            IpMReqN* mReqN = stackalloc IpMReqN[] { new IpMReqN { MulticastGroupAddress = group, InterfaceAddress = LocalIpAddress.Addr.Addr, InterfaceIndex = 0 } };
            // The result is ignored here, and the group has already been removed from the set.
            wcMMICToPO2iDt3vq4b.EAtTGqYMpA(_socket, SolIp, IpDropMembership, mReqN, IpMReqN.Size);
        }


        /// <summary>
        /// The socket is closed first. If cancellation was requested before or during the
        /// five-second wait, no thread is restarted, because cancellation is checked again after
        /// the delay.
        /// </summary>
        private async void Reconnect()
        {
            // Force close socket.
            CloseSocket();

            if (!ReconnectCancellation.IsCancellationRequested)
            {
                // Wait before try to reconnect (or exit if cancelled)
                try
                {
                    await Task.Delay(5000, ReconnectCancellation.Token);
                }
                catch (TaskCanceledException)
                {
                }
                catch (AggregateException ex) when (ex.InnerExceptions.Count == 1 && ex.InnerExceptions[0] is TaskCanceledException)
                {
                }
            }

            // Recreate server thread.
            if (!ReconnectCancellation.IsCancellationRequested)
            {
                // The name comes from IpAddress here, while the constructor used ownAddr.
                var serverName = new IPAddress(IpAddress);
                ReceiveThread = new Thread(ReceiveThreadProc) { Name = string.Format(Resources.UdpReceiveThreadName, serverName.ToString()) };
                ReceiveThread.Start();
            }
        }

        private unsafe void CloseSocket()
        {
            // The disconnect callback fires only when reconnecting has been cancelled, not on an
            // ordinary reconnect close.
            if (ReconnectCancellation.IsCancellationRequested)
                _callback.SendDisconnectAll();

            // The port is marked uninitialized before any handle is closed, so CloseAsync stops
            // sending through the pipe.
            PortInitialized = false;

            if (_socket != -1)
            {
                wcMMICToPO2iDt3vq4b.FPRTqpkhuS(_socket, SocketShutdown.Both);
                wcMMICToPO2iDt3vq4b.MfLTb1uogE(_socket);
                _socket = -1;
            }
            // Each pipe slot is closed on its own, and zero slots are skipped.
            if ((*_pipeHandles.Item) != 0)
            {
                wcMMICToPO2iDt3vq4b.MfLTb1uogE(*_pipeHandles.Item);
            }
            if ((_pipeHandles.Item[1]) != 0)
            {
                wcMMICToPO2iDt3vq4b.MfLTb1uogE(_pipeHandles.Item[1]);
            }
            // The pair is cleared once both handles are closed.
            _pipeHandles.Clear();
        }
    }
}
