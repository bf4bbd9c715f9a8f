using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading;
using Torverex.Base;
using Torverex.Base.Utils;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Contracts.Internal.Interfaces.Dmx;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.Protocols.ENet.Engine.DMX;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Interfaces.Protocols.ENet.Topology;
using Torverex.Devices.Interfaces.Rdm;
using IDatagram = Torverex.Contracts.Internal.Rdm.IDatagram;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Logic;
using Torverex.Devices.Rdm.Structs;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.DesignTimeModel;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Devices.Rdm.StateMachine;
using Torverex.Tests.Devices;
using Xunit;

namespace Torverex.Tests.ENet
{
    /// <summary>
    /// Job 3: RDM on a DMX port of an ENet (Sympl/ECube) controller. The DMX interface sends the
    /// engine's requests as ECube RDM sends (behind the licence gate: the dongle stand-in gives no
    /// licence, so none goes out here); the controller stand-in below answers them from simulated
    /// responders (the frames of <see cref="RdmStandInController"/>) as ECube RDM responses, which
    /// the interface hands back to the port's engine.
    /// </summary>
    [Collection("IoC")]
    public class ENetRdmPortTests
    {
        static ENetRdmPortTests()
        {
            LogRepositories.Ensure("ENet.Management.ENetPort", "Torverex.NotificationCenter", "ENet.Management.UdpScheduler", "torverex", A.LFD.K(1023));
        }

        private sealed class TestLocalDevice : LocalENet2Device
        {
            public TestLocalDevice(ENetPort port)
                : base(ENetDeviceType.Sympholight, port, new VersionNo(1, 0, 0), new VersionNo(1, 0, 0))
            {
            }

            public void Open() => Activate();

            public void Close() => Deactivate();
        }

        /// <summary>
        /// The controller (the stand-in, which takes the ECube session): answers each RDM send
        /// with the RDM line's answer (an empty response when no responder answers, as a timeout).
        /// </summary>
        private sealed class RdmController : IDisposable
        {
            private static readonly MethodInfo Answer = typeof(RdmStandInController).GetMethod("Answer", BindingFlags.NonPublic | BindingFlags.Instance);
            private readonly ENetPort _localPort;
            private readonly ENetControllerStandIn _standIn;
            private readonly TestLocalDevice _local;
            private readonly IPEndPoint _localEndPoint;
            private readonly RdmManager _lineManager;
            private readonly RdmStandInController _line;

            public RdmController(params RdmStandInResponder[] responders)
            {
                int net = new Random().Next(150, 250);
                _lineManager = new RdmManager(new RdmModelManager(new RdmDesignTimeModel(), new RdmRunTimeModel(null)));
                _line = new RdmStandInController(Guid.NewGuid(), _lineManager, responders);
                _localPort = new ENetPort("lo", PhysicalAddress.None, IPAddress.Parse($"127.{net}.0.1"), IPAddress.Parse("255.255.0.0"));
                _local = new TestLocalDevice(_localPort);
                _localEndPoint = new IPEndPoint(_localPort.IpAddress, 31772);
                _standIn = new ENetControllerStandIn(IPAddress.Parse($"127.{net}.1.1"), IPAddress.Parse("255.255.254.0"), "rdm controller") { HardwareType = SymplHardwareType.Dmx };
                _standIn.MessageReceived += message =>
                {
                    if (message is ENetECubeRdmSend rdm)
                    {
                        Interlocked.Increment(ref RdmSends);
                        SendRdmResponse(rdm.PacketId, rdm.OutputPort, AnswerOfTheLine(rdm.RdmData));
                    }
                    else if (message is ENetECubeDmxSend)
                    {
                        DmxSent.Set();
                    }
                };

                RemoteENet2DeviceSympl device = null;
                using var found = new ManualResetEventSlim();
                _local.OnEvent += (s, e) =>
                {
                    if (e.Event == ENetDiscoveryEvent.DeviceFound && e.Device is RemoteENet2DeviceSympl sympl)
                    {
                        device = sympl;
                        found.Set();
                    }
                };
                try
                {
                    _localPort.Enable();
                    _local.Open();
                    // Like a controller, it announces itself every half second until it is found.
                    for (int i = 0; i < 20 && !found.IsSet; i++)
                    {
                        _standIn.Announce(_localEndPoint);
                        found.Wait(500);
                    }

                    Assert.True(found.IsSet, "controller not found");
                    IoC.BootstrapApplication();
                    Live = new LiveENet2InterfaceSympl(DmxInterfaceRepositoryTests.Stub.Create<IDevicesManager>(), device);
                }
                catch
                {
                    Dispose();
                    throw;
                }
            }

            public LiveENet2InterfaceSympl Live { get; }

            public int RdmSends;

            public void Connect()
            {
                using var connected = new ManualResetEventSlim();
                Live.IsConnectedChanged += (s, e) =>
                {
                    if (e.NewValue)
                        connected.Set();
                };
                _standIn.Announce(_localEndPoint);
                Assert.True(connected.Wait(5000), "ECube session not established");
            }

            public void Dispose()
            {
                _local.Close();
                _standIn.Dispose();
                _localPort.Disable();
                _lineManager.Dispose();
                DmxSent.Dispose();
                IoC.Dispose();
            }

            public ManualResetEventSlim DmxSent { get; } = new ManualResetEventSlim();

            /// <summary>
            /// The answer of the simulated RDM line to a request frame (empty when nobody answers).
            /// </summary>
            public byte[] AnswerOfTheLine(byte[] frame) => (byte[])Answer.Invoke(_line, new object[] { frame }) ?? new byte[0];

            public void SendRdmResponse(uint packetId, ushort port, byte[] data)
            {
                _standIn.Send(new ENetECubeRdmResponse { PacketId = packetId, OutputPort = port, PacketLength = (ushort)data.Length, RdmData = data });
            }
        }

        [Fact]
        public void RdmAnswersOfAControllerPortReachTheEngineAndUnlicensedRequestsStayBehindTheGate()
        {
            if (!OperatingSystem.IsLinux())
                return;

            var a = new RdmStandInResponder(0x4A4C, 0x00000101) { Label = "Spot 1" };
            using var controller = new RdmController(a);
            var model = new SystemModel();
            model.RegisterControllerDeviceType(SymplNodeTypes.SymplDmx);
            ISystemDevice node = model.Create(SymplNodeTypes.SymplDmx, Guid.NewGuid());
            var managerForRdm = DispatchProxy.Create<InterfacesSerialRepositoryTests.IManager, InterfacesSerialRepositoryTests.Recorder>();
            using var rdmManager = new SympholightRdmManager(new RdmModelManager(new RdmDesignTimeModel(), new RdmRunTimeModel(null)), managerForRdm);
            using var dmx = new ENet2DmxInterfaceSympl(node, controller.Live, rdmManager);
            controller.Connect();

            // What the DMX interface repository does with an RDM-capable interface: one RDM
            // controller for the interface and one engine port per DMX output.
            rdmManager.AddControllerDevice(dmx);
            RdmControllerDevice rdmController = rdmManager.GetControllerDevice(dmx);
            Assert.NotNull(rdmController);
            var port = new RdmPortDevice(new RdmStateContext(), rdmController, 0, rdmManager.NextInternalPropertyId);
            rdmController.AddPort(port);
            Assert.True(rdmManager.AddPortDevice($"{node.ID}-0", port));
            try
            {
                var source = new RdmRawUniqueId(new RdmUniqueId(0x453A, 0x00000001));
                var request = new RdmRequest(1, new RdmRawUniqueId(a.UniqueId), source, 7, 1, 0, RdmCommandClass.Get, RdmParameterId.DeviceLabel, 0, new byte[0], 0, 0,
                    new[] { RdmCommandClass.Timeout, RdmCommandClass.GetResponse }, 42);

                // The controller's RDM answer on port 0 comes out of the interface as the datagram
                // that the port's engine takes.
                var received = new BlockingCollection<IDatagram>();
                dmx.RdmDataReceived += (s, d) => received.Add(d);
                byte[] answer = controller.AnswerOfTheLine(request.Data);
                controller.SendRdmResponse(42, 0, answer);
                Assert.True(received.TryTake(out IDatagram datagram, 5000), "the RDM answer did not come out of the interface");
                Assert.Equal((ushort)0, datagram.Port);
                Assert.Equal(42u, datagram.PacketId);
                Assert.Equal(answer, datagram.Data);
                Assert.Equal("Spot 1", System.Text.Encoding.ASCII.GetString(datagram.Data, 24, datagram.Data[23]));

                // Sending RDM needs a licence the dongle stand-in does not give: the request does
                // not go out, while a DMX frame sent after it does.
                dmx.SendRdmRequest(request);
                Assert.True(dmx.ScheduleUpdate(new[] { new byte[512], new byte[512] }, new byte[] { 0x00, 0x00 }, HighResolutionCounter.Microseconds + 20000, 78, new[] { 0, 1 }));
                Assert.True(controller.DmxSent.Wait(5000), "no DMX arrived at the controller");
                Assert.Equal(0, Volatile.Read(ref controller.RdmSends));
            }
            finally
            {
                rdmManager.RemoveControllerDevice(dmx);
            }
        }
    }
}
