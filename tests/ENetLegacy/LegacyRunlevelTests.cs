using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using Torverex.Contracts.Internal.Devices;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.Protocols.ENet.Engine;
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
    /// A legacy (ButlerXt) controller as LiveENet2InterfaceLegacy wraps it: its run level decides
    /// whether it needs firmware and whether the functional interfaces may send to it; the DMX
    /// factory gives it its DMX interface, one port per DMX output of the configured controller.
    /// </summary>
    // the legacy runlevel helper and interface assistant take the protection service from the static IoC container that IoC tests rebuild and dispose
    [Collection("IoC")]
    public class LegacyRunlevelTests
    {
        static LegacyRunlevelTests()
        {
            LogRepositories.Ensure("ENet.Management.ENetPort", "Torverex.NotificationCenter", "ENet.Management.UdpScheduler", "torverex", A.LFD.K(1023));
        }

        /// <summary>A legacy device of the given type in the given run level, as LiveENet2InterfaceLegacy wraps it.</summary>
        internal static void WithLegacyDevice(ENetDeviceType type, ENetDeviceInfoButlerXtRunlevel runlevel, Action<LiveENet2InterfaceLegacy> action)
        {
            var port = new ENetPort("lo", PhysicalAddress.None, IPAddress.Parse("127.97.0.1"), IPAddress.Parse("255.255.0.0"));
            var local = new ENet.ENetFunctionalInterfaceTests.TestLocalDevice(port);
            var info = new ENetDeviceInfoButlerXtEnhanced
            {
                DeviceName = "Butler",
                DeviceTypeSender = type,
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
            WithLegacyDevice(ENetDeviceType.ButlerXt2, ENetDeviceInfoButlerXtRunlevel.Bootloader, live =>
                Assert.True(live.IsFirmwareUpdateAvailable(out _, out _)));
            WithLegacyDevice(ENetDeviceType.ButlerXt2, ENetDeviceInfoButlerXtRunlevel.Application, live =>
                Assert.False(live.IsFirmwareUpdateAvailable(out _, out _)));
        }

        [Fact]
        public void NothingIsSentToAControllerInItsBootloaderAndTheRunlevelIsReported()
        {
            WithLegacyDevice(ENetDeviceType.ButlerXt2, ENetDeviceInfoButlerXtRunlevel.Bootloader, live =>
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

        [Fact]
        public void LegacyControllerGetsTheLegacyDmxInterfaceWithAPortPerOutput()
        {
            var model = new SystemModel();
            model.RegisterControllerDeviceType(LegacyENetControllerTypes.ButlerPro);
            ISystemDevice controller = model.Create(LegacyENetControllerTypes.ButlerPro, Guid.NewGuid());
            var manager = DispatchProxy.Create<InterfacesSerialRepositoryTests.IManager, InterfacesSerialRepositoryTests.Recorder>();
            using var rdmManager = new SympholightRdmManager(new RdmModelManager(new RdmDesignTimeModel(), new RdmRunTimeModel(null)), manager);

            WithLegacyDevice(ENetDeviceType.ButlerXt2, ENetDeviceInfoButlerXtRunlevel.Application, live =>
            {
                var dmx = new ENetFunctionalInterfaceFactoryDmx(rdmManager).CreateFunctionalInterface(controller, live);

                var legacy = Assert.IsType<ENet2DmxInterfaceLegacy>(dmx);
                Assert.Same(live, legacy.LiveInterface);
                Assert.Equal(16, legacy.NumPorts);
                legacy.Dispose();
            });
        }
    }
}
