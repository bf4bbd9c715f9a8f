// Stand-in for an ENet (Sympl/ECube) controller device on the network. It listens on UDP 31772
// at a loopback address of its own and on the limited broadcast address, and answers every
// WhoIsThere with its device info (ENetDeviceInfoECube), built and parsed with 025's own message
// classes. It has no DMX, RDM or file functions; Stop makes it go silent like a controller that is
// switched off. Given another status port, it can share an address of this host with an ENet
// port of the program (the program takes its answers at that port).
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Linq;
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

        public string Name { get; }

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
                AddressIpConnectedTo = new IpAddress(),
                AddressMacConnectedTo = new MacAddress(new byte[6]),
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
