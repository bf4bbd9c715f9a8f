using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using Torverex.Base;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Interfaces.Protocols.ENet.Topology;
using Torverex.Devices.Interfaces.Serial.Local;
using Torverex.Tests.Devices;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Xunit;

namespace Torverex.Tests.ENet
{
    [Collection("IoC")]
    public class ENetFileUploadTests
    {
        static ENetFileUploadTests()
        {
            LogRepositories.Ensure("ENet.Management.ENetPort", "Torverex.NotificationCenter", "ENet.Management.UdpScheduler");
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
        /// The controller on 127.N.1.1: the stand-in takes the session, and this peer answers the
        /// file messages, signed with the session's key.
        /// </summary>
        internal sealed class ControllerPeer : IDisposable
        {
            private readonly IPEndPoint _local;

            public ControllerPeer(byte net, IPEndPoint local)
            {
                _local = local;
                StandIn = new ENetControllerStandIn(IPAddress.Parse($"127.{net}.1.1"), IPAddress.Parse("255.255.254.0"), "controller") { HardwareType = SymplHardwareType.None };
                StandIn.MessageReceived += OnMessage;
            }

            public ENetControllerStandIn StandIn { get; }

            public List<byte> Received { get; } = new List<byte>();

            public System.Collections.Concurrent.ConcurrentQueue<string> Seen { get; } = new System.Collections.Concurrent.ConcurrentQueue<string>();

            public string FileName { get; private set; }

            /// <summary>
            /// When set, the controller answers the file open only once the gate opens.
            /// </summary>
            public ManualResetEventSlim OpenGate { get; set; }

            public uint Checksum { get; set; }

            /// <summary>
            /// When false, the controller never confirms the end of data.
            /// </summary>
            public bool AnswerEndOfData { get; set; } = true;

            /// <summary>
            /// How many block writes the controller confirms; later ones go unanswered.
            /// </summary>
            public int WritesAnswered { get; set; } = int.MaxValue;

            /// <summary>
            /// Like a controller, announces itself every half second until the event is set.
            /// </summary>
            public void AnnounceUntil(ManualResetEventSlim done)
            {
                for (int i = 0; i < 20 && !done.IsSet; i++)
                {
                    StandIn.Announce(_local);
                    done.Wait(500);
                }
            }

            public void Dispose() => StandIn.Dispose();

            private void OnMessage(IENet2Message message)
            {
                Seen.Enqueue(message.GetType().Name);
                switch (message)
                {
                    case ENetECubeFileOpen open:
                        FileName = open.FileName;
                        OpenGate?.Wait(5000);
                        StandIn.Send(new ENetECubeFileOpenResponse { TransferSequenceNumber = open.TransferSequenceNumber, Message = ENetECubeFileMessage.Ok });
                        break;
                    case ENetECubeFileWrite write:
                        if (WritesAnswered-- <= 0)
                            break;
                        lock (Received)
                            Received.AddRange(write.Data.Take(write.Length));
                        StandIn.Send(new ENetECubeFileWriteResponse { TransferSequenceNumber = write.TransferSequenceNumber, Message = ENetECubeFileMessage.Ok });
                        break;
                    case ENetECubeFileEndOfData end when AnswerEndOfData:
                        StandIn.Send(new ENetECubeFileEndOfData { TransferSequenceNumber = end.TransferSequenceNumber, FileSize = end.FileSize, Checksum = Checksum == 0 ? end.Checksum : Checksum, Message = ENetECubeFileMessage.Ok });
                        break;
                }
            }
        }

        private static ENetFileTransferState Upload(byte[] data, uint wrongChecksum, out ControllerPeer peer, out string error, bool answerEndOfData = true, int writesAnswered = int.MaxValue)
        {
            error = null;
            var localPort = new ENetPort("lo", PhysicalAddress.None, IPAddress.Parse("127.91.0.1"), IPAddress.Parse("255.255.0.0"));
            var local = new TestLocalDevice(localPort);
            peer = new ControllerPeer(91, new IPEndPoint(localPort.IpAddress, 31772)) { Checksum = wrongChecksum, AnswerEndOfData = answerEndOfData, WritesAnswered = writesAnswered };
            RemoteENet2DeviceSympl device = null;
            using var found = new ManualResetEventSlim();
            using var connected = new ManualResetEventSlim();
            using var finished = new ManualResetEventSlim();
            local.OnEvent += (s, e) =>
            {
                if (e.Event == ENetDiscoveryEvent.DeviceFound && e.Device is RemoteENet2DeviceSympl sympl)
                {
                    device = sympl;
                    found.Set();
                }
            };

            ENet2FileTransferSympl transfer = null;
            try
            {
                localPort.Enable();
                local.Open();

                // Like a controller, the peer announces itself every half second until it is found
                // and until the session stands.
                peer.AnnounceUntil(found);
                Assert.True(found.IsSet, "controller not found; local port enabled " + localPort.Enabled);
                device.IsConnectedChanged += (s, e) => { if (e.NewValue) connected.Set(); };
                device.KeepConnected = true;
                peer.AnnounceUntil(connected);
                Assert.True(connected.IsSet, "no session with the controller");

                ENetFileTransferState state = ENetFileTransferState.Closed;
                transfer = new ENet2FileTransferSympl(device, new object(), "Device Configuration", "S:\\config.ini", ENetRunlevel.Application, false, data, 0);
                transfer.ReadyToTransfer += (s, e) => transfer.TransferNextBlock();
                transfer.StateChanged += (s, e) =>
                {
                    if (e.NewValue == ENetFileTransferState.Completed || e.NewValue == ENetFileTransferState.Failed)
                    {
                        state = e.NewValue;
                        finished.Set();
                    }
                };
                transfer.StartTransfer();
                Assert.True(finished.Wait(10000), "upload did not end");
                error = transfer.GetLastErrorMessage();
                return state;
            }
            finally
            {
                transfer?.Dispose();
                local.Close();
                peer.Dispose();
                localPort.Disable();
            }
        }

        [Fact]
        public void ConfigurationUploadToAnsweringControllerCompletes()
        {
            if (!OperatingSystem.IsLinux())
                return;

            byte[] data = Enumerable.Range(0, 2500).Select(i => (byte)(i * 31)).ToArray();
            ENetFileTransferState state = Upload(data, 0, out ControllerPeer peer, out _);

            Assert.Equal(ENetFileTransferState.Completed, state);
            Assert.Equal("S:\\config.ini", peer.FileName);
            Assert.Equal(data, peer.Received.ToArray());
        }

        [Fact]
        public void ChecksumMismatchFailsTheUpload()
        {
            if (!OperatingSystem.IsLinux())
                return;

            ENetFileTransferState state = Upload(new byte[] { 1, 2, 3 }, 0xBAD, out _, out string error);

            Assert.Equal(ENetFileTransferState.Failed, state);
            Assert.Contains("Checksum", error);
        }

        /// <summary>
        /// A controller that never confirms the end of data gets it five times, one second apart,
        /// and the upload then fails.
        /// </summary>
        [Fact]
        public void UnconfirmedEndOfDataFailsTheUploadAfterItsRetries()
        {
            if (!OperatingSystem.IsLinux())
                return;

            ENetFileTransferState state = Upload(new byte[] { 1, 2, 3 }, 0, out ControllerPeer peer, out _, answerEndOfData: false);

            Assert.Equal(ENetFileTransferState.Failed, state);
            Assert.Equal(5, peer.Seen.Count(name => name == nameof(ENetECubeFileEndOfData)));
        }

        /// <summary>
        /// A controller that stops confirming blocks gets the unconfirmed block five times, half a
        /// second apart, and the upload then fails.
        /// </summary>
        [Fact]
        public void UnconfirmedBlockFailsTheUploadAfterItsRetries()
        {
            if (!OperatingSystem.IsLinux())
                return;

            byte[] data = Enumerable.Range(0, 2500).Select(i => (byte)i).ToArray();
            ENetFileTransferState state = Upload(data, 0, out ControllerPeer peer, out _, writesAnswered: 1);

            Assert.Equal(ENetFileTransferState.Failed, state);
            Assert.Equal(1 + 5, peer.Seen.Count(name => name == nameof(ENetECubeFileWrite)));
        }
    }

    /// <summary>
    /// The configuration upload as the program runs it: the Sympl configuration adapter writes
    /// config.ini through the live interface of a controller that answers on loopback.
    /// </summary>
    [Collection("IoC")]
    public class ENetConfigurationUploadTests
    {
        static ENetConfigurationUploadTests()
        {
            LogRepositories.Ensure("ENet.Management.ENetPort", "Torverex.NotificationCenter", "ENet.Management.UdpScheduler", "torverex", A.LFD.K(1023));
        }

        /// <summary>
        /// Finds the controller on loopback, gives it a live interface as the program does and
        /// runs the action once the interface's session with the controller stands.
        /// </summary>
        private static void WithConnectedController(byte net, Action<LiveENet2InterfaceSympl, RemoteENet2DeviceSympl, ENetFileUploadTests.ControllerPeer> action)
        {
            var localPort = new ENetPort("lo", PhysicalAddress.None, IPAddress.Parse($"127.{net}.0.1"), IPAddress.Parse("255.255.0.0"));
            var local = new ENetFileUploadTests.TestLocalDevice(localPort);
            var peer = new ENetFileUploadTests.ControllerPeer(net, new IPEndPoint(localPort.IpAddress, 31772));
            RemoteENet2DeviceSympl device = null;
            using var found = new ManualResetEventSlim();
            using var connected = new ManualResetEventSlim();
            local.OnEvent += (s, e) =>
            {
                if (e.Event == ENetDiscoveryEvent.DeviceFound && e.Device is RemoteENet2DeviceSympl sympl)
                {
                    device = sympl;
                    found.Set();
                }
            };

            try
            {
                localPort.Enable();
                local.Open();
                peer.AnnounceUntil(found);
                Assert.True(found.IsSet, "controller not found; local port enabled " + localPort.Enabled);

                // The protection service that the live interface asks for comes from the container.
                IoC.BootstrapApplication();
                var live = new LiveENet2InterfaceSympl(DmxInterfaceRepositoryTests.Stub.Create<IDevicesManager>(), device);
                live.IsConnectedChanged += (s, e) => { if (e.NewValue) connected.Set(); };
                device.KeepConnected = true;
                peer.AnnounceUntil(connected);
                Assert.True(connected.IsSet, "no session with the controller");

                action(live, device, peer);
            }
            finally
            {
                local.Close();
                peer.Dispose();
                localPort.Disable();
                IoC.Dispose();
            }
        }

        [Fact]
        public void GenericAdapterUploadsConfigIniAndReportsSuccess()
        {
            if (!OperatingSystem.IsLinux())
                return;

            WithConnectedController(92, (live, device, peer) =>
            {
                using var saved = new ManualResetEventSlim();
                bool success = false;
                var configuration = (ENet2DeviceConfigurationSympl)device.DeviceConfiguration;
                var adapter = new SymplConfigurationAdapterGeneric(live, new SystemDevice(new SystemModel(), LocalSerialPortType.LocalSerialPort), configuration);
                adapter.SaveFinished += (s, e) =>
                {
                    success = e.Value;
                    saved.Set();
                };
                var states = new System.Collections.Concurrent.ConcurrentQueue<string>();
                live.FileTransferStateChanged += (s, e) => states.Enqueue(e.CurrentState.ToString());
                // The adapter takes the upload's token once the enqueue returns; the controller
                // answers after that, as a real one does after opening the file.
                using var openGate = new ManualResetEventSlim();
                peer.OpenGate = openGate;
                adapter.StartSaveConfiguration(false);
                openGate.Set();

                Assert.True(saved.Wait(10000), "save did not finish; states " + string.Join(",", states) + "; controller saw " + string.Join(",", peer.Seen));
                Assert.True(success);
                Assert.Equal("S:\\config.ini", peer.FileName);
                string content = Encoding.Latin1.GetString(peer.Received.ToArray());
                Assert.StartsWith("[Config.Device]\r\n", content);
                Assert.Contains("Ip=\"127.92.1.1\"", content);
                adapter.Dispose();
            });
        }

        /// <summary>
        /// A node assigned to a controller that is already connected gets its configuration
        /// adapter at once: the configuration becomes writable and a save uploads config.ini.
        /// </summary>
        [Fact]
        public void NodeAssignedToAConnectedControllerCanSaveItsConfiguration()
        {
            if (!OperatingSystem.IsLinux())
                return;

            WithConnectedController(163, (live, device, peer) =>
            {
                var configuration = (ENet2DeviceConfigurationSympl)device.DeviceConfiguration;
                var model = new SystemModel();
                model.RegisterControllerDeviceType(SymplNodeTypes.SymplDmx);
                var node = (SystemDevice)model.Create(SymplNodeTypes.SymplDmx, Guid.NewGuid());
                using var finished = new ManualResetEventSlim();
                ENetFileTransferState state = ENetFileTransferState.Closed;
                live.FileTransferStateChanged += (s, e) =>
                {
                    if (e.CurrentState == ENetFileTransferState.Completed || e.CurrentState == ENetFileTransferState.Failed)
                    {
                        state = e.CurrentState;
                        finished.Set();
                    }
                };

                live.AssignSystemDevice(node);

                Assert.True(configuration.CanWrite(configuration.NameProperty), "configuration of the assigned node is not writable");
                configuration.StartSaveConfiguration();
                Assert.True(finished.Wait(10000), "save did not finish; controller saw " + string.Join(",", peer.Seen));
                Assert.Equal(ENetFileTransferState.Completed, state);
                Assert.Equal("S:\\config.ini", peer.FileName);
                live.RemoveSystemDevice();
            });
        }

        /// <summary>
        /// A DALI controller's adapter (the one the live interface picks for DALI hardware)
        /// uploads its area with the bus-power settings as soon as it is made.
        /// </summary>
        [Fact]
        public void DaliAdapterUploadsTheAreaWithBusPowerSettings()
        {
            if (!OperatingSystem.IsLinux())
                return;

            WithConnectedController(94, (live, device, peer) =>
            {
                using var saved = new ManualResetEventSlim();
                bool success = false;
                var configuration = (ENet2DeviceConfigurationSympl)device.DeviceConfiguration;
                var model = new SystemModel();
                model.RegisterControllerDeviceType(SymplNodeTypes.SymplDali);
                var node = (SystemDevice)model.Create(SymplNodeTypes.SymplDali, Guid.NewGuid());
                using var openGate = new ManualResetEventSlim();
                peer.OpenGate = openGate;
                var adapter = new SymplDaliConfigurationAdapter(live, node, configuration);
                adapter.SaveFinished += (s, e) =>
                {
                    success = e.Value;
                    saved.Set();
                };
                openGate.Set();

                Assert.True(saved.Wait(10000), "save did not finish; controller saw " + string.Join(",", peer.Seen));
                Assert.True(success);
                Assert.Equal("S:\\config.ini", peer.FileName);
                string content = Encoding.Latin1.GetString(peer.Received.ToArray());
                Assert.StartsWith("area \"", content);
                Assert.Contains("ip-address 127.94.1.1\n", content);
                Assert.Contains("bus-power-on-start ", content);
                adapter.Dispose();
            });
        }

        /// <summary>
        /// A SYMPL pro DMX node's settings file carries the RDM packet spacing and the discovery
        /// timeout each under its own key.
        /// </summary>
        [Fact]
        public void NodeSettingsUploaderWritesRdmPacketSpacingAndDiscoveryTimeoutUnderTheirOwnKeys()
        {
            if (!OperatingSystem.IsLinux())
                return;

            WithConnectedController(171, (live, device, peer) =>
            {
                using var saved = new ManualResetEventSlim();
                bool success = false;
                var configuration = (ENet2DeviceConfigurationSympl)device.DeviceConfiguration;
                var model = new SystemModel();
                model.RegisterControllerDeviceType(SymplNodeTypes.SymplProDmx);
                var node = (SystemDevice)model.Create(SymplNodeTypes.SymplProDmx, Guid.NewGuid());
                node.SetAttributeValue(SymplProNodeTypes.AttributeRdmPacketSpacing, 320);
                node.SetAttributeValue(SymplProNodeTypes.AttributeRdmDiscTimeout, 3000);
                using var openGate = new ManualResetEventSlim();
                peer.OpenGate = openGate;
                var uploader = new SymplNodeSettingsUploader(live, node, configuration);
                uploader.SaveFinished += (s, e) =>
                {
                    success = e.Value;
                    saved.Set();
                };
                openGate.Set();

                Assert.True(saved.Wait(10000), "save did not finish; controller saw " + string.Join(",", peer.Seen));
                Assert.True(success);
                string content = Encoding.Latin1.GetString(peer.Received.ToArray());
                Assert.Contains("\r\nrdmpacketspacing_100ns=20\r\n", content);
                Assert.EndsWith("\r\nrdmdisctimeout_seconds=3000", content);
                uploader.H();
            });
        }

        /// <summary>
        /// An upload enqueued with retry on error that the controller keeps failing (its checksum
        /// never matches) is tried once more and then given up.
        /// </summary>
        [Fact]
        public void FailingUploadWithRetryIsRetriedOnce()
        {
            if (!OperatingSystem.IsLinux())
                return;

            WithConnectedController(95, (live, device, peer) =>
            {
                peer.Checksum = 0xBAD;
                int failures = 0;
                live.FileTransferStateChanged += (s, e) =>
                {
                    if (e.CurrentState == ENetFileTransferState.Failed)
                        Interlocked.Increment(ref failures);
                };
                live.EnqueueFileUpload(new object(), "Device Configuration", "S:\\config.ini", ENetRunlevel.FileServices, true, new byte[] { 1, 2, 3 }, true);

                var deadline = DateTime.UtcNow.AddSeconds(20);
                while (Volatile.Read(ref failures) < 2 && DateTime.UtcNow < deadline)
                    Thread.Sleep(50);
                Assert.Equal(2, Volatile.Read(ref failures));
                // a further retry would start at once, as the first one did
                Thread.Sleep(3000);
                Assert.Equal(2, Volatile.Read(ref failures));
                Assert.Equal(2, peer.Seen.Count(name => name == nameof(ENetECubeFileOpen)));
                Assert.False(live.IsFileTransferRunning());
            });
        }

        /// <summary>
        /// No firmware images are embedded: the connected controller has no update, and a forced
        /// firmware update reports failure without starting an upload.
        /// </summary>
        [Fact]
        public void FirmwareUpdateWithoutFirmwareFilesReportsNoUpdate()
        {
            if (!OperatingSystem.IsLinux())
                return;

            WithConnectedController(93, (live, device, peer) =>
            {
                Assert.False(live.IsFirmwareUpdateAvailable(out bool critical, out VersionNo newer));
                Assert.False(critical);
                Assert.False(live.UpdateFirmware(new object(), false, true));
                Assert.False(live.IsFileTransferRunning());
                Assert.DoesNotContain(peer.Seen, name => name == nameof(ENetECubeFileOpen));
            });
        }
    }
}
