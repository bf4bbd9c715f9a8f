using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using Torverex.Base;
using Torverex.Base.Utils;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.Protocols.ENet.Engine.DMX;
using Torverex.Devices.Interfaces.Protocols.ENet.Engine.EBus;
using Torverex.Devices.Interfaces.Protocols.ENet.Engine.Dali;
using Torverex.Devices.Interfaces.Protocols.ENet.Engine.Relay;
using Torverex.Devices.Interfaces.Protocols.ENet.Engine.AnalogIo;
using Torverex.Devices.Interfaces.Protocols.ENet.Engine.Serial;
using Torverex.Devices.Interfaces.Dali;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Interfaces.Protocols.ENet.Topology;
using Torverex.Devices.Interfaces.Rdm;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.DesignTimeModel;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Tests.Devices;
using Xunit;

namespace Torverex.Tests.ENet
{
    /// <summary>
    /// The ENet functional interfaces of a Sympl/ECube controller as the program joins them: a
    /// controller found on loopback becomes a RemoteENet2DeviceSympl, its live interface a
    /// LiveENet2InterfaceSympl, and the DMX interface built on it opens the secure ECube session
    /// with the controller stand-in (<see cref="ENetControllerStandIn"/>). The dongle stand-in
    /// reports no licence.
    /// </summary>
    [Collection("IoC")]
    public class ENetFunctionalInterfaceTests
    {
        static ENetFunctionalInterfaceTests()
        {
            LogRepositories.Ensure("ENet.Management.ENetPort", "Torverex.NotificationCenter", "ENet.Management.UdpScheduler", "torverex", A.LFD.K(1023));
        }

        internal sealed class TestLocalDevice : LocalENet2Device
        {
            public TestLocalDevice(ENetPort port)
                : base(ENetDeviceType.Sympholight, port, new VersionNo(1, 0, 0), new VersionNo(1, 0, 0))
            {
            }

            public void Open() => Activate();

            public void Close() => Deactivate();
        }

        /// <summary>
        /// A controller of the given hardware type (the stand-in, which takes the ECube session) on
        /// its own loopback address, found by a local device on another; <see cref="Connect"/> lets
        /// the interfaces built on <see cref="Live"/> open the session.
        /// </summary>
        private sealed class SymplController : IDisposable
        {
            private readonly ENetPort _localPort;
            private readonly TestLocalDevice _local;
            private readonly IPEndPoint _localEndPoint;
            private readonly ConcurrentQueue<string> _seen = new ConcurrentQueue<string>();

            public SymplController(byte net, SymplHardwareType hardwareType)
            {
                _localPort = new ENetPort("lo", PhysicalAddress.None, IPAddress.Parse($"127.{net}.0.1"), IPAddress.Parse("255.255.0.0"));
                _local = new TestLocalDevice(_localPort);
                _localEndPoint = new IPEndPoint(_localPort.IpAddress, 31772);
                StandIn = new ENetControllerStandIn(IPAddress.Parse($"127.{net}.1.1"), IPAddress.Parse("255.255.254.0"), "sympl controller") { HardwareType = hardwareType };
                StandIn.MessageReceived += message =>
                {
                    _seen.Enqueue(message.GetType().Name);
                    if (message is ENetECubeDmxSend dmx)
                        DmxSent.Add(dmx);
                    else if (message is ENetECube other && !(other is ENetECubeConnection))
                        Requests.Add(other);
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

                var seen = new ConcurrentQueue<string>();
                _localPort.ENet2MessageReceived += (s, e) => seen.Enqueue(e.Message?.GetType().Name ?? "null");
                try
                {
                    _localPort.Enable();
                    _local.Open();
                    // Like a controller, it announces itself every half second until it is found.
                    for (int i = 0; i < 20 && !found.IsSet; i++)
                    {
                        StandIn.Announce(_localEndPoint);
                        found.Wait(500);
                    }

                    Assert.True(found.IsSet, "controller not found; local port got: " + string.Join(",", seen) + " enabled=" + _localPort.Enabled);

                    // The IoC container (the protection service the interfaces ask for) is built
                    // once the controller is found.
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

            public ENetControllerStandIn StandIn { get; }

            /// <summary>
            /// The other ECube messages the controller received.
            /// </summary>
            public BlockingCollection<ENetECube> Requests { get; } = new BlockingCollection<ENetECube>();

            public BlockingCollection<ENetECubeDmxSend> DmxSent { get; } = new BlockingCollection<ENetECubeDmxSend>();

            /// <summary>
            /// The next device info starts the session of a device that an interface keeps
            /// connected.
            /// </summary>
            public void Connect()
            {
                using var connected = new ManualResetEventSlim();
                Live.IsConnectedChanged += (s, e) =>
                {
                    if (e.NewValue)
                        connected.Set();
                };
                StandIn.Announce(_localEndPoint);
                Assert.True(connected.Wait(5000), "ECube session not established; controller saw: " + string.Join(",", _seen));
            }

            public void Dispose()
            {
                _local.Close();
                StandIn.Dispose();
                _localPort.Disable();
                IoC.Dispose();
            }
        }

        [Fact]
        public void DmxFramesGoOutAsECubeDmxSendAndUnlicensedInputStaysBehindTheGate()
        {
            if (!OperatingSystem.IsLinux())
                return;

            using var controller = new SymplController(81, SymplHardwareType.Dmx);
            var model = new SystemModel();
            model.RegisterControllerDeviceType(SymplNodeTypes.SymplDmx);
            ISystemDevice node = model.Create(SymplNodeTypes.SymplDmx, Guid.NewGuid());
            var managerForRdm = System.Reflection.DispatchProxy.Create<InterfacesSerialRepositoryTests.IManager, InterfacesSerialRepositoryTests.Recorder>();
            using var rdmManager = new SympholightRdmManager(new RdmModelManager(new RdmDesignTimeModel(), new RdmRunTimeModel(null)), managerForRdm);

            // The DMX interface claims the controller and keeps it connected.
            using var dmx = new ENet2DmxInterfaceSympl(node, controller.Live, rdmManager);
            controller.Connect();

            // Two universes of 512 slots go out as one ECube DMX send with two packets.
            byte[] universe0 = new byte[512];
            byte[] universe1 = new byte[512];
            for (int i = 0; i < 512; ++i)
            {
                universe0[i] = (byte)(i % 251);
                universe1[i] = (byte)(255 - i % 256);
            }

            Assert.Equal(2, dmx.NumPorts);
            Assert.True(dmx.ScheduleUpdate(new[] { universe0, universe1 }, new byte[] { 0x00, 0x00 }, HighResolutionCounter.Microseconds + 20000, 77, new[] { 0, 1 }));

            Assert.True(controller.DmxSent.TryTake(out ENetECubeDmxSend sent, 5000), "no DMX arrived at the controller");
            Assert.Equal(2, sent.PacketCount);
            Assert.Equal(77u, sent.PacketHeader1.PacketId);
            Assert.Equal((ushort)0, sent.PacketHeader1.OutputPort);
            Assert.Equal((ushort)1, sent.PacketHeader2.OutputPort);
            Assert.Equal((ushort)513, sent.PacketHeader1.PacketLength);
            Assert.Equal(universe0, sent.Payload1[1..]);
            Assert.Equal(universe1, sent.Payload2[1..]);

            // DMX input needs a licence the dongle stand-in does not give: the controller's input
            // reaches the live interface but not the DMX interface's listeners.
            int received = 0;
            dmx.DmxDataReceived += (s, e) => Interlocked.Increment(ref received);
            using var arrived = new ManualResetEventSlim();
            controller.Live.MessageReceived += (s, e) =>
            {
                if (e.Message is ENetECubeDmxReceiveData)
                    arrived.Set();
            };
            controller.StandIn.Send(new ENetECubeDmxReceiveData { Port = 0, Data = new byte[] { 0, 1, 2, 3 } });
            Assert.True(arrived.Wait(5000), "DMX input did not reach the live interface");
            Assert.Equal(0, Volatile.Read(ref received));
        }

        [Fact]
        public void EpixFrameOfOneFullSegmentIsAnnouncedAsOneSegmentWithItsStartByte()
        {
            if (!OperatingSystem.IsLinux())
                return;

            using var controller = new SymplController(162, SymplHardwareType.DmxEpix);
            var model = new SystemModel();
            model.RegisterControllerDeviceType(SymplNodeTypes.SymplEpix);
            ISystemDevice node = model.Create(SymplNodeTypes.SymplEpix, Guid.NewGuid());
            var managerForRdm = System.Reflection.DispatchProxy.Create<InterfacesSerialRepositoryTests.IManager, InterfacesSerialRepositoryTests.Recorder>();
            using var rdmManager = new SympholightRdmManager(new RdmModelManager(new RdmDesignTimeModel(), new RdmRunTimeModel(null)), managerForRdm);
            using var dmx = new ENet2DmxInterfaceSympl(node, controller.Live, rdmManager);
            controller.Connect();

            // Port 0 (Epix) gets 1335 slots: with its 2 start bytes exactly one segment of 1337
            // octets.
            byte[] pixels = new byte[1335];
            for (int i = 0; i < pixels.Length; ++i)
                pixels[i] = (byte)(i % 253 + 1);

            Assert.True(dmx.IsEpixPort(0));
            Assert.True(dmx.ScheduleUpdate(new[] { pixels, new byte[512] }, new byte[] { 0x55, 0x00 }, HighResolutionCounter.Microseconds + 20000, 78, new[] { 0, 1 }));

            ENetECubeDmxSend segment = null;
            while (segment == null && controller.DmxSent.TryTake(out ENetECubeDmxSend sent, 5000))
            {
                if (sent.PacketHeader1.OutputPort == 0)
                    segment = sent;
            }

            Assert.NotNull(segment);
            Assert.Equal((ushort)1337, segment.PacketHeader1.PacketLength);
            Assert.Equal((byte)0, segment.PacketHeader1.PacketNumber);
            Assert.Equal((byte)1, segment.PacketHeader1.TotalPacketCount);
            Assert.Equal((byte)0x55, segment.Payload1[0]);
            Assert.Equal(pixels, segment.Payload1[2..]);
        }

        [Fact]
        public void EBusStationsAreReportedAndUnlicensedKeyEventsStayBehindTheGate()
        {
            if (!OperatingSystem.IsLinux())
                return;

            using var controller = new SymplController(82, SymplHardwareType.Ebus);
            var model = new SystemModel();
            model.RegisterControllerDeviceType(SymplNodeTypes.SymplEBus);
            ISystemDevice node = model.Create(SymplNodeTypes.SymplEBus, Guid.NewGuid());
            var factory = new ENetFunctionalInterfaceFactoryEBus();
            var ebus = Assert.IsType<ENet2EBusInterfaceSympl>(factory.CreateFunctionalInterface(node, controller.Live));
            using var busChanged = new ManualResetEventSlim();
            ebus.BusChanged += (s, e) => busChanged.Set();
            int keyEvents = 0;
            ebus.EBusDataReceived += (s, e) => Interlocked.Increment(ref keyEvents);
            try
            {
                // On connecting, the interface asks for the bus status; the controller reports a
                // ready and a free station.
                controller.Connect();
                Assert.True(controller.Requests.TryTake(out ENetECube request, 5000) && request is ENetECubeEBusGetStatus, "no EBus status request");
                controller.StandIn.Send(new ENetECubeEBusGetStatusResponse
                {
                    DeviceList = new[]
                    {
                        new ENetECubeEBusDeviceStatus { Timeslot = 3, UID = 0x1234567890, Type = 7, Version1 = 1, ConnectionState = EBusConnectionState.Ready },
                        new ENetECubeEBusDeviceStatus { Timeslot = 4, UID = 0x99, ConnectionState = EBusConnectionState.Free }
                    }
                });
                Assert.True(busChanged.Wait(5000), "bus status not reported");
                var station = Assert.Single(ebus.GetConnectedDevices());
                Assert.Equal(0x1234567890UL, station.Uid);
                Assert.Equal((byte)3, station.Timeslot);

                // Key events need a licence the dongle stand-in does not give.
                using var arrived = new ManualResetEventSlim();
                controller.Live.MessageReceived += (s, e) =>
                {
                    if (e.Message is ENetECubeEBusEvent)
                        arrived.Set();
                };
                controller.StandIn.Send(new ENetECubeEBusEvent { Timeslot = 3, Pnv = EBusPnv.KeyPressed, Data1 = 1 });
                Assert.True(arrived.Wait(5000), "EBus event did not reach the live interface");
                Assert.Equal(0, Volatile.Read(ref keyEvents));
            }
            finally
            {
                ebus.Dispose();
            }
        }

        [Fact]
        public void UnlicensedDaliFramesAreNotSentAndTheMissingLicenceIsReported()
        {
            if (!OperatingSystem.IsLinux())
                return;

            using var controller = new SymplController(83, SymplHardwareType.Dali);
            var model = new SystemModel();
            model.RegisterControllerDeviceType(SymplNodeTypes.SymplDali);
            ISystemDevice node = model.Create(SymplNodeTypes.SymplDali, Guid.NewGuid());
            var dali = Assert.IsType<ENet2DaliInterfaceSympl>(new ENetFunctionalInterfaceFactoryDali().CreateFunctionalInterface(node, controller.Live));
            var notify = (log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository("Notify");
            var appender = new log4net.Appender.MemoryAppender();
            appender.ActivateOptions();
            notify.Root.AddAppender(appender);
            notify.Configured = true;
            try
            {
                controller.Connect();

                // The dongle stand-in gives no licence: the frame is not sent and the missing
                // licence is reported.
                dali.SendDaliCommandFrame(DaliInterfaceCommandFrame.CreateToControllerFrame(0, 0xFE, 0x80, 0, 16, false, 0));

                Assert.Contains(appender.GetEvents(), e => e.LoggerName == "DALI" && e.RenderedMessage.Contains("Missing dongle license"));
                Assert.False(controller.Requests.TryTake(out ENetECube sent, 500) && sent is ENetECubeDaliCommand, "a DALI frame was sent without licence");
            }
            finally
            {
                notify.Root.RemoveAppender(appender);
                dali.Dispose();
            }
        }

        [Fact]
        public void UnlicensedRelaysAreNotSwitched()
        {
            if (!OperatingSystem.IsLinux())
                return;

            using var controller = new SymplController(84, SymplHardwareType.Relay);
            var model = new SystemModel();
            model.RegisterControllerDeviceType(SymplNodeTypes.SymplRelay);
            ISystemDevice node = model.Create(SymplNodeTypes.SymplRelay, Guid.NewGuid());
            var relays = Assert.IsType<ENet2RelayInterfaceSympl>(new ENetFunctionalInterfaceFactoryRelay().CreateFunctionalInterface(node, controller.Live));
            try
            {
                controller.Connect();

                // The dongle stand-in gives no licence: no digital I/O write goes out and the
                // relay state stays as it was.
                relays.SetHardwareRelays(0b0110, 0b0100);

                Assert.False(controller.Requests.TryTake(out ENetECube sent, 500), "sent without licence: " + sent?.GetType().Name);
                Assert.Equal(0u, relays.GetHardwareRelayState());
            }
            finally
            {
                relays.Dispose();
            }
        }

        [Fact]
        public void UnlicensedSerialDataIsNotSentAndReceivedDataIsDropped()
        {
            if (!OperatingSystem.IsLinux())
                return;

            using var controller = new SymplController(86, SymplHardwareType.Serial);
            var model = new SystemModel();
            model.RegisterControllerDeviceType(SymplNodeTypes.SymplSerial);
            ISystemDevice node = model.Create(SymplNodeTypes.SymplSerial, Guid.NewGuid());
            var serial = Assert.IsType<ENet2SerialInterfaceSympl>(new ENetFunctionalInterfaceFactorySerial().CreateFunctionalInterface(node, controller.Live));
            int received = 0;
            serial.DataReceived += (s, e) => Interlocked.Increment(ref received);
            try
            {
                controller.Connect();

                // The dongle stand-in gives no licence: neither the port configuration nor the
                // data goes out.
                Assert.True(serial.SendData(0, new byte[] { 0x41, 0x42, 0x43 }));
                Assert.False(controller.Requests.TryTake(out ENetECube sent, 500), "sent without licence: " + sent?.GetType().Name);

                // Data the controller receives on its port reaches the live interface but is
                // dropped by the serial interface.
                using var arrived = new ManualResetEventSlim();
                controller.Live.MessageReceived += (s, e) =>
                {
                    if (e.Message is ENetECubeSerialReceiveData)
                        arrived.Set();
                };
                controller.StandIn.Send(new ENetECubeSerialReceiveData { Port = 0, Data = new byte[] { 0x31, 0x32 }, DataFlags = new SerialRxDataFlags[2] });
                Assert.True(arrived.Wait(5000), "serial data did not reach the live interface");
                Assert.Equal(0, Volatile.Read(ref received));
            }
            finally
            {
                serial.Dispose();
            }
        }

        [Fact]
        public void AnalogValuesAndDigitalInputsAreReportedWhileUnlicensedPollingStaysOff()
        {
            if (!OperatingSystem.IsLinux())
                return;

            using var controller = new SymplController(85, SymplHardwareType.AnalogIo);
            var model = new SystemModel();
            model.RegisterControllerDeviceType(SymplNodeTypes.SymplInput);
            ISystemDevice node = model.Create(SymplNodeTypes.SymplInput, Guid.NewGuid());
            var analog = Assert.IsType<ENet2AnalogIoInterfaceSympl>(new ENetFunctionalInterfaceFactoryAnalogIo().CreateFunctionalInterface(node, controller.Live));
            using var values = new BlockingCollection<int[]>();
            using var changed = new BlockingCollection<bool[]>();
            using var slots = new BlockingCollection<(int Slot, int Bits)>();
            analog.AnalogValuesChanged += (s, e) =>
            {
                values.Add((int[])e.CurrentValues.Clone());
                changed.Add((bool[])e.IsValueChanged.Clone());
            };
            analog.DigitalSlotValueChanged += (s, e) => slots.Add((e.Slot, e.CurrentBitfield));
            try
            {
                controller.Connect();

                // Input 2 rises above its switching threshold (5000): the virtual digital slot 1
                // gets bit 2. Inputs 0 and 2 change: their own flags are set, not those of the
                // values' places in the message (0 and 1).
                controller.StandIn.Send(new ENetECubeAnalogIoResponse
                {
                    ValueCount = 2,
                    Values = new[]
                    {
                        new ENetECubeAnalogIoValue { SlotNumber = 0, PortNumber = 0, Value = 1200 },
                        new ENetECubeAnalogIoValue { SlotNumber = 0, PortNumber = 2, Value = 6000 }
                    }
                });
                Assert.True(values.TryTake(out int[] current, 5000), "analog values not reported");
                Assert.Equal(1200, current[0]);
                Assert.Equal(6000, current[2]);
                Assert.True(changed.TryTake(out bool[] flags, 5000), "analog values not reported");
                Assert.True(flags[0]);
                Assert.False(flags[1]);
                Assert.True(flags[2]);
                Assert.True(slots.TryTake(out var slot, 5000), "digital slot not reported");
                Assert.Equal((1, 0b100), slot);

                // A digital input of slot 0 is passed on as it comes.
                controller.StandIn.Send(new ENetECubeDigitalIoEvent
                {
                    EventCount = 1,
                    Events = new[] { new ENetECubeDigitalIoEventEntry { TimeStamp = 5, SlotNumber = 0, SlotData = 0b1001, Mask = 0xFF } }
                });
                Assert.True(slots.TryTake(out slot, 5000), "digital input not reported");
                Assert.Equal((0, 0b1001), slot);

                // Polling the inputs needs a licence the dongle stand-in does not give.
                analog.RefreshInputs();
                Assert.False(controller.Requests.TryTake(out ENetECube sent, 500), "polled without licence: " + sent?.GetType().Name);

                // A digital input of slot 0 that reads 0 is passed on ...
                controller.StandIn.Send(new ENetECubeDigitalIoEvent
                {
                    EventCount = 1,
                    Events = new[] { new ENetECubeDigitalIoEventEntry { TimeStamp = 5, SlotNumber = 0, SlotData = 0, Mask = 0xFF } }
                });
                Assert.True(slots.TryTake(out slot, 5000), "digital input not reported");
                Assert.Equal((0, 0), slot);

                // ... and input 2 falling below its low threshold (4500) still clears bit 2 of the
                // virtual slot 1.
                controller.StandIn.Send(new ENetECubeAnalogIoResponse
                {
                    ValueCount = 1,
                    Values = new[] { new ENetECubeAnalogIoValue { SlotNumber = 0, PortNumber = 2, Value = 100 } }
                });
                Assert.True(slots.TryTake(out slot, 5000), "cleared bit of the virtual slot not reported");
                Assert.Equal((1, 0), slot);
            }
            finally
            {
                analog.Dispose();
            }
        }
    }
}
