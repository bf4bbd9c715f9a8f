using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.NetworkInformation;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Contracts.Internal.Configuration;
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
    /// ENetFunctionalInterfaceFactoryDigitalInput gives the Butler i/o modules of the legacy ENet2
    /// family a digital input interface and every other device none.
    /// </summary>
    // the legacy runlevel helper and interface assistant take the protection service from the static IoC container that IoC tests rebuild and dispose
    [Collection("IoC")]
    public class LegacyDigitalInputFactoryTests
    {
        static LegacyDigitalInputFactoryTests()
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

        private static void WithLegacyDevice(ENetDeviceType type, Action<LiveENet2InterfaceLegacy> action)
        {
            var port = new ENetPort("lo", PhysicalAddress.None, IPAddress.Parse("127.97.0.1"), IPAddress.Parse("255.255.0.0"));
            var local = new TestLocalDevice(port);
            var info = new ENetDeviceInfoButlerXtEnhanced
            {
                DeviceName = "Butler",
                DeviceTypeSender = type,
                AddressIpSender = new IpAddress(IPAddress.Parse("127.97.1.2")),
                AddressMacSender = new MacAddress(new byte[] { 0, 1, 2, 3, 4, 6 }),
                VersionSoftware = new VersionNo(1, 0, 0),
                CurrentRunlevel = ENetDeviceInfoButlerXtRunlevel.Application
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

        private static ISystemDevice SystemDevice() =>
            DmxInterfaceRepositoryTests.Stub.Create<ISystemDevice>(("GetInterfaces", new ReadOnlyCollection<IBusInterface>(new List<IBusInterface>())));

        [Fact]
        public void ButlerIoModuleGetsDigitalInputInterfaceOtherLegacyDeviceNone()
        {
            var factory = new ENetFunctionalInterfaceFactoryDigitalInput();

            WithLegacyDevice(ENetDeviceType.ButlerXt2, live =>
            {
                var digitalInput = factory.CreateFunctionalInterface(SystemDevice(), live);
                Assert.NotNull(digitalInput);
                Assert.Same(live, digitalInput.LiveInterface);
                ((IDisposable)digitalInput).Dispose();
            });
            WithLegacyDevice(ENetDeviceType.LicenseServer, live =>
                Assert.Null(factory.CreateFunctionalInterface(SystemDevice(), live)));
        }
    }
}
