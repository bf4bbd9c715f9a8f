using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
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
        private static void WithLegacyDevice(ENetDeviceType type, Action<LiveENet2InterfaceLegacy> action) =>
            LegacyRunlevelTests.WithLegacyDevice(type, ENetDeviceInfoButlerXtRunlevel.Application, action);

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
