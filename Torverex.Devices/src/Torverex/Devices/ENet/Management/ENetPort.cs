/*
 * Binds one network interface's IPv4 address to UDP port 31772 and carries ENet datagrams in both
 * directions. Enable opens the sockets and starts one receive thread, plus a second thread on a
 * broadcast-bound UdpClient on Unix. It uses the external native scheduler when it is available,
 * or a NativeUdpClient with an internal scheduler otherwise. The receive threads share _enabled as
 * their run flag, drop datagrams from the local address or from another subnet, read a 4-byte
 * little-endian packet type and raise the ENet1 or ENet2 event under _receiveLock. Outgoing data
 * goes to the scheduler with an earliest and a deadline time, and receivers off the local subnet
 * are replaced by the limited broadcast address; Disable clears _enabled before waking and joining
 * the threads.
 */
using A;
using Torverex.Base.Net;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.Utils;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Network;
using NativeUdpClient = Torverex.Devices.Net.NativeUdpClient;
using UdpSchedulerExternal = Torverex.Devices.Net.UdpSchedulerExternal;
using UdpSchedulerInternal = Torverex.Devices.Net.UdpSchedulerInternal;
using log4net;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
#nullable enable
namespace Torverex.Devices.ENet.Management
{
    public sealed class ENetPort : IENetPort
    {
        /// <summary>
        /// Compared against the first four bytes of each datagram, read little-endian, to choose
        /// ENet1 or ENet2 decoding.
        /// </summary>
        private const uint PacketTypeENet1 = 1162040645u;
        private const uint PacketTypeENet2 = 1952796229u;

        // ReSharper disable once InconsistentNaming
        private readonly object _lock = new object();
        // ReSharper disable once InconsistentNaming
        private static readonly IPEndPoint _globalBroadcast = new IPEndPoint(IPAddress.Broadcast, 31772);
        // ReSharper disable once InconsistentNaming
        private readonly object _receiveLock = new object();

        // ReSharper disable once InconsistentNaming
        private static int _balance;

        // ReSharper disable once InconsistentNaming
        private readonly IPEndPoint _localReceiver;
        // ReSharper disable once InconsistentNaming
        private readonly IValueBufferManager<byte> _bufferManager;
        // ReSharper disable once InconsistentNaming
        private NativeUdpClient? _networkClient;
        // ReSharper disable once InconsistentNaming
        private UdpClient _networkClient1;
        // ReSharper disable once InconsistentNaming
        private IUdpScheduler? _scheduler;
        // ReSharper disable once InconsistentNaming
        private Thread? _receiverThread;
        // ReSharper disable once InconsistentNaming
        private Thread? _receiverThread1;
        // ReSharper disable once InconsistentNaming
        private ILog? _logInterface;
        // ReSharper disable once InconsistentNaming
        private ILog? _notifyLogInterface;
        // ReSharper disable once InconsistentNaming
        private uint _numberOfErrors;
        // ReSharper disable once InconsistentNaming
        private uint _threshold;
        // ReSharper disable once InconsistentNaming
        private uint _errorCountHelper;
        // ReSharper disable once InconsistentNaming
        private readonly IPAddress _ipAddress;
        // ReSharper disable once InconsistentNaming
        private readonly IPAddress _subnetMask;
        // ReSharper disable once InconsistentNaming
        private readonly IPEndPoint _deviceBroadcast;
        // ReSharper disable once InconsistentNaming
        private readonly string _networkDescription;
        // ReSharper disable once InconsistentNaming
        private readonly PhysicalAddress _physicalAddress;
        // ReSharper disable once InconsistentNaming
        private volatile bool _enabled;

        /// <summary>
        /// Derives the subnet broadcast endpoint from the address and mask, but opens no socket
        /// until Enable. Throws ArgumentException when the address and mask have different byte
        /// lengths, for example an IPv4 address with an IPv6 mask.
        /// </summary>
        public ENetPort(string networkDescription, PhysicalAddress physicalAddress, IPAddress address, IPAddress netmask)
        {
            _networkDescription = networkDescription;
            _physicalAddress = physicalAddress;
            _ipAddress = address;
            _subnetMask = netmask;
            // Pool of 2048-byte buffers; GetBuffer() and the ENet2 ScheduleMessage overload take
            // buffers of this full length.
            _bufferManager = new ValueBufferManager<byte>(2048);

            byte[] addressBytes = address.GetAddressBytes();
            byte[] maskBytes = netmask.GetAddressBytes();

            if (addressBytes.Length != maskBytes.Length)
            {
                throw new ArgumentException("Length of both addresses and subnet mask must be the same.");
            }

            byte[] broadcastBytes = new byte[addressBytes.Length];
            for (int i = 0; i < broadcastBytes.Length; i++)
            {
                broadcastBytes[i] = (byte)(addressBytes[i] | ~maskBytes[i]);
            }

            _deviceBroadcast = new IPEndPoint(new IPAddress(broadcastBytes), 31772);
            // Goes through the IpAddress property, which reads _ipAddress, so this line must stay
            // after that field is assigned.
            _localReceiver = new IPEndPoint(IpAddress, 31772);
            // The port starts closed; the receive loops and both ScheduleMessage overloads check
            // this flag.
            _enabled = false;
        }

        public IPAddress IpAddress => _ipAddress;
        public IPAddress SubnetMask => _subnetMask;
        public IPEndPoint DeviceBroadcast => _deviceBroadcast;
        public static IPEndPoint GlobalBroadcast => _globalBroadcast;
        public string NetworkDescription => _networkDescription;
        public PhysicalAddress PhysicalAddress => _physicalAddress;

        /// <summary>
        /// The logger is looked up on first use and then cached in the field.
        /// </summary>
        public ILog Log => _logInterface ?? (_logInterface = LogManager.GetLogger("ENet.Management.ENetPort", "Torverex.Log"));

        public ILog Notify => _notifyLogInterface ?? (_notifyLogInterface = LogManager.GetLogger("Torverex.NotificationCenter", "Torverex.Log"));

        /// <summary>
        /// Reports 0 while the port is disabled, because Disable sets _scheduler to null.
        /// </summary>
        public int LateDatagrams => _scheduler?.LateDatagrams ?? 0;

        public bool Enabled
        {
            get => _enabled;

            set
            {
                // Enable and Disable take _lock again; Monitor locks are reentrant, so nesting
                // them inside this lock does not block.
                lock (_lock)
                {
                    if (_enabled == value)
                    {
                        return;
                    }

                    // Only a real change of state reaches this point, so exactly one of the two
                    // calls runs.
                    if (_enabled)
                    {
                        Disable();
                    }
                    else
                    {
                        Enable();
                    }
                }
            }
        }

        public static IList<Tuple<IPAddress, IPAddress>> GetIPv4Info(NetworkInterface networkInterface)
        {
            // On Unix and macOS the list comes from UnixIpInfoTools, looked up by interface name;
            // on other platforms it is built from the interface's unicast addresses.
            if (Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX)
            {
                return UnixIpInfoTools.GetIPv4Mask(networkInterface.Name);
            }

            List<Tuple<IPAddress, IPAddress>> ret = new List<Tuple<IPAddress, IPAddress>>();

            foreach (var unicast in networkInterface.GetIPProperties().UnicastAddresses)
            {
                // IPv6 entries are skipped, so an interface without IPv4 addresses yields an empty
                // list rather than null.
                if (unicast.Address.AddressFamily == AddressFamily.InterNetwork)
                {
                    ret.Add(new Tuple<IPAddress, IPAddress>(unicast.Address, unicast.IPv4Mask));
                }
            }

            return ret;
        }

        public static bool SubnetEquals(IPAddress? ipAddress1, IPAddress? ipAddress2, IPAddress? mask)
        {
            // A null argument gives false rather than an exception, as does any argument that is
            // not IPv4.
            if (ipAddress1 == null || ipAddress2 == null || mask == null)
            {
                return false;
            }

            if (AddressFamily.InterNetwork != ipAddress1.AddressFamily || AddressFamily.InterNetwork != ipAddress2.AddressFamily || AddressFamily.InterNetwork != mask.AddressFamily)
            {
                return false;
            }

            // Equal addresses match whatever the mask is.
            if (ipAddress1.Equals(ipAddress2))
            {
                return true;
            }

            return ((ipAddress1.Address & mask.Address) == (ipAddress2.Address & mask.Address));
        }

        public event EventHandler<ENet2MessageReceivedEventArgs>? ENet2MessageReceived;

        public event EventHandler<ENet1MessageReceivedEventArgs<IENet1Message>>? ENet1BroadcastMessageReceived;

        public void Enable()
        {
            lock (_lock)
            {
                // A second Enable on an open port returns here without touching the sockets.
                if (_enabled)
                {
                    return;
                }

                // Block size for the external scheduler: 16384, lowered to 4096 once the Unix
                // broadcast socket exists.
                int maxUdpBlockSize = 16384;
                // Set before the sockets and threads exist, because the receive loops run only
                // while it is true; each failure path below clears it again.
                _enabled = true;

                try
                {
                    // The broadcast-bound socket and its second receive thread are created only
                    // when the platform reports Unix.
                    if (Environment.OSVersion.Platform == PlatformID.Unix)
                    {
                        // Bound to the subnet broadcast endpoint, with 32 MiB send and receive
                        // buffers and broadcasting enabled.
                        _networkClient1 = new UdpClient(DeviceBroadcast)
                        {
                            Client =
                            {
                                ReceiveBufferSize = 33554432,
                                SendBufferSize = 33554432
                            },
                            Ttl = 128,
                            EnableBroadcast = true
                        };
                        maxUdpBlockSize = 4096;
                    }
                }
                catch (SocketException e)
                {
                    Log.Error($"Can not instantiate UDP socket (reason: {e.Message}). Please check your network configuration, if you have enabled broadcast support and enough network buffer. For high speed network configure associated network interface MTU >= 8192 and net.inet.ip.fragsize >= 4096.", e);
                    // Leaves the port disabled and without clients, so a later Enable starts from
                    // scratch.
                    _enabled = false;
                    _networkClient = null;
                    _networkClient1 = null;
                    return;
                }

                // ReSharper disable once InconsistentNaming
                UdpSchedulerExternal? _useScheduler = null;

                // On this path the external scheduler does both sending and receiving, and no
                // NativeUdpClient is created.
                if (UdpSchedulerExternal.IsAvailable)
                {
                    _useScheduler = new UdpSchedulerExternal(maxUdpBlockSize)
                    {
                        Active = true
                    };
                    _scheduler = _useScheduler;

                    Log.Info("External native library for high speed UDP communication loaded.");

                    // A bind failure is only logged; the port still counts as enabled and its
                    // receive thread still starts.
                    if (!_useScheduler.Bind(_localReceiver))
                    {
                        Log.Error($"Failed to bind external native library for UDP sockets to address {_localReceiver}.");
                    }
                }
                else
                {
                    try
                    {
                        Log.Info("External native library for high speed UDP communication NOT available - Using internal .NET implementation.");
                        // Bound to the local endpoint with buffers of 33554432 and 67108864 bytes
                        // (32 and 64 MiB). The internal scheduler sends through this client and
                        // gets a fixed block size of 16384 rather than maxUdpBlockSize.
                        _networkClient = new NativeUdpClient(_localReceiver, 33554432, 67108864, true, true);
                        _scheduler = new UdpSchedulerInternal(_networkClient, 16384, $"ENet.Management.ENetPort.UdpScheduler {_localReceiver.Address}")
                        {
                            Active = true
                        };
                    }
                    catch (SocketException e)
                    {
                        Log.Error($"Can not instantiate UDP socket (reason: {e.Message}). Please check your network configuration, if you have enabled broadcast support and enough network buffer. For high speed network configure associated network interface MTU >= 8192 and net.inet.ip.fragsize >= 4096.", e);
                        _enabled = false;
                        _networkClient = null;
                        _networkClient1 = null;
                        return;
                    }
                }

                // Start new listening thread.
                if (_useScheduler != null)
                {
                    _receiverThread = new Thread(receiverThreadUDPScheduler)
                    {
                        Name = $"ENet.Management.ENetPort.ReceiverThread {_localReceiver.Address}"
                    };
                    _receiverThread.Start(_useScheduler);
                }
                else
                {
                    _receiverThread = new Thread(receiverThreadUDPClient)
                    {
                        Name = $"ENet.Management.ENetPort.ReceiverThread {_localReceiver.Address}"
                    };
                    _receiverThread.Start();
                }

                // The second thread reads the broadcast socket; both are created only when the
                // platform reports Unix.
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    _receiverThread1 = new Thread(receiverThread1)
                    {
                        Name = $"ENet.Management.ENetPort.ReceiverThread1 {_localReceiver.Address}"
                    };
                    _receiverThread1.Start();
                }
            }
        }

        public void Disable()
        {
            lock (_lock)
            {
                if (!_enabled)
                {
                    return;
                }

                // Close ENet communication port
                _enabled = false;

                // A non-null _networkClient1 marks the Unix setup with two receive threads;
                // otherwise only one thread and the scheduler need stopping.
                if (_networkClient1 != null)
                {
                    // Stop second receiver immediately.
                    _networkClient1.Send(new byte[1], 1, _localReceiver);

                    // Stop receiver, wait ~5 seconds
                    if (!_receiverThread.Join(5000))
                    {
                        // Reached only if the receive thread has not left its loop within 5000 ms
                        // of _enabled being cleared.
                        _receiverThread.Abort();
                    }

                    _receiverThread = null;
                    // Disposed only after the first receive thread has been joined or aborted.
                    _networkClient?.Dispose();
                    _networkClient = null;

                    // Stop scheduler.
                    _scheduler.Active = false;
                    _scheduler = null;

                    try
                    {
                        // Closing the broadcast client ends the second thread's blocking Receive;
                        // that thread catches the SocketException, re-checks _enabled and leaves
                        // its loop.
                        _networkClient1?.Close();
                    }
                    catch (SocketException)
                    {
                    }

                    // Wait ~5 seconds.
                    if (_receiverThread1 != null && !_receiverThread1.Join(5000))
                    {
                        Log.Error(Resources.ENetReceiveThreadBroadcastJoinFailed);
                        _receiverThread1?.Abort();
                    }

                    // Both references are cleared so that a later Enable creates fresh ones.
                    _receiverThread1 = null;
                    _networkClient1 = null;
                }
                else
                {
                    // Stop scheduler.
                    _scheduler.Active = false;
                    // The scheduler is stopped and dropped before the client it sends through is
                    // disposed.
                    _scheduler = null;

                    // Shutdown connection to wake listener.
                    try
                    {
                        Log.Debug(Resources.EnetUdpBroadcastUnicastShutdown);
                        // Disposing the client ends the blocking Receive in receiverThread, after
                        // which the loop re-checks _enabled and exits.
                        _networkClient?.Dispose();
                    }
                    catch (SocketException)
                    {
                    }

                    _networkClient = null;

                    // Wait ~5 seconds.
                    if (!_receiverThread.Join(5000))
                    {
                        Log.Error(Resources.ENetReceiveThreadUnicastJoinFailed);
                        _receiverThread.Abort();
                    }

                    // Cleared so that a later Enable can start a new thread.
                    _receiverThread = null;
                }
            }
        }

        internal IValueBuffer<byte> GetBuffer()
        {
            // Always asks the pool for its full buffer length of 2048 bytes.
            return _bufferManager.AllocateBuffer(_bufferManager.BufferLength);
        }

        internal IValueBuffer<byte> GetBuffer(int minSize)
        {
            return _bufferManager.AllocateBuffer(minSize);
        }

        public void SendMessage(IENet2Message message, IPEndPoint receiver, uint sessionNo = 0, ushort partNo = 0, ushort partCount = 1)
        {
            if (_globalBroadcast != receiver)
            {
                if (!IsSameSubnet(receiver.Address))
                {
                    receiver = new IPEndPoint(IPAddress.Broadcast, receiver.Port);
                }
            }

            // The message may go out at once and must go out within 10000 counter units;
            // sendDirect is true.
            long now = HighResolutionCounter.Microseconds;
            ScheduleMessage(message, now + 10000, now, receiver, sessionNo, partNo, partCount, true);
        }

        public void SendMessage(IValueBuffer<byte> data, IPEndPoint receiver, bool forceBroadcast = false)
        {
            if (_globalBroadcast != receiver && (forceBroadcast || !IsSameSubnet(receiver.Address)))
            {
                receiver = new IPEndPoint(IPAddress.Broadcast, receiver.Port);
            }

            long now = HighResolutionCounter.Microseconds;
            ScheduleMessage(data, now + 10000, now, receiver, true);
        }

        public void SendMessage(byte[] data, int length, IPEndPoint receiver, bool forceBroadcast)
        {
            // The copy uses a pooled buffer held only for this call and released once SendMessage
            // returns.
            IValueBuffer<byte> buffer = GetBuffer(length);
            Buffer.BlockCopy(data, 0, buffer.Data, 0, length);
            SendMessage(buffer, receiver, forceBroadcast);
            buffer.Release();
        }

        public bool ScheduleMessage(IValueBuffer<byte> data, long deadline, long earliest, IPEndPoint receiver, bool sendDirect = false)
        {
            lock (_lock)
            {
                // Checked under _lock, and Enable holds that lock until _scheduler exists, so a
                // port that is enabled here always has a scheduler; a disabled port queues nothing
                // and returns false.
                if (!_enabled)
                {
                    return false;
                }

                if (_globalBroadcast != receiver && !IsSameSubnet(receiver.Address))
                {
                    receiver = new IPEndPoint(IPAddress.Broadcast, receiver.Port);
                }

                // The scheduler takes the times in the order earliest, deadline, the reverse of
                // this method's parameters.
                return _scheduler.Add(receiver, data, earliest, deadline, sendDirect);
            }
        }

        public bool ScheduleMessage(IENet2Message message, long deadline, long earliest, IPEndPoint receiver, uint sessionNo = 0, ushort partNo = 0, ushort partCount = 1, bool sendDirect = false)
        {
            bool ret = false;
            lock (_lock)
            {
                if (!_enabled)
                {
                    return false;
                }

                // Stamps the message with the local port and the session and part numbers before
                // it is serialized.
                message.Prepare((ushort)_localReceiver.Port, sessionNo, partNo, partCount);
                IValueBuffer<byte> buffer = _bufferManager.AllocateBuffer(_bufferManager.BufferLength);

                // If CopyToBuffer returns false, nothing is scheduled and the method returns
                // false.
                if (message.CopyToBuffer(buffer))
                {
                    ret = ScheduleMessage(buffer, deadline, earliest, receiver, sendDirect);
                }

                // Released on both outcomes, since the buffer was taken from the pool within this
                // call.
                buffer.Release();
            }

            return ret;
        }

        private void OnENet1BroadcastMessageReceived(IPAddress source, IENet1Message message)
        {
            // Called from a receive thread while _receiveLock is held, so handlers run one at a
            // time and a slow handler delays every receive thread.
            ENet1BroadcastMessageReceived?.Invoke(this, new ENet1MessageReceivedEventArgs<IENet1Message>(source, message));
        }

        private void receiverThreadUDPClient()
        {
            // Reads the field when the thread starts; Enable assigns it before starting this
            // thread.
            receiverThread(_networkClient);
        }

        private void receiverThread1()
        {
            receiverThread1(_networkClient1);
        }

        // ReSharper disable once InconsistentNaming
        private void receiverThreadUDPScheduler(object oScheduler)
        {
            // The start argument is the external scheduler that Enable created.
            UdpSchedulerExternal scheduler = (UdpSchedulerExternal)oScheduler;
            byte[] dataBuffer = new byte[2048];
            // Local address and mask are taken as raw values from the obsolete Address property;
            // masking the address gives the subnet that each sender is checked against.
            uint localIpAddressValue = (uint)_localReceiver.Address.Address;
            uint subnetMaskValue = (uint)SubnetMask.Address;
            uint subnet = localIpAddressValue & subnetMaskValue;

            while (_enabled)
            {
                try
                {
                    int size;
                    uint remoteIpAddressRaw;

                    try
                    {
                        // The sender port is discarded, so filtering uses only the address.
                        size = scheduler.Receive(dataBuffer, out remoteIpAddressRaw, out ushort _);
                    }
                    catch (ThreadAbortException)
                    {
                        // An abort from Disable is cancelled, so the thread ends by returning
                        // instead of unwinding with the exception.
                        Thread.ResetAbort();
                        return;
                    }

                    // Drops datagrams of 4 bytes or fewer, those sent from the local address
                    // itself and those from outside the local subnet.
                    if (size <= 4 || remoteIpAddressRaw == localIpAddressValue || (remoteIpAddressRaw & subnetMaskValue) != subnet)
                    {
                        continue;
                    }

                    // The first four bytes are read little-endian: bytes 01 02 03 04 give
                    // 0x04030201.
                    uint puPackType = dataBuffer[0] | (uint)(dataBuffer[1] << 8) | (uint)(dataBuffer[2] << 16) |
                                             (uint)(dataBuffer[3] << 24);

                    lock (_receiveLock)
                    {
                        switch (puPackType)
                        {
                            case PacketTypeENet1:
                                // ENet1 datagrams of any other length are dropped without error.
                                if (size == ENet1Message.SIZE)
                                {
                                    OnENet1BroadcastMessageReceived(new IPAddress(remoteIpAddressRaw),
                                        ENet1Message.CreateFrom(dataBuffer));
                                }

                                break;

                            case PacketTypeENet2:
                                // A null result means the datagram could not be parsed, and it is
                                // skipped.
                                IENet2Message message = ENet2MessageParser.Parse(dataBuffer, size);

                                if (message is null)
                                {
                                    break;
                                }

                                ENet2MessageReceived?.Invoke(this,
                                    new ENet2MessageReceivedEventArgs(message, new IPAddress(remoteIpAddressRaw)));

                                break;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any other failure is counted and throttled in OnReceiveError, and the loop
                    // keeps running while _enabled is set.
                    OnReceiveError(e);
                }
            }
        }

        // ReSharper disable once InconsistentNaming
        private void receiverThread(NativeUdpClient unicastClient)
        {
            // Passed by ref to Receive, which overwrites it with each sender's endpoint.
            IPEndPoint ipEndPointAny = new IPEndPoint(IPAddress.Any, 0);
            byte[] dataBuffer = new byte[2048];
            uint localIpAddressValue = (uint)_localReceiver.Address.Address;
            uint subnetMaskValue = (uint)SubnetMask.Address;
            uint subnet = localIpAddressValue & subnetMaskValue;

            while (_enabled)
            {
                try
                {
                    int size = unicastClient.Receive(ref ipEndPointAny, dataBuffer);

                    // A size of 0 or less counts as no datagram and leads to a 2 ms sleep below
                    // instead of a busy loop.
                    if (size > 0)
                    {
                        // Compares the whole sender endpoint, address and port, with the local
                        // one, so a datagram from the local address on another port passes this
                        // check; datagrams shorter than 4 bytes are dropped.
                        if (_localReceiver.Equals(ipEndPointAny) || ((uint)ipEndPointAny.Address.Address & subnetMaskValue) != subnet || size < 4)
                        {
                            continue;
                        }

                        uint puPackType = dataBuffer[0] | (uint)(dataBuffer[1] << 8) | (uint)(dataBuffer[2] << 16) | (uint)(dataBuffer[3] << 24);

                        lock (_receiveLock)
                        {
                            switch (puPackType)
                            {
                                case PacketTypeENet1:
                                    if (size == ENet1Message.SIZE)
                                    {
                                        // The sender address comes from the endpoint that Receive
                                        // filled in.
                                        OnENet1BroadcastMessageReceived(ipEndPointAny.Address, ENet1Message.CreateFrom(dataBuffer));
                                    }

                                    break;

                                case PacketTypeENet2:
                                    IENet2Message message = ENet2MessageParser.Parse(dataBuffer, size);

                                    if (message is null)
                                    {
                                        break;
                                    }

                                    ENet2MessageReceived?.Invoke(this, new ENet2MessageReceivedEventArgs(message, ipEndPointAny.Address));

                                    break;
                            }
                        }
                    }
                    else
                    {
                        // No packets or connection shutdown.
                        Thread.Sleep(2);
                    }
                }
                catch (SocketException)
                {
                    // No packets or connection shutdown.
                    // Do not sleep because we have not to wait.
                }
                catch (Exception e)
                {
                    OnReceiveError(e);
                }
            }
        }

        // ReSharper disable once InconsistentNaming
        private void receiverThread1(UdpClient broadcastClient)
        {
            IPEndPoint ipEndPointAny = new IPEndPoint(IPAddress.Any, 0);
            uint localIpAddressValue = (uint)_localReceiver.Address.Address;
            uint subnetMaskValue = (uint)SubnetMask.Address;
            uint subnet = localIpAddressValue & subnetMaskValue;

            while (_enabled)
            {
                try
                {
                    // UdpClient.Receive returns a new array sized to the datagram, so its Length
                    // is the datagram size.
                    byte[] datagram = broadcastClient.Receive(ref ipEndPointAny);

                    // Uses the same rules as the unicast loop: local endpoint, foreign subnet and
                    // datagrams under 4 bytes are all dropped.
                    if (datagram is null || _localReceiver.Equals(ipEndPointAny) || ((uint)ipEndPointAny.Address.Address & subnetMaskValue) != subnet || datagram.Length < 4)
                    {
                        continue;
                    }

                    // Same little-endian packet type as in the other loops.
                    uint puPackType = datagram[0] | (uint)(datagram[1] << 8) | (uint)(datagram[2] << 16) | (uint)(datagram[3] << 24);

                    lock (_receiveLock)
                    {
                        switch (puPackType)
                        {
                            case PacketTypeENet1:
                                if (datagram.Length == ENet1Message.SIZE)
                                {
                                    OnENet1BroadcastMessageReceived(ipEndPointAny.Address, ENet1Message.CreateFrom(datagram));
                                }

                                break;

                            case PacketTypeENet2:
                                IENet2Message message = ENet2MessageParser.Parse(datagram, datagram.Length);

                                if (message is null)
                                {
                                    break;
                                }

                                ENet2MessageReceived?.Invoke(this, new ENet2MessageReceivedEventArgs(message, ipEndPointAny.Address));

                                break;
                        }
                    }
                }
                catch (SocketException)
                {
                    // No packets or connection shutdown.
                    // Do not sleep because we have not to wait.
                }
                catch (Exception e)
                {
                    OnReceiveError(e);
                }
            }
        }

        /// <summary>
        /// Logs receive errors at a doubling interval. Starting from zero, errors 1, 2 and 3 are
        /// logged and raise _threshold to 1, 2 and 4, while error 4 is only counted. Error 5 logs a
        /// warning for that one skipped error, logs itself and sets _threshold to 8, so the next
        /// logged error is the 9th.
        /// </summary>
        private void OnReceiveError(Exception e)
        {
            // These counters are shared by all receive threads and are never reset, not even by
            // Disable and Enable.
            _numberOfErrors++;

            if (_numberOfErrors <= _threshold)
            {
                _errorCountHelper++;
            }
            else
            {
                if (_errorCountHelper > 0)
                {
                    Log.Warn($"{_errorCountHelper} receive errors occured.", e);
                    _errorCountHelper = 0;
                }

                Log.Error($"Receive error occured: {e.Message}", e);

                if (_threshold == 0)
                {
                    _threshold = 1;
                }
                else
                {
                    // Doubling widens the gap between logged errors each time one is logged.
                    _threshold *= 2;
                }
            }
        }

        private bool IsSameSubnet(IPAddress address)
        {
            // Compares against this port's own address and subnet mask.
            return SubnetEquals(address, this.IpAddress, this.SubnetMask);
        }
    }
}
