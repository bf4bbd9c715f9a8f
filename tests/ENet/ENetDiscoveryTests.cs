using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Controllers.Temperature;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;
using Xunit;

namespace Torverex.Tests.ENet
{
    /// <summary>
    /// Implements an interface with default answers (0, false, empty text, empty collections,
    /// further default objects), except for the members given by name.
    /// </summary>
    public class DefaultsProxy : DispatchProxy
    {
        private Dictionary<string, Func<object[], object>> _answers = new();

        public static T Create<T>(Dictionary<string, Func<object[], object>> answers = null)
        {
            T proxy = Create<T, DefaultsProxy>();
            ((DefaultsProxy)(object)proxy)._answers = answers ?? new();
            return proxy;
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            string name = targetMethod.Name.StartsWith("get_") ? targetMethod.Name.Substring(4) : targetMethod.Name;
            if (_answers.TryGetValue(name, out var answer))
                return answer(args);
            Type type = targetMethod.ReturnType;
            if (type == typeof(void))
                return null;
            if (type == typeof(string))
                return string.Empty;
            if (type.IsValueType)
                return Activator.CreateInstance(type);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IReadOnlyDictionary<,>))
                return Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(type.GetGenericArguments()));
            return null;
        }
    }

    // ENetPortDiscoveryManager takes the protection service from the static IoC container, and its random 127.200-249 net may be the one ENetRdmPortTests binds (:31772)
    [Collection("IoC")]
    public class ENetDiscoveryTests
    {
        /// <summary>
        /// Second byte of this run's loopback subnet, drawn per test process so that runs on the
        /// same machine do not answer each other's broadcasts.
        /// </summary>
        private static readonly int Net = Random.Shared.Next(200, 250);

        static ENetDiscoveryTests()
        {
            LogRepositories.Ensure("ENet.Management.ENetPort", "Torverex.NotificationCenter", "ENet.Management.UdpScheduler", "Core", "Torverex.Log");
        }

        [Fact]
        public void StandInControllerIsFoundReadAndLost()
        {
            if (!OperatingSystem.IsLinux())
                return;

            var mask = IPAddress.Parse("255.255.0.0");
            var port = new ENetPort("lo", PhysicalAddress.None, IPAddress.Parse($"127.{Net}.0.1"), mask);
            var dataProvider = DefaultsProxy.Create<IENetSympholightDataProvider>(new()
            {
                ["LocalName"] = _ => "test engine",
                ["Configuration"] = _ => DefaultsProxy.Create<ISympholightConfigurationInternal>(),
                ["PlatformFeatures"] = _ => DefaultsProxy.Create<IPlatformFeatures>(),
                ["DateTimeProvider"] = _ => DefaultsProxy.Create<Torverex.Base.Utils.IDateTimeProvider>(),
            });
            var temperatures = DefaultsProxy.Create<IControllerTemperatureProvider>(new()
            {
                ["GetMaximumTemperature"] = _ => double.NaN
            });

            using var standIn = new ENetControllerStandIn(IPAddress.Parse($"127.{Net}.0.2"), mask, "stand-in") { MilliCelsius = 43250, Runlevel = ECubeRunlevel.TestMode };
            using var found = new ManualResetEventSlim();
            using var lost = new ManualResetEventSlim();
            IRemoteENetDevice device = null;
            port.Enable();
            var discovery = new ENetPortDiscoveryManager(port, true, new VersionNo(1, 0, 0), new VersionNo(1, 0, 0), dataProvider, temperatures, ENetDeviceType.Sympholight);
            discovery.OnEvent += (s, e) =>
            {
                if (e.Event == ENetDiscoveryEvent.DeviceFound && e.Device.Mac.Equals(standIn.Mac))
                {
                    device = e.Device;
                    found.Set();
                }
                else if (e.Event == ENetDiscoveryEvent.DeviceLost && e.Device == device)
                {
                    lost.Set();
                }
            };

            try
            {
                discovery.Enable();
                Assert.True(found.Wait(10000), "stand-in not found; WhoIsThere it answered: " + standIn.WhoIsThereCount);

                var remote = Assert.IsType<RemoteENet2DeviceSympl>(device);
                Assert.Equal(standIn.HardwareUniqueId, remote.HardwareUniqueId);
                Assert.Equal(IPAddress.Parse($"127.{Net}.0.2"), remote.IpAddress);
                var configuration = remote.DeviceConfiguration;
                Assert.Equal(ECubeRunlevel.TestMode, configuration.GetPropertyValue(ENet2DeviceConfigurationSympl.RunlevelProperty));
                Assert.Equal(43250, configuration.GetPropertyValue(ENet2DeviceConfigurationSympl.TemperatureProperty).Value);

                standIn.Stop();
                Assert.True(lost.Wait(40000), "stand-in not lost after it went silent");
            }
            finally
            {
                discovery.Disable();
                port.Disable();
            }
        }
    }
}
