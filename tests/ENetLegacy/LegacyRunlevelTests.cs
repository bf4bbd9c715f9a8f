using System;
using System.Net;
using System.Net.NetworkInformation;
using Torverex.Contracts.Internal.Devices;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.Protocols.ENet.Engine;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;
using Torverex.Tests.Devices;
using Xunit;

namespace Torverex.Tests.ENetLegacy
{
    /// <summary>
    /// A legacy (ButlerXt) controller as LiveENet2InterfaceLegacy wraps it: its run level decides
    /// whether it needs firmware and whether the functional interfaces may send to it.
    /// </summary>
    public class LegacyRunlevelTests
    {
        static LegacyRunlevelTests()
        {
            LogRepositories.Ensure("ENet.Management.ENetPort", "Torverex.NotificationCenter", "ENet.Management.UdpScheduler", "torverex", A.LFD.K(1023));
        }

        private sealed class TestLocalDevice : LocalENet2Device
        {
            public TestLocalDevice(ENetPort port)
                : base(ENetDeviceType.Sympholight, port, new VersionNo(1, 0, 0), new VersionNo(1, 0, 0))
            {
            }
        }

        private static void WithLegacyController(ENetDeviceInfoButlerXtRunlevel runlevel, Action<LiveENet2InterfaceLegacy> action)
        {
            var port = new ENetPort("lo", PhysicalAddress.None, IPAddress.Parse("127.97.0.1"), IPAddress.Parse("255.255.0.0"));
            var local = new TestLocalDevice(port);
            var info = new ENetDeviceInfoButlerXtEnhanced
            {
                DeviceName = "Butler",
                DeviceTypeSender = ENetDeviceType.ButlerXt2,
                AddressIpSender = new IpAddress(IPAddress.Parse("127.97.1.1")),
                AddressMacSender = new MacAddress(new byte[] { 0, 1, 2, 3, 4, 5 }),
                VersionSoftware = new VersionNo(1, 0, 0),
                CurrentRunlevel = runlevel
            };
            var device = new RemoteENet2DeviceLegacy(local, info, new StringPropertyDescriptor("Name", PropertyAccess.ReadWritePersistent, true, "Name", string.Empty, 32));
            try
            {
                action(new LiveENet2InterfaceLegacy(DmxInterfaceRepositoryTests.Stub.Create<IDevicesManager>(), device));
            }
            finally
            {
                device.Dispose();
            }
        }

        [Fact]
        public void ControllerInItsBootloaderNeedsFirmwareOneRunningItsApplicationDoesNot()
        {
            WithLegacyController(ENetDeviceInfoButlerXtRunlevel.Bootloader, live =>
                Assert.True(live.IsFirmwareUpdateAvailable(out _, out _)));
            WithLegacyController(ENetDeviceInfoButlerXtRunlevel.Application, live =>
                Assert.False(live.IsFirmwareUpdateAvailable(out _, out _)));
        }

        [Fact]
        public void NothingIsSentToAControllerInItsBootloaderAndTheRunlevelIsReported()
        {
            WithLegacyController(ENetDeviceInfoButlerXtRunlevel.Bootloader, live =>
            {
                var assistant = new ENet2FunctionalInterfaceAssistantLegacy(live);
                ValueChangedEventArgs<ENetDeviceInfoButlerXtRunlevel> reported = null;
                assistant.RunlevelChanged += (s, e) => reported = e;
                try
                {
                    Assert.Equal(FunctionalInterfacePrepareSendMessageResult.WrongRunlevel, assistant.PrepareSendMessage(out var device, true));
                    Assert.NotNull(reported);
                    Assert.Equal(ENetDeviceInfoButlerXtRunlevel.Application, reported.OldValue);
                    Assert.Equal(ENetDeviceInfoButlerXtRunlevel.Bootloader, reported.NewValue);

                    // The device was given back: a second attempt is refused the same way.
                    Assert.Equal(FunctionalInterfacePrepareSendMessageResult.WrongRunlevel, assistant.PrepareSendMessage(out device, true));
                }
                finally
                {
                    assistant.Dispose();
                }
            });
        }
    }
}
