// Stand-in for an ENet (Sympl/ECube) controller device on the network. It listens on UDP 31772
// at an address of its own and on the limited broadcast address, answers every WhoIsThere with
// its device info (ENetDeviceInfoECube), and takes the ECube session of a master that connects
// (connection request, establish, disconnect), signing what it sends with the session's key; the
// device info then names the master it is connected to. Every other message it receives is handed
// to MessageReceived (the program prints it, the tests answer it), all built and parsed with 025's
// own message classes. It has no DMX, RDM or file functions of its own; Stop makes it go silent
// like a controller that is switched off. Given another status port, it can share an address of
// this host with an ENet port of the program (the program takes its answers at that port).
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Linq;
using A;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.ENet.Protocol;

namespace Torverex.Tests.ENet
{
    internal sealed class ENetControllerStandIn : IDisposable
    {
        public const int StatusPort = 31772;

        private readonly Socket _unicast;
        private readonly Socket _broadcast;
        private readonly Thread _thread;
        private volatile bool _running = true;
        private int _whoIsThereCount;
        private uint _secret;
        private uint _sequenceNumber = 1000;
        private EndPoint _master;
        private IpAddress _masterIp = new IpAddress();
        private MacAddress _masterMac = new MacAddress(new byte[6]);

        public ENetControllerStandIn(IPAddress address, IPAddress subnetMask, string name, int statusPort = StatusPort)
        {
            Address = address;
            SubnetMask = subnetMask;
            Name = name;
            ListeningPort = statusPort;
            _unicast = Open(new IPEndPoint(address, statusPort));
            _broadcast = Open(new IPEndPoint(IPAddress.Broadcast, StatusPort));
            _thread = new Thread(Run) { Name = "ENet controller stand-in " + address, IsBackground = true };
            _thread.Start();
        }

        public IPAddress Address { get; }

        public IPAddress SubnetMask { get; }

        public string Name { get; set; }

        /// <summary>
        /// Port at which this controller takes answers and commands.
        /// </summary>
        public int ListeningPort { get; }

        public Guid HardwareUniqueId { get; } = Guid.NewGuid();

        public PhysicalAddress Mac { get; } = new PhysicalAddress(new byte[] { 0x02, 0x00, 0x5E, 0x10, 0x20, 0x30 });

        public ECubeRunlevel Runlevel { get; set; } = ECubeRunlevel.Application;

        /// <summary>
        /// Temperature in thousandths of a degree Celsius.
        /// </summary>
        public int MilliCelsius { get; set; } = 41500;

        /// <summary>
        /// Hardware type this controller announces.
        /// </summary>
        public SymplHardwareType HardwareType { get; set; } = SymplHardwareType.Dmx;

        public int WhoIsThereCount => Volatile.Read(ref _whoIsThereCount);

        /// <summary>
        /// Device id and secret answer this controller gives a connecting master.
        /// </summary>
        public uint DeviceId { get; } = 7;

        public uint SecretAnswer { get; } = (uint)Random.Shared.Next();

        /// <summary>
        /// Every ENet v2 message received but WhoIsThere, after the session has taken its own.
        /// </summary>
        public event Action<IENet2Message> MessageReceived;

        /// <summary>
        /// The device info this controller answers with.
        /// </summary>
        public ENetDeviceInfoECube CreateDeviceInfo()
        {
            var info = new ENetDeviceInfoECube
            {
                DeviceName = Name,
                DeviceTypeSender = ENetDeviceType.Ecube,
                DeviceGroupSender = ENetDeviceGroup.All,
                RoutingModeSender = ENetRoutingMode.Unicast,
                AddressIpSender = new IpAddress(Address),
                IpSubNetMaskSender = new IpAddress(SubnetMask),
                AddressMacSender = new MacAddress(Mac),
                AddressIpConnectedTo = _masterIp,
                AddressMacConnectedTo = _masterMac,
                VersionHardware = new VersionNo(1, 0, 0),
                VersionSoftware = new VersionNo(2, 1, 7),
                ENetVersionNo = new VersionNo(2, 0, 0),
                Reserved = new byte[64],
                DeviceId = 1,
                SymplHardwareType = HardwareType,
                HardwareUniqueId = HardwareUniqueId,
                Runlevel = Runlevel,
                Temperature = new ENetTemperature { Value = MilliCelsius, MinValue = 0, MaxValue = 85000, Prefix = ENetPrefix.Milli, Unit = ENetUnit.Centigrade }
            };
            info.Prepare((ushort)ListeningPort);
            return info;
        }

        /// <summary>
        /// Announces this controller to the given endpoint with its device info.
        /// </summary>
        public void Announce(IPEndPoint receiver) => _unicast.SendTo(CreateDeviceInfo().ToByteArray(), receiver);

        /// <summary>
        /// Sends a message of the session to the master, signed with the session's key.
        /// </summary>
        public void Send(ENetECube message)
        {
            message.SequenceNumber = Interlocked.Increment(ref _sequenceNumber);
            message.SessionKey = AgiosElias.CreateSessionKey(message.SequenceNumber, _secret);
            message.Prepare((ushort)ListeningPort);
            _unicast.SendTo(message.ToByteArray(), _master);
        }

        /// <summary>
        /// Goes silent: no more answers, sockets closed.
        /// </summary>
        public void Stop()
        {
            _running = false;
            _thread.Join(5000);
            _unicast.Dispose();
            _broadcast.Dispose();
        }

        public void Dispose() => Stop();

        private static Socket Open(IPEndPoint endPoint)
        {
            var socket = new Socket(System.Net.Sockets.AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            socket.EnableBroadcast = true;
            socket.Bind(endPoint);
            return socket;
        }

        /// <summary>
        /// The WhoIsThere the datagram holds, else null.
        /// </summary>
        private static ENetDeviceInfoWhoIsThere ReadWhoIsThere(byte[] buffer, int size)
        {
            if (size < 4 + ENet2Message.HeaderSize || BitConverter.ToUInt32(buffer, 0) != ENet2Message.PacketType)
                return null;
            var whoIsThere = new ENetDeviceInfoWhoIsThere();
            ushort[] layers = whoIsThere.GetLayers();
            whoIsThere.LoadDynamicSizeContent(buffer, size);
            return whoIsThere.GetLayers().SequenceEqual(layers) ? whoIsThere : null;
        }

        /// <summary>
        /// The session's messages: the key is derived from the master's request as the master
        /// derives it, and the master's addresses are kept until it disconnects.
        /// </summary>
        private void Take(IENet2Message message, EndPoint from)
        {
            switch (message)
            {
                case ENetMessageECubeConnectionRequest request:
                    AesKeyParameters keyParameters = request.KeyParameters;
                    _secret = AgiosElias.SessionSecret(ref keyParameters, request.Challenge);
                    _master = from;
                    Send(new ENetECubeConnectionAnswer { AddressIpSender = new IpAddress(Address), AddressMacSender = new MacAddress(Mac), DeviceId = DeviceId, SecretAnswer = SecretAnswer, Runlevel = Runlevel });
                    break;
                case ENetMessageECubeConnectionEstablish establish:
                    _masterIp = establish.AddressIpSender;
                    _masterMac = establish.AddressMacSender;
                    Send(new ENetECubeConnectionSecret { AddressIpSender = new IpAddress(Address), AddressMacSender = new MacAddress(Mac), DeviceId = DeviceId, Runlevel = Runlevel });
                    break;
                case ENetMessageECubeConnectionDisconnect _:
                    _masterIp = new IpAddress();
                    _masterMac = new MacAddress(new byte[6]);
                    break;
            }

            MessageReceived?.Invoke(message);
        }

        private void Run()
        {
            var buffer = new byte[2048];
            var sockets = new System.Collections.Generic.List<Socket>(2);
            while (_running)
            {
                sockets.Clear();
                sockets.Add(_unicast);
                sockets.Add(_broadcast);
                Socket.Select(sockets, null, null, 100_000);
                foreach (var socket in sockets)
                {
                    try
                    {
                        EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                        int size = socket.ReceiveFrom(buffer, ref from);
                        if (ReadWhoIsThere(buffer, size) is ENetDeviceInfoWhoIsThere whoIsThere && _running)
                        {
                            Interlocked.Increment(ref _whoIsThereCount);
                            byte[] answer = CreateDeviceInfo().ToByteArray();
                            _unicast.SendTo(answer, new IPEndPoint(((IPEndPoint)from).Address, whoIsThere.AnswerToSocketPort));
                        }
                        else if (_running && ENet2MessageParser.Parse(buffer, size) is IENet2Message message)
                        {
                            Take(message, from);
                        }
                    }
                    catch (SocketException)
                    {
                        // A datagram that could not be read or answered is dropped.
                    }
                }
            }
        }
    }
}
