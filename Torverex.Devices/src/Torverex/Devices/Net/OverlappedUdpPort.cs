/*
 * Runs a background receive loop for one IPv4 UDP socket bound to a local address, handing each
 * datagram to an IUdpPortCallback and rebuilding the socket after a failure. The constructor
 * starts ReceiveThreadProc on a new thread; that method builds the socket through TryCreateSocket,
 * sets up the wait handles and overlapped entry, re-joins the stored multicast groups, then loops
 * on reads. Each of its setup failures and the end of the read loop call ScheduleReconnect, which
 * waits five seconds and starts a fresh receive thread unless ReconnectCancellation is cancelled.
 * JoinMulticastGroup and LeaveMulticastGroup keep the group set under a lock, so groups stored at
 * any time are restored on every new socket.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Torverex.Devices.Properties;
using Torverex.Fundamentals.Memory;
using Microsoft.Extensions.Logging;

namespace Torverex.Devices.Net
{
    sealed partial class OverlappedUdpPort : Torverex.Devices.Net.NativeUdpPort
    {
        private readonly string _adapterName;
        /// <summary>
        /// Sentinel for "no socket": _socket starts with it, and TryCreateSocket returns it through
        /// its out parameter whenever it fails.
        /// </summary>
        private static readonly IntPtr InvalidSocket = (IntPtr) (-1);
        private readonly ILogger _logger;
        /// <summary>
        /// A single entry in unmanaged memory that every read reuses; its H3cw9qIDRX field holds
        /// the same handle as slot 1 of _waitHandles.
        /// </summary>
        private readonly Unmanaged<OverlappedEntry> _overlapped;
        private readonly Torverex.Devices.Net.IUdpPortCallback _callback;
        /// <summary>
        /// Two handles, both passed together to pYMSFVK7pB while a read is pending.
        /// </summary>
        private readonly Unmanaged<IntPtr> _waitHandles;
        /// <summary>
        /// Group addresses as raw uint values; the set doubles as the lock object for join, leave
        /// and re-join.
        /// </summary>
        private readonly HashSet<uint> _multicastGroups;
        private IntPtr _completionPort;
        private IntPtr _socket;

        /// <summary>
        /// The receive thread is started before the constructor returns, so the socket is created
        /// on that thread and may not exist yet when the caller continues.
        /// </summary>
        public OverlappedUdpPort([DisallowNull] ILogger logger, [DisallowNull] Torverex.Devices.Net.IUdpPortCallback udpPortCallback,
            Torverex.Devices.Net.SockAddrIn localAddress, Torverex.Devices.Net.SockAddrIn remoteAddress, ushort port, [DisallowNull] string adapterName)
            : base(localAddress, remoteAddress, port)
        {
            _multicastGroups = new HashSet<uint>();
            _logger = logger;
            _callback = udpPortCallback;
            _adapterName = adapterName;
            _waitHandles = new Unmanaged<IntPtr>(2);
            _overlapped = new Unmanaged<OverlappedEntry>(1);
            _socket = InvalidSocket;
            // The address text is used only to name the thread through
            // Resources.UdpReceiveThreadName.
            string localAddressAsString = new System.Net.IPAddress(localAddress.Addr.Addr).ToString();
            Thread thread = new Thread(ReceiveThreadProc);
            thread.Name = string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.UdpReceiveThreadName, localAddressAsString);
            ReceiveThread = thread;
            ReceiveThread.Start();
        }

        public override void JoinMulticastGroup(uint groupAddress)
        {
            lock (_multicastGroups)
            {
                // Add returns false for an address already stored, so a duplicate join asks for
                // membership only once; a stored address is also re-joined by every new receive
                // thread.
                if (_multicastGroups.Add(groupAddress))
                {
                    AddMembership(groupAddress);
                }
            }
        }

        public override void LeaveMulticastGroup(uint groupAddress)
        {
            lock (_multicastGroups)
            {
                // Remove returns false for an address never joined, and then no drop is requested.
                if (_multicastGroups.Remove(groupAddress))
                {
                    DropMembership(groupAddress);
                }
            }
        }

        protected override unsafe void ReceiveThreadProc()
        {
            using (Unmanaged<Torverex.Devices.Net.SockAddrIn> sourceAddress = new Unmanaged<Torverex.Devices.Net.SockAddrIn>(1))
            using (Unmanaged<byte> message = new Unmanaged<byte>(2048))
            {
                string localAddressAsString = new System.Net.IPAddress(IpAddress).ToString();

                // Describes the receive buffer: S8dwLobs3M is its size (2048) and WaSwEgb84a its
                // pointer. It is set once and reused, so each datagram overwrites the last and
                // callbacks must copy any data they keep before returning.
                ReceiveMessageHeader segment;
                segment.S8dwLobs3M = message.AllocatedSize;
                segment.WaSwEgb84a = message.Item;

                // On failure _socket holds InvalidSocket.
                if (TryCreateSocket(out _socket, LocalIpAddress, true) == false)
                {
                    // FailRetrying makes only the first failure in a run of retries log an error;
                    // later ones stay silent until the recovery message below.
                    if (FailRetrying is false)
                    {
                        _logger.LogError(Resources.UdpFailCreateSocket, localAddressAsString);
                        FailRetrying = true;
                    }

                    ScheduleReconnect();
                    return;
                }

                // The result is kept in _completionPort; zero is treated as failure.
                _completionPort = NativeSocketApi.IZnSp2DrII(_socket, IntPtr.Zero, UIntPtr.Zero, 1);

                if (_completionPort == IntPtr.Zero)
                {
                    _logger.LogError(Resources.UdpFailCreateIoPort, localAddressAsString);
                    ScheduleReconnect();
                    return;
                }

                // Both handles must be non-zero; slot 1 is also stored in the overlapped entry
                // used by every read.
                _waitHandles.Item[0] = NativeSocketApi.SJmSIV7Yyy();
                _waitHandles.Item[1] = _overlapped.Item->H3cw9qIDRX = NativeSocketApi.SJmSIV7Yyy();

                if (_waitHandles.Item[0] == IntPtr.Zero || _waitHandles.Item[1] == IntPtr.Zero)
                {
                    _logger.LogError(Resources.UdpFailCreateHandles, localAddressAsString);
                    ScheduleReconnect();
                    return;
                }

                // Set only after socket, port and handles all exist.
                PortInitialized = true;

                // After a recovery only an information message is logged; the discovery message is
                // sent only when no failure run preceded this start, and its exceptions are
                // swallowed so the loop still starts.
                if (FailRetrying)
                {
                    _logger.LogInformation(Resources.UdpRecovered, localAddressAsString, _adapterName);
                    FailRetrying = false;
                }
                else
                {
                    try
                    {
                        _callback.SendDiscoveryMessage();
                    }
                    catch (Exception)
                    {
                        // Swallow exceptions.
                    }
                }

                // A new socket starts with no memberships, so every stored group is joined again;
                // the lock keeps Join and Leave from changing the set mid-enumeration.
                lock (_multicastGroups)
                {
                    foreach (uint multicastGroupAddress in _multicastGroups)
                    {
                        AddMembership(multicastGroupAddress);
                    }
                }

                while (true)
                {
                    // Both values are passed by reference and may be changed by the call, so they
                    // are reset before each read.
                    int sourceAddressSize = Torverex.Devices.Net.SockAddrIn.Size;
                    uint dwFlags = 0;

                    int size = NativeSocketApi.OaJSTiUyav(_socket, &segment, 1, out uint receivedByteCount, ref dwFlags, sourceAddress.Item, ref sourceAddressSize, _overlapped.Item, IntPtr.Zero);

                    // A result of 0 means the read finished at once and is handled directly; a
                    // non-zero result with error 997 means it is pending and the code waits; any
                    // other result ends the loop and leads to a reconnect.
                    if (size is not 0 && Marshal.GetLastWin32Error() is not 997 /* ERROR_IO_PENDING */)
                    {
                        break;
                    }

                    if (size is 0)
                    {
                        try
                        {
                            // A sender equal to LocalIpAddress marks the datagram as one sent from
                            // this port's own address, which goes to HandleReceivedLocalMessage
                            // without the source address.
                            if (sourceAddress.Item->Addr.Addr != LocalIpAddress.Addr.Addr)
                            {
                                _callback.HandleReceivedMessage(sourceAddress.Item, segment.WaSwEgb84a, (int) receivedByteCount);
                            }
                            else
                            {
                                _callback.HandleReceivedLocalMessage(segment.WaSwEgb84a, (int) receivedByteCount);
                            }
                        }
                        catch (Exception exception)
                        {
                            // Callback exceptions are logged with the sender's address and the
                            // loop carries on with the next read.
                            _logger.LogError(exception, Resources.UdpReceiveError, new System.Net.IPAddress(sourceAddress.Item->Addr.Addr).ToString(), exception.Message);
                        }

                        continue;
                    }

                    // Waits on both handles with no practical timeout; a result of -1 or 0 ends
                    // the loop, any other goes on to fetch the pending read's outcome.
                    size = NativeSocketApi.pYMSFVK7pB(2, _waitHandles.Item, false, uint.MaxValue, false);

                    if (size is -1 || size is 0)
                    {
                        break;
                    }

                    // If this returns false the datagram is skipped and the loop issues a new
                    // read.
                    if (NativeSocketApi.brwSAdofv9(_socket, _overlapped.Item, out receivedByteCount, true, out _))
                    {
                        try
                        {
                            if (sourceAddress.Item->Addr.Addr != LocalIpAddress.Addr.Addr)
                            {
                                _callback.HandleReceivedMessage(sourceAddress.Item, segment.WaSwEgb84a, (int) receivedByteCount);
                            }
                            else
                            {
                                _callback.HandleReceivedLocalMessage(segment.WaSwEgb84a, (int) receivedByteCount);
                            }
                        }
                        catch (Exception exception)
                        {
                            _logger.LogError(exception, Resources.UdpReceiveError, new System.Net.IPAddress(sourceAddress.Item->Addr.Addr).ToString(), exception.Message);
                        }
                    }
                }

                ScheduleReconnect();
            }
        }

        /// <summary>
        /// The base class is disposed first, then the two unmanaged blocks owned by this class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            _waitHandles.Dispose();
            _overlapped.Dispose();
        }

        /// <summary>
        /// Each step is checked in order; on any failure the socket is closed with rYaSa8il2D and
        /// InvalidSocket is returned, so the caller never holds a half-configured socket. The
        /// option values live in unmanaged ints because the option call takes a pointer and a size;
        /// they are freed when the method exits.
        /// </summary>
        private unsafe bool TryCreateSocket(out IntPtr rawSocket, Torverex.Devices.Net.SockAddrIn localAddress, bool dontRoute)
        {
            using Unmanaged<int> optionOneOrTrue = new Unmanaged<int>(1);
            * optionOneOrTrue.Item = 1;

            using Unmanaged<int> optionSixtyFourMegabytes = new Unmanaged<int>(1);
            *optionSixtyFourMegabytes.Item = 64 * 1048576;

            using Unmanaged<int> optionSixteenMegabytes = new Unmanaged<int>(1);
            * optionSixteenMegabytes.Item = 16 * 1048576;

            using Unmanaged<int> optionOneTwentyEight = new Unmanaged<int>(1);
            * optionOneTwentyEight.Item = 128;

            rawSocket = NativeSocketApi.CSmS5ZGLYr(Torverex.Devices.Net.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp);

            // Bail out if socket creation is unsuccessful.
            if (rawSocket == InvalidSocket)
            {
                rawSocket = InvalidSocket;
                return false;
            }

            // Essential for communicating with other devices.
            if (NativeSocketApi.pw5SXLqUn1(rawSocket, System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.Broadcast, optionOneOrTrue.Item, optionOneOrTrue.AllocatedSize) is -1)
            {
                NativeSocketApi.rYaSa8il2D(rawSocket);
                rawSocket = InvalidSocket;
                return false;
            }

            // Set only when dontRoute is true; ReceiveThreadProc always passes true.
            if (dontRoute && NativeSocketApi.pw5SXLqUn1(rawSocket, System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.DontRoute, optionOneOrTrue.Item, optionOneOrTrue.AllocatedSize) is -1)
            {
                NativeSocketApi.rYaSa8il2D(rawSocket);
                rawSocket = InvalidSocket;
                return false;
            }

            // 64 * 1048576 gives a send buffer of 67108864 bytes, while the receive buffer below
            // is 16 * 1048576 = 16777216 bytes and the time-to-live is 128.
            if (NativeSocketApi.pw5SXLqUn1(rawSocket, System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.SendBuffer, optionSixtyFourMegabytes.Item, optionSixtyFourMegabytes.AllocatedSize) is -1)
            {
                NativeSocketApi.rYaSa8il2D(rawSocket);
                rawSocket = InvalidSocket;
                return false;
            }

            if (NativeSocketApi.pw5SXLqUn1(rawSocket, System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.ReceiveBuffer, optionSixteenMegabytes.Item, optionSixteenMegabytes.AllocatedSize) is -1)
            {
                NativeSocketApi.rYaSa8il2D(rawSocket);
                rawSocket = InvalidSocket;
                return false;
            }

            if (NativeSocketApi.pw5SXLqUn1(rawSocket, System.Net.Sockets.SocketOptionLevel.IP, System.Net.Sockets.SocketOptionName.IpTimeToLive, optionOneTwentyEight.Item, optionOneTwentyEight.AllocatedSize) is -1)
            {
                NativeSocketApi.rYaSa8il2D(rawSocket);
                rawSocket = InvalidSocket;
                return false;
            }

            // Binding to localAddress comes last, after all options are set.
            if (NativeSocketApi.c9VSViacrw(rawSocket, localAddress, Torverex.Devices.Net.SockAddrIn.Size) is -1)
            {
                NativeSocketApi.rYaSa8il2D(rawSocket);
                rawSocket = InvalidSocket;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Joins on the interface given by LocalIpAddress; a failure is logged, not thrown, and the
        /// group stays in _multicastGroups.
        /// </summary>
        private unsafe void AddMembership(uint multicastGroupAddress)
        {
            Torverex.Devices.Net.IpMReq ipMreq;

            ipMreq.MulticastGroupAddress = multicastGroupAddress;
            ipMreq.InterfaceAddress = LocalIpAddress.Addr.Addr;

            if (NativeSocketApi.pw5SXLqUn1(_socket, System.Net.Sockets.SocketOptionLevel.IP, System.Net.Sockets.SocketOptionName.AddMembership, &ipMreq, Torverex.Devices.Net.IpMReq.Size) is -1)
            {
                _logger.LogError(Resources.UdpFailJoinMulticastGroup, new System.Net.IPAddress(multicastGroupAddress).ToString(), new System.Net.IPAddress(LocalIpAddress.Addr.Addr).ToString());
            }
        }

        /// <summary>
        /// The result of the drop is not checked.
        /// </summary>
        private unsafe void DropMembership(uint multicastGroupAddress)
        {
            Torverex.Devices.Net.IpMReq ipMreq;

            ipMreq.MulticastGroupAddress = multicastGroupAddress;
            ipMreq.InterfaceAddress = LocalIpAddress.Addr.Addr;

            NativeSocketApi.pw5SXLqUn1(_socket, System.Net.Sockets.SocketOptionLevel.IP, System.Net.Sockets.SocketOptionName.DropMembership, &ipMreq, Torverex.Devices.Net.IpMReq.Size);
        }

        /// <summary>
        /// Runs as async void, so callers do not wait for the delay. Cancellation before or during
        /// the five-second delay stops the reconnect; a TaskCanceledException alone or wrapped as
        /// the only inner exception of an AggregateException both count as cancellation.
        /// </summary>
        private async void ScheduleReconnect()
        {
            NXySUg1aGk();

            if (ReconnectCancellation.IsCancellationRequested)
            {
                return;
            }

            try
            {
                await Task.Delay(5000, ReconnectCancellation.Token);
            }
            catch (TaskCanceledException)
            {
                return;
            }
            catch (AggregateException exception) when (exception.InnerExceptions.Count is 1 && exception.InnerExceptions[0] is TaskCanceledException)
            {
                return;
            }

            // Cancellation requested right as the delay ends is still honoured before a new thread
            // replaces ReceiveThread.
            if (!ReconnectCancellation.IsCancellationRequested)
            {
                string localAddressAsString = new System.Net.IPAddress(IpAddress).ToString();
                ReceiveThread = new Thread(ReceiveThreadProc);
                ReceiveThread.Name = string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.UdpReceiveThreadName, localAddressAsString);
                ReceiveThread.Start();
            }
        }
    }
}
