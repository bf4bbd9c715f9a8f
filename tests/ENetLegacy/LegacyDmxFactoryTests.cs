using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.Protocols.ENet.Engine.DMX;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Interfaces.Protocols.ENet.Topology;
using Torverex.Devices.Interfaces.Rdm;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.DesignTimeModel;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Tests.Devices;
using Xunit;

namespace Torverex.Tests.ENetLegacy
{
    /// <summary>
    /// The DMX factory gives a controller of the legacy ENet2 family its DMX interface, one port
    /// per DMX output of the configured controller.
    /// </summary>
    public class LegacyDmxFactoryTests
    {
        static LegacyDmxFactoryTests()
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

        [Fact]
        public void LegacyControllerGetsTheLegacyDmxInterfaceWithAPortPerOutput()
        {
            var model = new SystemModel();
            model.RegisterControllerDeviceType(LegacyENetControllerTypes.ButlerPro);
            ISystemDevice controller = model.Create(LegacyENetControllerTypes.ButlerPro, Guid.NewGuid());
            var manager = DispatchProxy.Create<InterfacesSerialRepositoryTests.IManager, InterfacesSerialRepositoryTests.Recorder>();
            using var rdmManager = new SympholightRdmManager(new RdmModelManager(new RdmDesignTimeModel(), new RdmRunTimeModel(null)), manager);
            var port = new ENetPort("lo", PhysicalAddress.None, IPAddress.Parse("127.98.0.1"), IPAddress.Parse("255.255.0.0"));
            var info = new ENetDeviceInfoButlerXtEnhanced
            {
                DeviceName = "Butler Pro",
                DeviceTypeSender = ENetDeviceType.ButlerProDmx,
                AddressIpSender = new IpAddress(IPAddress.Parse("127.98.1.2")),
                AddressMacSender = new MacAddress(new byte[] { 0, 1, 2, 3, 4, 7 }),
                VersionSoftware = new VersionNo(1, 0, 0),
                CurrentRunlevel = ENetDeviceInfoButlerXtRunlevel.Application
            };
            using var device = new RemoteENet2DeviceLegacy(new TestLocalDevice(port), info, new StringPropertyDescriptor("Name", PropertyAccess.ReadWritePersistent, true, "Name", string.Empty, 32));
            var live = new LiveENet2InterfaceLegacy(DmxInterfaceRepositoryTests.Stub.Create<IDevicesManager>(), device);

            var dmx = new ENetFunctionalInterfaceFactoryDmx(rdmManager).CreateFunctionalInterface(controller, live);

            var legacy = Assert.IsType<ENet2DmxInterfaceLegacy>(dmx);
            Assert.Same(live, legacy.LiveInterface);
            Assert.Equal(16, legacy.NumPorts);
            legacy.Dispose();
        }
    }
}
