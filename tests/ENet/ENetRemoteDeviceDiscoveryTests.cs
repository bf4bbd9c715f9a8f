using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Xunit;

namespace Torverex.Tests.ENet
{
    // binds 127.83.0.1 and 127.84.0.1 (/16) on UDP 31772, the ports of ENetFunctionalInterfaceTests' Dali and relay controllers
    [Collection("IoC")]
    public class ENetRemoteDeviceDiscoveryTests
    {
        static ENetRemoteDeviceDiscoveryTests()
        {
            LogRepositories.Ensure("ENet.Management.ENetPort", "Torverex.NotificationCenter", "ENet.Management.UdpScheduler");
        }

        /// <summary>
        /// The local end of discovery; like the engine's discovery manager it makes a render engine
        /// device of a render engine's device info.
        /// </summary>
        private sealed class TestLocalDevice : LocalENet2Device
        {
            public TestLocalDevice(ENetPort port)
                : base(ENetDeviceType.Sympholight, port, new VersionNo(1, 0, 0), new VersionNo(1, 0, 0))
            {
            }

            public void Open() => Activate();

            public void Close() => Deactivate();

            public void Sweep() => DisposeOfflineDevices();

            protected override IRemoteENet2Device GetDeviceForDeviceInfo(ENetDeviceInfo deviceInfo)
            {
                if (deviceInfo is ENetDeviceInfoSympholightRenderEngine engineInfo)
                    return new RemoteENet2DeviceRenderEngine(this, engineInfo);
                if (deviceInfo.GetType() == typeof(ENetDeviceInfo))
                    return new RemoteENet2DeviceLegacy(this, deviceInfo, new StringPropertyDescriptor("Name", PropertyAccess.ReadWritePersistent, true, "Name", string.Empty, 32));
                return null;
            }
        }

        /// <summary>
        /// The port sends with a short deadline and drops what it cannot send in time, so a
        /// datagram is sent again until the expected answer came or 10 s have passed.
        /// </summary>
        private static bool SendUntil(Func<bool> done, Action send)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < 10000)
            {
                send();
                if (SpinWait.SpinUntil(done, 250))
                    return true;
            }

            return done();
        }

        [Fact]
        public void DeviceInfoCreatesOneRemoteDevicePerSenderUpdatesItAndLosesItWhenSilent()
        {
            if (!OperatingSystem.IsLinux())
                return;

            var localPort = new ENetPort("lo", PhysicalAddress.None, IPAddress.Parse("127.84.0.1"), IPAddress.Parse("255.255.0.0"));
            var enginePort = new ENetPort("lo", PhysicalAddress.None, IPAddress.Parse("127.84.1.1"), IPAddress.Parse("255.255.254.0"));
            var local = new TestLocalDevice(localPort);
            var found = new List<IRemoteENetDevice>();
            using var foundEvent = new SemaphoreSlim(0);
            int lost = 0;
            local.OnEvent += (s, e) =>
            {
                if (e.Event == ENetDiscoveryEvent.DeviceFound)
                {
                    lock (found)
                        found.Add(e.Device);
                    foundEvent.Release();
                }
                else if (e.Event == ENetDiscoveryEvent.DeviceLost)
                {
                    Interlocked.Increment(ref lost);
                }
            };

            string firstId = new string('1', 32);
            string secondId = new string('2', 32);
            try
            {
                localPort.Enable();
                enginePort.Enable();
                Assert.True(localPort.Enabled && enginePort.Enabled, "ports did not open their sockets");
                local.Open();

                var endPoint = new IPEndPoint(localPort.IpAddress, 31772);
                Assert.True(SendUntil(() => foundEvent.CurrentCount > 0, () => enginePort.SendMessage(EngineInfo("02-00-00-00-00-01", firstId), endPoint)), "first engine not found");
                RemoteENet2DeviceRenderEngine first;
                lock (found)
                    first = Assert.IsType<RemoteENet2DeviceRenderEngine>(Assert.Single(found));

                // The same sender is the same device, which takes the new engine id; another
                // sender is a new device. An ignored kind of device info makes none.
                Assert.True(SendUntil(() => foundEvent.CurrentCount > 1 && first.EngineId.ToString() == secondId, () =>
                {
                    enginePort.SendMessage(EngineInfo("02-00-00-00-00-01", secondId), endPoint);
                    enginePort.SendMessage(new ENetDeviceInfoWhoIsThere { Reserved = new byte[64] }, endPoint);
                    enginePort.SendMessage(EngineInfo("02-00-00-00-00-02", firstId), endPoint);
                }), "second engine not found or first not updated");

                lock (found)
                {
                    Assert.Equal(2, found.Count);
                    Assert.Equal(PhysicalAddress.Parse("02-00-00-00-00-01"), first.Mac);
                    Assert.Equal(PhysicalAddress.Parse("02-00-00-00-00-02"), found[1].Mac);
                }
                Assert.Equal(2, local.Devices.Count);

                // A device that sends no more device info is lost once its 20 lifetime steps
                // have run out.
                int sweeps = 0;
                while (local.Devices.Count > 0 && sweeps < 100)
                {
                    local.Sweep();
                    sweeps++;
                }
                Assert.Empty(local.Devices);
                Assert.InRange(sweeps, 20, 99);
                Assert.Equal(2, lost);
            }
            finally
            {
                local.Close();
                enginePort.Disable();
                localPort.Disable();
            }

            Assert.Empty(local.Devices);
        }

        [Fact]
        public void DeactivateNoLongerListsADeviceWhenItReportsItLost()
        {
            if (!OperatingSystem.IsLinux())
                return;

            var localPort = new ENetPort("lo", PhysicalAddress.None, IPAddress.Parse("127.133.0.1"), IPAddress.Parse("255.255.0.0"));
            var enginePort = new ENetPort("lo", PhysicalAddress.None, IPAddress.Parse("127.133.1.1"), IPAddress.Parse("255.255.254.0"));
            var local = new TestLocalDevice(localPort);
            var listedWhenLost = new List<bool>();
            local.OnEvent += (s, e) =>
            {
                if (e.Event == ENetDiscoveryEvent.DeviceLost)
                    listedWhenLost.Add(local.Devices.Contains(e.Device));
            };

            try
            {
                localPort.Enable();
                enginePort.Enable();
                Assert.True(localPort.Enabled && enginePort.Enabled, "ports did not open their sockets");
                local.Open();

                var endPoint = new IPEndPoint(localPort.IpAddress, 31772);
                Assert.True(SendUntil(() => local.Devices.Count > 0, () => enginePort.SendMessage(EngineInfo("02-00-00-00-00-01", new string('1', 32)), endPoint)), "engine not found");

                local.Close();
            }
            finally
            {
                local.Close();
                enginePort.Disable();
                localPort.Disable();
            }

            // A subscriber looking for another route must not be handed the device it is told
            // was lost.
            Assert.Equal(new[] { false }, listedWhenLost);
        }

        [Fact]
        public void ECubeControllerIsFoundOncePerHardwareIdAndConnectsThroughTheSessionHandshake()
        {
            if (!OperatingSystem.IsLinux())
                return;

            var localPort = new ENetPort("lo", PhysicalAddress.None, IPAddress.Parse("127.80.2.1"), IPAddress.Parse("255.255.0.0"));
            var local = new TestLocalDevice(localPort);
            var found = new List<IRemoteENetDevice>();
            using var foundEvent = new SemaphoreSlim(0);
            using var connected = new ManualResetEventSlim();
            local.OnEvent += (s, e) =>
            {
                if (e.Event == ENetDiscoveryEvent.DeviceFound)
                {
                    lock (found)
                        found.Add(e.Device);
                    e.Device.IsConnectedChanged += (o, c) =>
                    {
                        if (c.NewValue)
                            connected.Set();
                    };
                    foundEvent.Release();
                }
            };

            // The controller's side of the handshake is the stand-in's: it derives its key from
            // the master's session values and challenge, answers with its own challenge and then
            // with the acknowledge of the establish step.
            var endPoint = new IPEndPoint(IPAddress.Parse("127.80.2.1"), 31772);
            var controller = new ENetControllerStandIn(IPAddress.Parse("127.80.3.1"), IPAddress.Parse("255.255.254.0"), "node") { HardwareType = SymplHardwareType.Dali };
            ENetMessageECubeConnectionEstablish establish = null;
            controller.MessageReceived += message =>
            {
                if (message is ENetMessageECubeConnectionEstablish received)
                    Volatile.Write(ref establish, received);
            };

            try
            {
                localPort.Enable();
                Assert.True(localPort.Enabled, "port did not open its socket");
                local.Open();

                Assert.True(SendUntil(() => foundEvent.CurrentCount > 0, () => controller.Announce(endPoint)), "controller not found");
                RemoteENet2DeviceSympl device;
                lock (found)
                    device = Assert.IsType<RemoteENet2DeviceSympl>(Assert.Single(found));
                Assert.Equal(controller.HardwareUniqueId, device.HardwareUniqueId);
                Assert.IsType<ENet2DeviceConfigurationSymplDali>(device.DeviceConfiguration);
                Assert.Equal("node", device.Name);

                // The next device info of the same hardware id, under a new name, reaches the same
                // device, which now connects.
                device.KeepConnected = true;
                controller.Name = "renamed";
                Assert.True(SendUntil(() => connected.IsSet && Volatile.Read(ref establish) != null, () => controller.Announce(endPoint)), "session not established");
                Assert.True(device.IsConnected);
                Assert.Equal(controller.DeviceId, device.RemoteDeviceId);
                Assert.Equal("renamed", device.Name);
                Assert.Equal(30000u, establish.HeartbeatPeriod);
                var masterKey = new AesKeyParameters { Key = local.SessionPrivateKey, Iv = local.SessionPublicKey };
                Assert.Equal(AgiosElias.CreateSessionKey(establish.SequenceNumber, AgiosElias.SessionSecret(ref masterKey, controller.SecretAnswer)), establish.SessionKey);
                lock (found)
                    Assert.Single(found);
            }
            finally
            {
                local.Close();
                controller.Dispose();
                localPort.Disable();
            }
        }

        [Fact]
        public void LegacyControllerConnectsAfterThreeAnsweredChallenges()
        {
            if (!OperatingSystem.IsLinux())
                return;

            var localPort = new ENetPort("lo", PhysicalAddress.None, IPAddress.Parse("127.83.0.1"), IPAddress.Parse("255.255.0.0"));
            var controllerPort = new ENetPort("lo", PhysicalAddress.None, IPAddress.Parse("127.83.1.1"), IPAddress.Parse("255.255.254.0"));
            var local = new TestLocalDevice(localPort);
            RemoteENet2DeviceLegacy device = null;
            using var connected = new ManualResetEventSlim();
            local.OnEvent += (s, e) =>
            {
                if (e.Event == ENetDiscoveryEvent.DeviceFound)
                {
                    e.Device.IsConnectedChanged += (o, c) =>
                    {
                        if (c.NewValue)
                            connected.Set();
                    };
                    Volatile.Write(ref device, (RemoteENet2DeviceLegacy)e.Device);
                }
            };

            // The controller takes the connection and repeats every challenge it is given.
            var endPoint = new IPEndPoint(IPAddress.Parse("127.83.0.1"), 31772);
            int challenges = 0;
            controllerPort.ENet2MessageReceived += (s, e) =>
            {
                if (e.Message is ENetMessageConnectionLocalDevice)
                {
                    controllerPort.SendMessage(new ENetConnectionReply { AddressMacSender = new MacAddress(LegacyMac), State = ENetConnectionReplyState.Ok }, endPoint);
                }
                else if (e.Message is ENetMessageConnectionLocalDeviceChallenge challenge)
                {
                    Interlocked.Increment(ref challenges);
                    controllerPort.SendMessage(new ENetConnectionResponse { AddressMacSender = new MacAddress(LegacyMac), ChallengeResponse = challenge.ChallengeResponse }, endPoint);
                }
            };

            var info = new ENetDeviceInfo
            {
                DeviceName = "butler",
                DeviceTypeSender = ENetDeviceType.ButlerXt,
                AddressIpSender = new IpAddress(IPAddress.Parse("127.83.1.1")),
                AddressMacSender = new MacAddress(LegacyMac),
                Reserved = new byte[64]
            };
            try
            {
                localPort.Enable();
                controllerPort.Enable();
                Assert.True(localPort.Enabled && controllerPort.Enabled, "ports did not open their sockets");
                local.Open();

                Assert.True(SendUntil(() => Volatile.Read(ref device) != null, () => controllerPort.SendMessage(info, endPoint)), "controller not found");
                Assert.Equal("butler", device.Name);
                Assert.False(device.IsConnected);

                device.KeepConnected = true;
                Assert.True(SendUntil(() => connected.IsSet, () => controllerPort.SendMessage(info, endPoint)), "not connected");
                Assert.True(device.IsConnected);
                Assert.True(Volatile.Read(ref challenges) >= 3);
            }
            finally
            {
                local.Close();
                controllerPort.Disable();
                localPort.Disable();
            }
        }

        private static readonly PhysicalAddress LegacyMac = PhysicalAddress.Parse("02-00-00-00-00-0B");

        private static ENetDeviceInfoSympholightRenderEngine EngineInfo(string mac, string engineId)
        {
            return new ENetDeviceInfoSympholightRenderEngine
            {
                DeviceName = "engine",
                DeviceTypeSender = ENetDeviceType.RenderEngine,
                AddressIpSender = new IpAddress(IPAddress.Parse("127.84.1.1")),
                AddressMacSender = new MacAddress(PhysicalAddress.Parse(mac)),
                Reserved = new byte[64],
                EngineIdentifier = engineId
            };
        }
    }
}
